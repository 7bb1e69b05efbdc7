/*
 * Exercises the edit page of assembly 1000 against the running server. The first test edits the
 * notes and saves, then uses the export dialog shown after saving. It checks over the API that the
 * notes were stored and that an erp export state finished. The second test first prepares data
 * through the client's own ApiService, giving the first task a seven hour run time. It then
 * deletes the assembly behind the open page, so the save is refused, and checks the save button
 * stays usable.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Newtonsoft.Json;
using Torvilix.ErpLight.Client.Pages.Assembly;
using Torvilix.ErpLight.Client.Services.Api;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Tests.Jobs;

public class EditJobTests : ErpLightTestContext
{

    [Fact]
    public async Task Saving_an_edited_released_assembly_stores_it_and_its_export_dialog_exports_it()
    {
        await SignIn();
        using var api = await ServerApi();
        var dialogs = Render<MudDialogProvider>();
        Render<MudPopoverProvider>();
        var cut = Render<AssemblyEdit>(p => p.Add(x => x.AssemblyId, "1000"));

        cut.WaitForAssertion(() => Assert.Contains("Konsole K-12", cut.Markup));
        cut.FindComponents<MudTextField<string>>().First(f => f.Instance.Label == "Notizen").Find("textarea").Change("Eilauftrag");
        cut.WaitForAssertion(() => Assert.False(cut.FindAll("button").First(b => b.TextContent.Contains("Speichern")).HasAttribute("disabled")));
        // Clicking inside InvokeAsync runs the save handler on the renderer's dispatcher, and
        // awaiting it lets the handler's work finish before the dialog is queried.
        await cut.InvokeAsync(() => cut.FindAll("button").First(b => b.TextContent.Contains("Speichern")).Click());

        // The click sits inside WaitForAssertion so it is retried until the dialog has rendered
        // the export button; a missing button throws and the wait tries again.
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").First(b => b.TextContent.Contains("Export ins ERP System")).Click());
        Assert.Equal("Eilauftrag", JsonConvert.DeserializeObject<AssemblyDto>(await api.GetStringAsync("assemblies/1000"))!.Notes);
        dialogs.WaitForAssertion(() => Assert.Contains("ERP export ausgelöst", dialogs.Markup));
        var exports = JsonConvert.DeserializeObject<List<ExportStateDto>>(await api.GetStringAsync("exportstates"))!;
        Assert.Contains(exports, e => e is { AssemblyId: 1000, Type: "erp", State: "ExportFinished" });
    }

    [Fact]
    public async Task Run_times_over_a_day_are_shown_whole_and_a_refused_save_can_be_repeated()
    {
        await SignIn();
        var apiService = Services.GetRequiredService<ApiService>();
        var tasks = (await apiService.GetTasksByAssemblyId(1000)).ToList();
        var orders = (await apiService.GetOrdersByAssemblyId(1000)).ToList();
        tasks[0] = tasks[0] with { RunTime = TimeSpan.FromHours(7) };
        Assert.True(await apiService.TryUpdateAssembly(new AssemblyUpdateDto(await apiService.GetAssemblyById(1000), orders, tasks)));
        var snackbars = Render<MudSnackbarProvider>();
        Render<MudPopoverProvider>();
        var cut = Render<AssemblyEdit>(p => p.Add(x => x.AssemblyId, "1000"));

        // The expected text is seven hours times the amount of the task's order, in whole hours.
        // For an amount of 4 that is 28:00:00, more than a day yet shown without a day part.
        cut.WaitForAssertion(() => Assert.Contains($"{7 * orders.Single(o => o.Id == tasks[0].OrderId).Amount}:00:00", cut.Markup));
        cut.FindComponents<MudTextField<string>>().First(f => f.Instance.Label == "Notizen").Find("textarea").Change("Eilauftrag");
        // Deleting the assembly after the page loaded makes the following save fail. The snackbar
        // text and the still enabled button then check how the page handles it.
        Assert.True(await apiService.TryDeleteAssembly(1000));
        await cut.InvokeAsync(() => cut.FindAll("button").First(b => b.TextContent.Contains("Speichern")).Click());
        snackbars.WaitForAssertion(() => Assert.Contains("Baugruppe konnte nicht gespeichert werden.", snackbars.Markup));
        Assert.False(cut.FindAll("button").First(b => b.TextContent.Contains("Speichern")).HasAttribute("disabled"));
    }
}
