/*
 * Drives the Admin page end to end: exports the configuration through a recording IJSRuntime,
 * edits and uploads it as a new file and applies it, switches the import type, and checks each
 * result through the server API. A final upload of text that is not JSON must show the parser's
 * error and leave the busy state false.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using MudBlazor;
using Newtonsoft.Json.Linq;
using Torvilix.ErpLight.Client.Pages.Admin;
using Torvilix.ErpLight.Client.Services;

namespace Torvilix.ErpLight.Tests.Jobs;

public class AdminJobTests : ErpLightTestContext
{
    [Fact]
    public async Task Admin_page_downloads_uploads_and_activates_a_configuration_and_saves_tenant_settings()
    {
        // Wraps the IJSRuntime registered last and registers the wrapper after it, so components
        // resolve the wrapper while calls still reach the original.
        var browser = new DownloadRecorder((IJSRuntime)Services.Last(d => d.ServiceType == typeof(IJSRuntime)).ImplementationInstance!);
        Services.AddSingleton<IJSRuntime>(browser);
        await SignIn();
        // The providers give popovers and snackbars raised by the page a host; snackbar texts are
        // then read from snackbars.Markup.
        Render<MudPopoverProvider>();
        var snackbars = Render<MudSnackbarProvider>();
        var cut = Render<Admin>();
        cut.WaitForAssertion(() => Assert.Contains("Aktuell", cut.Find("tbody").TextContent));

        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Export current Configuration").Click();
        snackbars.WaitForAssertion(() => Assert.Contains("Configuration downloaded", snackbars.Markup));
        Assert.StartsWith("configuration_", browser.FileName);
        var configuration = JObject.Parse(browser.Content!);
        // Renaming the first resource group marks the upload, checked later through
        // resourcegroups.
        configuration["ResourceGroups"]![0]!["Name"] = "Laserei";
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText(configuration.ToString(), "neu.json"));
        // The uploaded file shows up as a table row whose first button is clicked to apply it.
        cut.WaitForElements("tbody tr").Single(r => r.TextContent.Contains("neu.json")).QuerySelector("button")!.Click();
        snackbars.WaitForAssertion(() => Assert.Contains("Configuration uploaded", snackbars.Markup));

        // Clicking the radio alone is expected to save, as the snackbar and the ImportType read
        // below show.
        cut.FindAll("label.mud-radio").Single(r => r.TextContent.Trim() == "ZeroAdmin").QuerySelector("input")!.Click();
        snackbars.WaitForAssertion(() => Assert.Contains("Konfiguration gespeichert.", snackbars.Markup));
        var api = await ServerApi();
        Assert.Contains(JArray.Parse(await api.GetStringAsync("resourcegroups")), g => (string)g["Name"]! == "Laserei");
        Assert.Equal("ZeroAdmin", (string)JObject.Parse(await api.GetStringAsync("tenantconfiguration"))["ImportType"]!);

        bool? busy = null;
        // busy stays null until BusyStream emits, and Assert.False fails on null, so the check
        // needs an emitted last value of false.
        using var busyState = Services.GetRequiredService<BusyProvider>().BusyStream.Subscribe(b => busy = b);
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("kein JSON", "kaputt.json"));
        snackbars.WaitForAssertion(() => Assert.Contains("Unexpected character", snackbars.Markup));
        Assert.False(busy);
    }

    private sealed class DownloadRecorder(IJSRuntime browser) : IJSRuntime
    {
        public string? FileName, Content;

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
        {
            if (identifier == "downloadFileFromStream")
                (FileName, Content) = ((string)args![0]!, new StreamReader(((DotNetStreamReference)args[1]!).Stream).ReadToEnd());
            return browser.InvokeAsync<TValue>(identifier, cancellationToken, args);
        }
    }
}
