/*
 * Tests the master data pages by editing through their tables and reading the stored result back
 * over the API. Open signs in, renders the popover and snackbar providers into the shared fields
 * and waits for seeded text. It must therefore run before AddRow, Fill, Pick, Commit and
 * DragAndDrop. AddRow, Fill, Pick and Commit work on the single table row that holds inputs,
 * choosing fields by position among that row's inputs or selects. Commit waits for the row's last
 * button to enable, clicks it and expects the given snackbar message.
 */
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Newtonsoft.Json.Linq;
using Torvilix.ErpLight.Client.Pages.Common;
using Torvilix.ErpLight.Client.Pages.Stock;
using Torvilix.ErpLight.Client.Pages.Worker;
using Torvilix.ErpLight.Client.Pages.Workplace;

namespace Torvilix.ErpLight.Tests.Jobs;

public class MasterDataJobTests : ErpLightTestContext
{
    /// <summary>
    /// Open assigns these for each test; Pick, Commit and DragAndDrop read them, so they hold null
    /// until Open has run.
    /// </summary>
    private IRenderedComponent<MudPopoverProvider> _popovers = null!;
    private IRenderedComponent<MudSnackbarProvider> _snackbars = null!;

    [Fact]
    public async Task Workers_page_adds_a_worker_once_it_has_a_shift_plan()
    {
        var cut = await Open<ErpWorkers>("Meier");
        AddRow(cut);
        Fill(cut, 0, "Dora");
        Fill(cut, 1, "Frei");
        Pick(cut, 0, "Montage");
        // Two items are picked from one opened select, which is why the worker is later expected
        // to carry two skill ids.
        Pick(cut, 1, "Montage", "Hilfsarbeit");
        // With skills chosen but no shift plan yet, the row's save button is still disabled;
        // picking the shift plan next lets Commit find it enabled.
        Assert.True(EditRow(cut).QuerySelectorAll("td").Last().QuerySelector("button")!.HasAttribute("disabled"));
        Pick(cut, 2, "Frühschicht");
        Commit(cut, "Dora Frei hinzugefügt");

        var worker = (await Get("workers")).Single(w => (string)w["FirstName"]! == "Dora");
        Assert.Equal(("Frei", 53L, 11L), ((string)worker["LastName"]!, (long)worker["ResourceGroupId"]!, (long)worker["ShiftPlanIds"]![0]!));
        // Order() sorts the ids so the check does not depend on the order the server returns them.
        Assert.Equal([25L, 26L], worker["SkillIds"]!.Values<long>().Order());
    }

    [Fact]
    public async Task Worker_skills_page_adds_a_skill()
    {
        var cut = await Open<ErpHumanSkills>("WIG-Schweissen");
        AddRow(cut);
        Fill(cut, 0, "Entgraten");
        Pick(cut, 0, "Schweissen");
        Fill(cut, 1, "F-27");
        Commit(cut, "Entgraten hinzugefügt");

        var skill = (await Get("humanskills")).Single(s => (string)s["Name"]! == "Entgraten");
        Assert.Equal((3L, "F-27"), ((long)skill["SkillGroupId"]!, (string)skill["ExternalId"]!));
    }

    [Fact]
    public async Task Worker_priority_page_moves_a_worker_to_another_priority()
    {
        var cut = await Open<ErpWorkerPriority>("Laser bedienen");
        DragAndDrop(cut, "Laser bedienen", "Anna Meier", 3);

        Assert.Equal(3, (int)(await Get("workerskillresourcemaps")).Single(m => (long)m["SkillId"]! == 21 && (long)m["ResourceId"]! == 61)["Priority"]!);
    }

    [Fact]
    public async Task Workplaces_page_adds_a_workplace()
    {
        var cut = await Open<ErpWorkStations>("TruLaser 3030");
        AddRow(cut);
        Fill(cut, 0, "Schleifplatz");
        Pick(cut, 0, "Schweissplatz");
        Pick(cut, 1, "Spätschicht");
        Pick(cut, 2, "Schweisserei");
        Fill(cut, 2, "0.5");
        Commit(cut, "Schleifplatz hinzugefügt");

        var station = (await Get("workstations")).Single(s => (string)s["Name"]! == "Schleifplatz");
        Assert.Equal((43L, 12L, 52L, 0.5), ((long)station["SkillIds"]![0]!, (long)station["ShiftPlanIds"]![0]!, (long)station["ResourceGroupId"]!, (double)station["Capacity"]!));
    }

    [Fact]
    public async Task Workplace_skills_page_adds_a_skill()
    {
        var cut = await Open<ErpMachineSkills>("Faserlaser 6 kW");
        AddRow(cut);
        Fill(cut, 0, "Entgratmaschine");
        Pick(cut, 0, "Abkanten");
        Pick(cut, 1, "Halb-Automatisiert");
        Commit(cut, "Entgratmaschine hinzugefügt");

        var skill = (await Get("machineskills")).Single(s => (string)s["Name"]! == "Entgratmaschine");
        Assert.Equal((2L, "semiautomated"), ((long)skill["SkillGroupId"]!, (string)skill["MachineSkillMode"]!));
    }

    [Fact]
    public async Task Workplace_priority_page_moves_a_workplace_to_another_priority()
    {
        var cut = await Open<ErpWorkplacePriority>("Faserlaser 6 kW");
        DragAndDrop(cut, "Faserlaser 6 kW", "TruLaser 3030", 2);

        Assert.Equal(2, (int)(await Get("workplaceskillresourcemaps")).Single(m => (long)m["ResourceId"]! == 81)["Priority"]!);
    }

    [Fact]
    public async Task Resource_groups_page_deletes_a_group()
    {
        var cut = await Open<ErpResourceGroups>("Schweisserei");
        // The deletion is confirmed twice: the row text vanishes from the table and the group's id
        // is missing on the server.
        cut.FindAll("tbody tr").Single(r => r.TextContent.Contains("Extern")).QuerySelector("td button")!.Click();

        cut.WaitForAssertion(() => Assert.DoesNotContain("Extern", cut.Find("tbody").TextContent));
        Assert.DoesNotContain(await Get("resourcegroups"), g => (long)g["Id"]! == 54);
    }

    [Fact]
    public async Task Skill_groups_page_adds_a_group_with_a_grouping_criterion()
    {
        var cut = await Open<ErpSkillGroups>("Laserschneiden");
        AddRow(cut);
        Fill(cut, 0, "Entgraten");
        Fill(cut, 1, "deburr");
        Pick(cut, 0, "Blechdicke");
        Commit(cut, "Entgraten hinzugefügt");

        var group = (await Get("skillgroups")).Single(g => (string)g["Name"]! == "Entgraten");
        Assert.Equal(("deburr", "32"), ((string)group["ExtTypeName"]!, (string)group["GroupingCriteriaTemplateIds"]!.Single()!));
    }

    [Fact]
    public async Task Grouping_criteria_page_adds_a_template()
    {
        var cut = await Open<ErpGroupingCriteriaTemplates>("Blechmaterial");
        AddRow(cut);
        Fill(cut, 0, "Auftragsdicke");
        Pick(cut, 0, "ERP");
        Pick(cut, 1, "Auftrag");
        Pick(cut, 2, "Material");
        Pick(cut, 3, "Hoch");
        Commit(cut, "Auftragsdicke hinzugefügt");

        var template = (await Get("groupingcriteriatemplates")).Single(t => (string)t["Name"]! == "Auftragsdicke");
        // The picked display texts are expected to be stored as these lowercase values.
        Assert.Equal(("erp", "order", "material", "strong"),
            ((string)template["Source"]!, (string)template["ObjectType"]!, (string)template["ProcessType"]!, (string)template["Weight"]!));
    }

    [Fact]
    public async Task Configuration_check_page_shows_the_seeds_warning()
    {
        // Open waits for the warning text itself, so the table already holds it when the row is
        // read.
        var cut = await Open<ConfigEvaluation>("Die Fähigkeit 'WIG-Schweissen' ist keinem Mitarbeiter zugewiesen.");

        // Single also requires that this page lists exactly one entry.
        Assert.Equal(["Warnung", "Fähigkeiten Mitarbeiter"], cut.FindAll("tbody tr").Single().QuerySelectorAll("td").Take(2).Select(td => td.TextContent.Trim()));
    }

    [Fact]
    public async Task Stock_locations_page_edits_a_location()
    {
        var cut = await Open<ErpStockLocations>("Regal A1");
        // Index 1 clicks the second button in the row's cells; the wait after it expects input
        // fields to appear in the table body.
        cut.FindAll("tbody tr").Single(r => r.TextContent.Contains("Regal A1")).QuerySelectorAll("td button")[1].Click();
        cut.WaitForElement("tbody input");
        Fill(cut, 2, "D");
        Commit(cut, "Regal A1 gespeichert");

        Assert.Equal("D", (string)(await Get("stocklocations")).Single(l => (long)l["Id"]! == 91)["Zone"]!);
    }

    /// <summary>
    /// Signs in, renders the providers the helpers need, renders the page and waits until the given
    /// seeded text appears, which shows the page's data has loaded.
    /// </summary>
    private async Task<IRenderedComponent<TPage>> Open<TPage>(string seeded) where TPage : IComponent
    {
        await SignIn();
        _popovers = Render<MudPopoverProvider>();
        _snackbars = Render<MudSnackbarProvider>();
        var cut = Render<TPage>();
        cut.WaitForAssertion(() => Assert.Contains(seeded, cut.Markup));
        return cut;
    }

    /// <summary>
    /// The add button is found by its mt-4 class; waiting for an input in the table body confirms a
    /// new edit row appeared.
    /// </summary>
    private static void AddRow<T>(IRenderedComponent<T> cut) where T : IComponent
    {
        cut.Find("button.mt-4").Click();
        cut.WaitForElement("tbody input");
    }

    /// <summary>
    /// The edit row is the only body row containing an input; Single throws if no row or several
    /// rows are in edit mode.
    /// </summary>
    private static IElement EditRow<T>(IRenderedComponent<T> cut) where T : IComponent =>
        cut.FindAll("tbody tr").Single(r => r.QuerySelector("input") is not null);

    private static void Fill<T>(IRenderedComponent<T> cut, int index, string text) where T : IComponent
    {
        // Indexes count only inputs that are neither readonly nor checkboxes, so Fill and Pick
        // number their fields separately. The input is looked up again for each event because the
        // first event may rerender the row.
        IElement Input() => EditRow(cut).QuerySelectorAll("input:not([readonly]):not([type=checkbox])")[index];
        // Input and then Change fire both oninput and onchange, so a binding on either event takes
        // the text.
        Input().Input(text);
        Input().Change(text);
    }

    private void Pick<T>(IRenderedComponent<T> cut, int index, params string[] items) where T : IComponent
    {
        // Clicking the select's input control opens its list in the popover provider; each item is
        // then looked up among open popovers and clicked in turn.
        EditRow(cut).QuerySelectorAll("div.mud-select > div.mud-input-control")[index].Click();
        foreach (var item in items)
            _popovers.WaitForElements(".mud-popover-open .mud-list-item").First(e => e.TextContent.Trim() == item).Click();
    }

    private void Commit<T>(IRenderedComponent<T> cut, string message) where T : IComponent
    {
        // The commit button is the one in the edit row's last cell.
        IElement Button() => EditRow(cut).QuerySelectorAll("td").Last().QuerySelector("button")!;
        cut.WaitForAssertion(() => Assert.False(Button().HasAttribute("disabled")));
        Button().Click();
        _snackbars.WaitForAssertion(() => Assert.Contains(message, _snackbars.Markup));
    }

    /// <summary>
    /// Clicks the skill's button to show its drop zones, whose identifiers have the form
    /// skill__priority. The resource's item is dragged from whichever zone of that skill holds it
    /// and dropped on the zone of the wanted priority. For priority 3 the target is
    /// "&lt;skill&gt;__3". The snackbar message confirms the change was assigned.
    /// </summary>
    private void DragAndDrop<T>(IRenderedComponent<T> cut, string skill, string resource, int priority) where T : IComponent
    {
        cut.WaitForElements("button").First(b => b.TextContent.Trim() == skill).Click();
        cut.FindAll($"[identifier^='{skill}__'] .mud-drop-item").Single(i => i.TextContent.Trim() == resource).DragStart();
        cut.Find($"[identifier='{skill}__{priority}']").Drop();
        _snackbars.WaitForAssertion(() => Assert.Contains($"{resource} Priorität {priority} für {skill} zugewiesen", _snackbars.Markup));
    }

    /// <summary>
    /// Every call creates a new signed-in API client and parses the answer as a JSON array.
    /// </summary>
    private async Task<JArray> Get(string path) => JArray.Parse(await (await ServerApi()).GetStringAsync(path));
}
