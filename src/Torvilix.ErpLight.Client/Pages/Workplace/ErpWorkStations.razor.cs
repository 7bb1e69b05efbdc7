/*
 * A Blazor page for editors that lists, adds, edits and deletes work stations in a MudBlazor data
 * table, with the render tree built in C# rather than Razor markup. DataTableComponent receives
 * LoadData as its loading task. LoadData fetches work stations, shift plans, machine skills and
 * resource groups and keeps each as a list sorted by name. The row templates read those lists to
 * turn stored ids into names and to fill the select inputs. The add, update and delete callbacks
 * call the API and report the result in a snackbar, while the edit row writes input changes
 * straight into the WorkStationEditModel.
 */
using Torvilix.ErpLight.Client.Components;
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Client.Services.Extensions;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Pages.Workplace;

[Microsoft.AspNetCore.Components.Route("/workplace/workplaces")]
[Authorize(Roles = "editor")]
public class ErpWorkStations : ErpLightComponent
{
    /// <summary>
    /// These lookup lists are filled only by LoadData. Until it finishes they are empty, so every
    /// name lookup in the row templates yields null.
    /// </summary>
    private List<ShiftPlanDto> _shiftPlans = new List<ShiftPlanDto>();
    private List<MachineSkillDto> _machineSkills = new List<MachineSkillDto>();
    private List<ResourceGroupDto> _resourceGroups = new List<ResourceGroupDto>();
    /// <summary>
    /// The models shown by the table, passed to it as the EditModels parameter. LoadData replaces
    /// this list as a whole instead of changing it in place.
    /// </summary>
    private List<WorkStationEditModel> _workStations = new List<WorkStationEditModel>();

    private const string Title = "Arbeitsplätze";

    /// <summary>
    /// Newline and indentation markup placed between neighbouring cells in the header and in both
    /// row templates.
    /// </summary>
    private const string CellSeparator = "\n        ";

    /// <summary>
    /// The four API calls run one after another, each awaited before the next starts. Each result
    /// is sorted by name into a new local list and then assigned to its field in one step, so a
    /// render never sees a half-filled list. StateHasChanged goes through InvokeAsync so it runs on
    /// the renderer's synchronization context after the awaits.
    /// </summary>
    private async Task LoadData()
    {
        var workStations = await ApiService.GetWorkStations();
        var shiftPlans = await ApiService.GetShiftPlans();
        var machineSkills = await ApiService.GetMachineSkills();
        var resourceGroups = await ApiService.GetResourceGroups();

        var myWorkStations = new List<WorkStationEditModel>();
        // Sorting happens on the DTOs, and then WorkStationEditModel.FromDto converts each one in
        // that order.
        myWorkStations.AddRange(workStations.OrderBy(x => x.Name).Select(WorkStationEditModel.FromDto));
        _workStations = myWorkStations;

        var myShiftPlans = new List<ShiftPlanDto>();
        myShiftPlans.AddRange(shiftPlans.OrderBy(x => x.Name));
        _shiftPlans = myShiftPlans;

        var mySkills = new List<MachineSkillDto>();
        mySkills.AddRange(machineSkills.OrderBy(x => x.Name));
        _machineSkills = mySkills;

        var myResourceGroups = new List<ResourceGroupDto>();
        myResourceGroups.AddRange(resourceGroups.OrderBy(x => x.Name));
        _resourceGroups = myResourceGroups;

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Only the boolean from TryDeleteWorkStation decides the message and its severity. This method
    /// does not touch _workStations.
    /// </summary>
    private async Task DeleteWorkStation(WorkStationDto workStation)
    {
        var deleted = await ApiService.TryDeleteWorkStation(workStation);
        var message = deleted
            ? workStation.Name + " gelöscht"
            : workStation.Name + " konnte nicht gelöscht werden";
        var severity = deleted ? Severity.Success : Severity.Error;

        Snackbar.Add(message, severity);
    }

    /// <summary>
    /// Accepts -1 as a special value and otherwise only 0.1 through 1 inclusive. For example, 0.05
    /// and -0.5 are refused with an error snackbar and leave the model unchanged, while -1, 0.1 and
    /// 0.7 reach context.SetCapacity. The numeric field's Min of -1 still lets a user enter values
    /// such as -0.5, and this check catches them.
    /// </summary>
    private void SetCapacity(WorkStationEditModel context, double capacity)
    {
        if (capacity != -1 && (capacity < 0.1 || capacity > 1))
        {
            Snackbar.Add("Wert ungültig, erlaubt: -1 und 0.1 bis 1", Severity.Error);
            return;
        }

        context.SetCapacity(capacity);
    }

    private async Task AddWorkStation(WorkStationDto workStation)
    {
        var added = await ApiService.TryAddWorkStation(workStation);
        var message = added
            ? workStation.Name + " hinzugefügt"
            : workStation.Name + " konnte nicht hinzugefügt werden";
        var severity = added ? Severity.Success : Severity.Error;

        Snackbar.Add(message, severity);
    }

    private async Task UpdateWorkStation(WorkStationDto workStation)
    {
        var updated = await ApiService.TryUpdateWorkStation(workStation);
        var message = updated
            ? workStation.Name + " gespeichert"
            : workStation.Name + " konnte nicht gespeichert werden";
        var severity = updated ? Severity.Success : Severity.Error;

        Snackbar.Add(message, severity);
    }

    /// <summary>
    /// Each id string is parsed with long.Parse, which throws on text that is not a number. The id
    /// is then mapped to the name of the matching loaded shift plan, or null if none matches, and
    /// Extensions.MultiSelectionTextFunc builds the display text from these.
    /// </summary>
    private string ShiftMultiSelect(List<string> shiftPlanIds)
    {
        return Extensions.MultiSelectionTextFunc(
            shiftPlanIds.Select(long.Parse),
            x => _shiftPlans.FirstOrDefault(y => y.Id == x)?.Name);
    }

    /// <summary>
    /// Same as ShiftMultiSelect, but names come from _machineSkills. The display row and the skill
    /// select's MultiSelectionTextFunc both use it.
    /// </summary>
    private string SkillMultiSelect(List<string> skillIds)
    {
        return Extensions.MultiSelectionTextFunc(
            skillIds.Select(long.Parse),
            x => _machineSkills.FirstOrDefault(y => y.Id == x)?.Name);
    }

    /// <summary>
    /// Sequence numbers are fixed literals tied to each position in the code, so the renderer can
    /// match frames between renders. The header helpers use 14 to 44, the display row 46 to 77 and
    /// the edit row 80 to 160, with gaps left for the offsets each helper adds.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Title)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenComponent<DataTableComponent<WorkStationEditModel, WorkStationDto>>(4);
        builder.AddComponentParameter(5, "EditModels", _workStations);
        builder.AddComponentParameter(6, "Title", Title);
        // The table decides when to call LoadData; this page never calls it directly.
        builder.AddComponentParameter(7, "LoadingTask", new Func<Task>(LoadData));
        builder.AddComponentParameter(8, "OnAdd", new Func<WorkStationDto, Task>(AddWorkStation));
        builder.AddComponentParameter(9, "OnUpdate", new Func<WorkStationDto, Task>(UpdateWorkStation));
        builder.AddComponentParameter(10, "OnDelete", new Func<WorkStationDto, Task>(DeleteWorkStation));
        // Eight col elements, one for each of the eight columns in the header and rows.
        builder.AddAttribute(11, "ColGroup", (RenderFragment)(colGroup => colGroup.AddMarkupContent(12,
            "<col>\n        <col>\n        <col>\n        <col>\n        <col>\n        <col>\n        <col>\n        <col>")));
        builder.AddAttribute(13, "HeaderContent", (RenderFragment)BuildHeader);
        // Both templates get the row's edit model as context. The display row and the edit row use
        // separate sequence ranges starting at 45 and 79.
        builder.AddAttribute(45, "RowTemplate",
            (RenderFragment<WorkStationEditModel>)(context => row => BuildRow(row, context)));
        builder.AddAttribute(79, "RowEditingTemplate",
            (RenderFragment<WorkStationEditModel>)(context => row => BuildEditRow(row, context)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each AddHeaderCell uses its sequence and the next two numbers, and the separator takes the
    /// number after that. For example, the Name cell uses 14, 15 and 16, and its separator uses 17.
    /// </summary>
    private static void BuildHeader(RenderTreeBuilder header)
    {
        AddHeaderCell(header, 14, "Name");
        header.AddMarkupContent(17, CellSeparator);
        AddHeaderCell(header, 18, "Fähigkeit");
        header.AddMarkupContent(21, CellSeparator);
        AddHeaderCell(header, 22, "Schichtpläne");
        header.AddMarkupContent(25, CellSeparator);
        AddHeaderCell(header, 26, "Extern");
        header.AddMarkupContent(29, CellSeparator);
        AddHeaderCell(header, 30, "Externe ID");
        header.AddMarkupContent(33, CellSeparator);
        AddHeaderCell(header, 34, "Gruppe");
        header.AddMarkupContent(37, CellSeparator);
        AddHeaderCell(header, 38, "Kapazität");
        header.AddMarkupContent(41, CellSeparator);
        AddHeaderCell(header, 42, "Default");
    }

    /// <summary>
    /// A read-only row. Skill and shift plan ids are shown as names, External and Default as icons,
    /// and capacity through the model's CapacityString.
    /// </summary>
    private void BuildRow(RenderTreeBuilder row, WorkStationEditModel context)
    {
        AddCell(row, 46, null, cell => cell.AddContent(48, context.Name));
        row.AddMarkupContent(49, CellSeparator);
        AddCell(row, 50, null, cell => cell.AddContent(52, SkillMultiSelect(context.SkillIds.ToList())));
        row.AddMarkupContent(53, CellSeparator);
        AddCell(row, 54, null, cell => cell.AddContent(56, ShiftMultiSelect(context.ShiftPlanIds.ToList())));
        row.AddMarkupContent(57, CellSeparator);
        AddCell(row, 58, null, cell => AddBooleanIcon(cell, 60, context.External));
        row.AddMarkupContent(62, CellSeparator);
        AddCell(row, 63, null, cell => cell.AddContent(65, context.ExternalId));
        row.AddMarkupContent(66, CellSeparator);
        // Shows an empty cell if the work station's ResourceGroupId matches none of the loaded
        // groups.
        AddCell(row, 67, null, cell => cell.AddContent(69,
            _resourceGroups.FirstOrDefault(r => r.Id == context.ResourceGroupId)?.Name));
        row.AddMarkupContent(70, CellSeparator);
        AddCell(row, 71, null, cell => cell.AddContent(73, context.CapacityString));
        row.AddMarkupContent(74, CellSeparator);
        AddCell(row, 75, null, cell => AddBooleanIcon(cell, 77, context.Default));
    }

    /// <summary>
    /// Each input's ValueChanged callback writes the new value into the context model right away.
    /// External, Default and Capacity go through model methods rather than direct assignment.
    /// </summary>
    private void BuildEditRow(RenderTreeBuilder row, WorkStationEditModel context)
    {
        AddCell(row, 80, null, cell =>
        {
            cell.OpenComponent<MudTextField<string>>(82);
            cell.AddComponentParameter(83, "Required", true);
            cell.AddComponentParameter(84, "Immediate", true);
            cell.AddComponentParameter(85, "Value", context.Name);
            cell.AddComponentParameter(86, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => context.Name = value));
            cell.CloseComponent();
        });
        row.AddMarkupContent(87, CellSeparator);

        AddCell(row, 88, "min-width-250", cell =>
        {
            cell.OpenComponent<MudSelect<string>>(91);
            cell.AddComponentParameter(92, "MultiSelection", true);
            cell.AddComponentParameter(93, "Required", true);
            cell.AddComponentParameter(94, "MultiSelectionTextFunc", new Func<List<string>, string>(SkillMultiSelect));
            cell.AddComponentParameter(95, "SelectedValues", context.SkillIds);
            cell.AddComponentParameter(96, "SelectedValuesChanged",
                EventCallback.Factory.Create<IEnumerable<string>>(this, values => context.SkillIds = values));
            cell.AddAttribute(97, "ChildContent", (RenderFragment)(items =>
            {
                // Only skills whose Default flag equals the work station's Default flag are
                // offered, so ticking the Default checkbox changes the list of choices.
                foreach (var machineSkill in _machineSkills.Where(skill => skill.Default == context.Default).OrderBy(x => x.Name))
                {
                    // Ids are turned into strings because the select is typed as string.
                    // SkillMultiSelect parses them back with long.Parse to show names.
                    AddSelectItem(items, 98, machineSkill.Id.ToString(), machineSkill.Name);
                }
            }));
            cell.CloseComponent();
        });
        row.AddMarkupContent(102, CellSeparator);

        AddCell(row, 103, "min-width-200", cell =>
        {
            cell.OpenComponent<MudSelect<string>>(106);
            cell.AddComponentParameter(107, "MultiSelection", true);
            cell.AddComponentParameter(108, "Required", true);
            cell.AddComponentParameter(109, "MultiSelectionTextFunc", new Func<List<string>, string>(ShiftMultiSelect));
            cell.AddComponentParameter(110, "SelectedValues", context.ShiftPlanIds);
            cell.AddComponentParameter(111, "SelectedValuesChanged",
                EventCallback.Factory.Create<IEnumerable<string>>(this, values => context.ShiftPlanIds = values));
            cell.AddAttribute(112, "ChildContent", (RenderFragment)(items =>
            {
                foreach (var shiftPlan in _shiftPlans.OrderBy(x => x.Name))
                {
                    AddSelectItem(items, 113, shiftPlan.Id.ToString(), shiftPlan.Name);
                }
            }));
            cell.CloseComponent();
        });
        row.AddMarkupContent(117, CellSeparator);

        // SetExternal is called instead of assigning the field. The capacity field below is
        // disabled whenever External is true.
        AddCell(row, 118, null, cell =>
        {
            cell.OpenComponent<MudCheckBox<bool>>(120);
            cell.AddComponentParameter(121, "Value", context.External);
            cell.AddComponentParameter(122, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, x => context.SetExternal(x)));
            cell.CloseComponent();
        });
        row.AddMarkupContent(123, CellSeparator);

        AddCell(row, 124, null, cell =>
        {
            cell.OpenComponent<MudTextField<string>>(126);
            cell.AddComponentParameter(127, "Value", context.ExternalId);
            cell.AddComponentParameter(128, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => context.ExternalId = value));
            cell.CloseComponent();
        });
        row.AddMarkupContent(129, CellSeparator);

        AddCell(row, 130, "min-width-200", cell =>
        {
            // A single select typed as long, so it binds ResourceGroupId directly without string
            // conversion.
            cell.OpenComponent<MudSelect<long>>(133);
            cell.AddComponentParameter(134, "Required", true);
            cell.AddComponentParameter(135, "Value", context.ResourceGroupId);
            cell.AddComponentParameter(136, "ValueChanged",
                EventCallback.Factory.Create<long>(this, value => context.ResourceGroupId = value));
            cell.AddAttribute(137, "ChildContent", (RenderFragment)(items =>
            {
                foreach (var resourceGroup in _resourceGroups.OrderBy(x => x.Name))
                {
                    AddSelectItem(items, 138, resourceGroup.Id, resourceGroup.Name);
                }
            }));
            cell.CloseComponent();
        });
        row.AddMarkupContent(142, CellSeparator);

        AddCell(row, 143, null, cell =>
        {
            // ValueChanged goes through SetCapacity, which refuses out-of-range values, so the
            // model keeps its previous capacity when input is rejected. Min, Max and Step only
            // guide the input; they do not enforce the gap between -1 and 0.1.
            cell.OpenComponent<MudNumericField<double>>(145);
            cell.AddComponentParameter(146, "Value", context.Capacity);
            cell.AddComponentParameter(147, "ValueChanged",
                EventCallback.Factory.Create<double>(this, newCapacity => SetCapacity(context, newCapacity)));
            cell.AddComponentParameter(148, "Min", -1d);
            cell.AddComponentParameter(149, "Max", 1d);
            cell.AddComponentParameter(150, "Step", 0.1);
            cell.AddComponentParameter(151, "Text", context.CapacityString);
            cell.AddComponentParameter(152, "Required", true);
            cell.AddComponentParameter(153, "Immediate", true);
            cell.AddComponentParameter(154, "Disabled", context.External);
            cell.CloseComponent();
        });
        row.AddMarkupContent(155, CellSeparator);

        AddCell(row, 156, null, cell =>
        {
            // The Default value set here also filters which machine skills the skill select
            // offers.
            cell.OpenComponent<MudCheckBox<bool>>(158);
            cell.AddComponentParameter(159, "Value", context.Default);
            cell.AddComponentParameter(160, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, x => context.SetDefault(x)));
            cell.CloseComponent();
        });
    }

    /// <summary>
    /// Uses sequence, sequence + 1 and sequence + 2, so callers leave three numbers free for each
    /// header cell.
    /// </summary>
    private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 2, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The Class parameter is added only when cssClass is not null. Skipping sequence + 1 is
    /// harmless because sequence numbers only need to increase. The content fragment numbers its
    /// own frames separately.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string? cssClass, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(sequence);
        if (cssClass != null)
        {
            builder.AddComponentParameter(sequence + 1, "Class", cssClass);
        }
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence and sequence + 1 to render a BooleanIcon for the given flag.
    /// </summary>
    private static void AddBooleanIcon(RenderTreeBuilder builder, int sequence, bool value)
    {
        builder.OpenComponent<BooleanIcon>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        builder.CloseComponent();
    }

    /// <summary>
    /// T is inferred from value, giving string items for the skill and shift plan selects and long
    /// items for the resource group select. Inside the item loops the same sequence numbers repeat
    /// for every item.
    /// </summary>
    private static void AddSelectItem<T>(RenderTreeBuilder builder, int sequence, T value, string text)
    {
        builder.OpenComponent<MudSelectItem<T>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(item => item.AddContent(sequence + 3, text)));
        builder.CloseComponent();
    }
}
