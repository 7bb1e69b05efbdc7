/*
 * Walks the import pages through their steps as a user would, against the running server, and
 * reads back what was created. Click waits until a button with the given text exists and is
 * enabled. PickNextMonthsFifteenth opens the MudBlazor date picker and picks the 15th of the next
 * month through the popover provider. EditedAssembly waits for navigation to the edit page and
 * loads that assembly over the API. The tests cover an import as an order with a new sales order,
 * an import without a sales order including an unknown customer number, and a stopped server
 * during the check step.
 */
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Newtonsoft.Json;
using Torvilix.ErpLight.Client.Pages.Assembly;
using Torvilix.ErpLight.Client.Services;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Tests.Jobs;

public class ImportJobTests : ErpLightTestContext
{

    [Fact]
    public async Task Import_as_order_with_a_new_sales_order_creates_the_assembly_and_opens_its_edit_page()
    {
        await SignIn();
        var popovers = Render<MudPopoverProvider>();
        var cut = Render<Import>(p => p.Add(x => x.ImportId, "401"));

        cut.WaitForAssertion(() => Assert.Contains("Gehäuse G-100", cut.Markup));
        await Click(cut, "Auftrag");
        // The click is inside the wait so it is retried until a row with that name has rendered.
        cut.WaitForAssertion(() => cut.FindAll("tr").First(r => r.TextContent.Contains("Metallbau Huber AG")).Click());
        await Click(cut, "Weiter");
        cut.WaitForElement("input[type=checkbox]").Change(true);
        await PickNextMonthsFifteenth(cut, popovers);
        await Click(cut, "Weiter");
        cut.WaitForAssertion(() => Assert.Contains("Zusammenfassung Import", cut.Markup));
        await Click(cut, "Importieren");

        var assembly = await EditedAssembly(cut);
        Assert.Equal(("Gehäuse G-100", "Auftrag"), (assembly.ProjectName, assembly.OrderStatus));
        using var api = await ServerApi();
        var order = JsonConvert.DeserializeObject<SalesOrderDto>(await api.GetStringAsync($"salesorders/{assembly.SalesOrderId}"))!;
        Assert.Equal((201L, "order", "Gehäuse G-100"), (order.CustomerId, order.Type, order.PurchaseOrderNumber));
    }

    [Fact]
    public async Task Import_without_a_sales_order_takes_the_customer_of_the_import_and_names_an_unknown_one()
    {
        await SignIn();
        var popovers = Render<MudPopoverProvider>();
        var cut = Render<ZeroAdminImport>(p => p.Add(x => x.ImportId, "402"));

        await PickNextMonthsFifteenth(cut, popovers);
        await Click(cut, "Weiter");
        cut.WaitForAssertion(() => Assert.Contains("Stahl & Form GmbH", cut.Find("table").TextContent));
        await Click(cut, "Importieren");

        var assembly = await EditedAssembly(cut);
        // The deadline's day is read in local time because the picker chose the 15th as a local
        // date.
        Assert.Equal(("Rahmen R-7", "Import", 15), (assembly.ProjectName, assembly.OrderStatus, assembly.Deadline.LocalDateTime.Day));

        using var api = await ServerApi();
        // A new import is posted whose customer number the page is then expected to report as
        // unknown; the response body is used as the new import's id.
        var posted = await api.PostAsync("imports", new StringContent(
            """{"type":"ZeroAdmin","name":"Winkel W-3","customerNumber":"K-9999","assembly":{"partId":"W-3","name":"Winkel W-3","amount":1}}"""));
        var unknown = Render<ZeroAdminImport>(p => p.Add(x => x.ImportId, posted.Content.ReadAsStringAsync().Result));
        await PickNextMonthsFifteenth(unknown, popovers);
        await Click(unknown, "Weiter");
        unknown.WaitForAssertion(() => Assert.Contains("Der im Import angegebene Kunde mit Nummer [K-9999] existiert nicht", unknown.Markup));
    }

    [Fact]
    public async Task A_lost_connection_on_the_way_to_the_check_does_not_leave_the_import_page_busy()
    {
        await SignIn();
        var popovers = Render<MudPopoverProvider>();
        var cut = Render<ZeroAdminImport>(p => p.Add(x => x.ImportId, "402"));
        await PickNextMonthsFifteenth(cut, popovers);
        // busy stays null until BusyStream emits, so only an explicit false satisfies the check
        // below.
        bool? busy = null;
        using var busyState = Services.GetRequiredService<BusyProvider>().BusyStream.Subscribe(b => busy = b);

        // Stopping the Kestrel server makes the page's next API call fail at the connection.
        await ServerServices.GetRequiredService<IServer>().StopAsync(CancellationToken.None);
        await Click(cut, "Weiter");
        // SpinUntil polls for up to ten seconds because busy is set from the stream, not from
        // rendered markup that a bUnit wait could watch.
        Assert.True(SpinWait.SpinUntil(() => busy == false, TimeSpan.FromSeconds(10)));
    }

    /// <summary>
    /// Waits for an enabled button with exactly this text, then clicks it on the renderer's
    /// dispatcher and returns that task, so callers await the click handler.
    /// </summary>
    private static Task Click(IRenderedComponent<IComponent> cut, string text)
    {
        // A disabled button does not count, so the wait also covers validation enabling it; each
        // call reads the latest markup.
        IElement? Enabled() => cut.FindAll("button").FirstOrDefault(b => b.TextContent.Trim() == text && !b.HasAttribute("disabled"));
        cut.WaitForAssertion(() => Assert.NotNull(Enabled()));
        return cut.InvokeAsync(() => Enabled()!.Click());
    }

    /// <summary>
    /// The calendar opens in a popover rendered by MudPopoverProvider, not in the page, so the
    /// next-month and day buttons are looked up on popovers. Hidden days are excluded, so "15"
    /// matches only a day of the shown month.
    /// </summary>
    private static async Task PickNextMonthsFifteenth(IRenderedComponent<IComponent> cut, IRenderedComponent<MudPopoverProvider> popovers)
    {
        cut.WaitForElement(".mud-picker input");
        await cut.InvokeAsync(() => cut.Find(".mud-picker input").Click());
        popovers.WaitForElement(".mud-picker-nav-button-next");
        await popovers.InvokeAsync(() => popovers.Find(".mud-picker-nav-button-next").Click());
        await popovers.InvokeAsync(() => popovers.FindAll(".mud-picker-calendar-day:not(.mud-hidden)").First(d => d.TextContent.Trim() == "15").Click());
        // The input value only has to contain 15, so the check holds whatever date format the
        // picker writes.
        cut.WaitForAssertion(() => Assert.Contains("15", cut.Find(".mud-picker input").GetAttribute("value")));
    }

    /// <summary>
    /// Waits until the page has navigated to /assemblies/edit/{id}, takes the last URI segment as
    /// the id and fetches that assembly with a fresh API client.
    /// </summary>
    private async Task<AssemblyDto> EditedAssembly(IRenderedComponent<IComponent> cut)
    {
        var navigation = Services.GetRequiredService<NavigationManager>();
        cut.WaitForAssertion(() => Assert.Contains("/assemblies/edit/", navigation.Uri));
        string id = new Uri(navigation.Uri).Segments.Last();
        using var api = await ServerApi();
        return JsonConvert.DeserializeObject<AssemblyDto>(await api.GetStringAsync($"assemblies/{id}"))!;
    }
}
