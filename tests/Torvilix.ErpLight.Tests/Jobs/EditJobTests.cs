using Bunit;
using MudBlazor;
using Newtonsoft.Json;
using Torvilix.ErpLight.Client.Pages.Assembly;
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
        await cut.InvokeAsync(() => cut.FindAll("button").First(b => b.TextContent.Contains("Speichern")).Click());

        dialogs.WaitForAssertion(() => dialogs.FindAll("button").First(b => b.TextContent.Contains("Export ins ERP System")).Click());
        Assert.Equal("Eilauftrag", JsonConvert.DeserializeObject<AssemblyDto>(await api.GetStringAsync("assemblies/1000"))!.Notes);
        dialogs.WaitForAssertion(() => Assert.Contains("ERP export ausgelöst", dialogs.Markup));
        var exports = JsonConvert.DeserializeObject<List<ExportStateDto>>(await api.GetStringAsync("exportstates"))!;
        Assert.Contains(exports, e => e is { AssemblyId: 1000, Type: "erp", State: "ExportFinished" });
    }
}
