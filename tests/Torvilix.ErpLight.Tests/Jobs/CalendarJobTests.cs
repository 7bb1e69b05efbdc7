/*
 * Drives the calendar page against the running server. It signs in, renames a shift plan and ticks
 * its Saturday box through the edit dialog, then deletes an absence on the second tab. Finally it
 * reads both records back over the API to confirm the server stored the changes. The popover,
 * dialog and snackbar providers are rendered before the page because MudBlazor shows its lists,
 * dialogs and messages through them.
 */
using AngleSharp.Dom;
using Bunit;
using MudBlazor;
using Newtonsoft.Json.Linq;
using Torvilix.ErpLight.Client.Pages.Calendar;

namespace Torvilix.ErpLight.Tests.Jobs;

public class CalendarJobTests : ErpLightTestContext
{
    [Fact]
    public async Task Calendar_page_edits_a_shift_plan_and_deletes_an_absence()
    {
        await SignIn();
        Render<MudPopoverProvider>();
        var dialogs = Render<MudDialogProvider>();
        var snackbars = Render<MudSnackbarProvider>();
        var cut = Render<Calendar>();

        cut.WaitForElements("tbody tr").Single(r => r.TextContent.Contains("Spätschicht")).QuerySelector("button")!.Click();
        dialogs.WaitForElement("input").Input("Nachtschicht");
        dialogs.FindAll("label.mud-checkbox").Single(l => l.TextContent.Trim() == "Samstag").QuerySelector("input")!.Change(true);
        // Save is a local function, so each call finds the button in the dialog's current markup
        // rather than in an element an earlier render replaced.
        IElement Save() => dialogs.FindAll("button").Single(b => b.TextContent.Trim() == "Speichern");
        dialogs.WaitForAssertion(() => Assert.False(Save().HasAttribute("disabled")));
        Save().Click();
        snackbars.WaitForAssertion(() => Assert.Contains("Schichtplan geändert.", snackbars.Markup));

        cut.FindAll(".mud-tab").Single(t => t.TextContent.Trim() == "Abwesenheiten").Click();
        // Index 1 clicks the row's second button; the snackbar wait that follows confirms it
        // deleted the absence.
        cut.WaitForElements("tbody tr").Single(r => r.TextContent.Contains("Wartung Laser")).QuerySelectorAll("button")[1].Click();
        snackbars.WaitForAssertion(() => Assert.Contains("Abwesenheit gelöscht.", snackbars.Markup));

        var api = await ServerApi();
        var shiftPlan = JObject.Parse(await api.GetStringAsync("shiftplans/12"));
        Assert.Equal(("Nachtschicht", true), ((string)shiftPlan["Name"]!, (bool)shiftPlan["Saturday"]!));
        Assert.DoesNotContain(JArray.Parse(await api.GetStringAsync("resourceabsences")), a => (long)a["Id"]! == 112);
    }
}
