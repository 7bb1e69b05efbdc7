/*
 * Triggers an ERP export of assembly 1000 directly over the API, then renders the export state
 * page. It checks that the first table row names the assembly and the type and shows a finished
 * state. It also checks that the row's button opens a dialog showing the exported data as JSON
 * with the released order status.
 */
using Bunit;
using MudBlazor;
using Torvilix.ErpLight.Client.Pages.Export;

namespace Torvilix.ErpLight.Tests.Jobs;

public class ExportStatusJobTests : ErpLightTestContext
{
    [Fact]
    public async Task Export_status_page_lists_an_export_and_shows_its_data()
    {
        await SignIn();
        var api = await ServerApi();
        var assembly = await api.GetStringAsync("assemblies/1000");
        Assert.True((await api.PostAsync("assemblies/triggerErpExport", new StringContent(assembly))).IsSuccessStatusCode);
        Render<MudPopoverProvider>();
        var dialogs = Render<MudDialogProvider>();
        var cut = Render<ExportState>();

        cut.WaitForAssertion(() => Assert.Contains("Konsole K-12", cut.Find("tbody").TextContent));
        var row = cut.Find("tbody tr");
        Assert.Equal(["Konsole K-12", "Erp"], row.QuerySelectorAll("td").Take(2).Select(td => td.TextContent.Trim()));
        Assert.Contains("Abgeschlossen", row.TextContent);
        row.QuerySelector("button")!.Click();
        dialogs.WaitForAssertion(() => Assert.Contains("\"OrderStatus\":\"Released\"", dialogs.Markup));
    }
}
