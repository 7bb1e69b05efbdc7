/*
 * Editor-only page that lists worker-to-skill priority mappings grouped by skill and lets the user
 * drag a worker into another priority zone. LoadData fetches the mappings through ApiService into
 * edit models, and Items turns them into drop items whose selector joins skill name and priority
 * with "__". A drop reads the priority from the target zone identifier, sends the update, and
 * reloads everything if that fails. A snackbar reports the outcome, and a per-skill dictionary
 * keeps expand and collapse state.
 */
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Dto;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

using MudBlazor;

namespace Torvilix.ErpLight.Client.Pages.Worker;

[Route("/worker/priority")]
[Authorize(Roles = "editor")]
public partial class ErpWorkerPriority : ErpLightComponent
{
    private const string Title = "Priorität innerhalb von Fähigkeiten";
    private List<WorkerPriorityEditModel> _workerPriorities = [];
    private readonly Dictionary<string, bool> _collapseStates = [];
    private WorkerPriorityEditModel? _newItem;
    class DropItem
    {
        public string? Selector { get; set; }
        public WorkerPriorityEditModel? Model { get; set; }
    }
    
    /// <summary>
    /// Rebuilt on every access from the current list; for example, skill "Weld" at priority 2 gets
    /// selector "Weld__2".
    /// </summary>
    private List<DropItem> Items
        => GroupedPrioritiesBySkill.SelectMany(groupedBySkill
            => groupedBySkill.Select(model
                => new DropItem { Model = model, Selector = $"{model.SkillName}__{model.Priority}" })).ToList();
    private List<IGrouping<string, WorkerPriorityEditModel>> GroupedPrioritiesBySkill
        => _workerPriorities.GroupBy(x => x.SkillName).ToList();

    protected override async Task OnInitializedAsync()
    {
        BusyProvider.IsBusy();
        await LoadData();
        await InvokeAsync(StateHasChanged);
        BusyProvider.IsNotBusy();
        await base.OnInitializedAsync();
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // When a new item is pending, it is cleared before the awaits so the next render does not
        // scroll again, and then the last table row is scrolled into view.
        if (_newItem is not null)
        {
            _newItem = null;
            await InvokeAsync(StateHasChanged);
            await ScrollManager.ScrollIntoViewAsync(".erp-edit-table .mud-table-body tr:last-child", ScrollBehavior.Smooth);
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Updates local list and server when drop occurred
    /// </summary>
    private async Task ItemUpdated(MudItemDropInfo<DropItem> dropInfo)
    {
        bool success = false;
        WorkerPriorityEditModel? edit = dropInfo.Item?.Model;
        // The selector moves to the target zone before parsing, so the item sits there locally
        // until a failed update reloads the list.
        dropInfo.Item!.Selector = dropInfo.DropzoneIdentifier;
        
        // Stays -100 only when there is no model; a failed parse sets it to 0, and the failure
        // message shows either value.
        int parsed = -100;
        // Takes the text after the last "__", so "Weld__3" gives 3.
        if (edit is not null && int.TryParse(dropInfo.DropzoneIdentifier.Split("__").LastOrDefault(), out parsed))
        {
            edit.Priority = parsed;
            success = await ApiService.TryUpdateWorkerSkillResMap(edit.ToDto());
        }

        // A reload throws away the local priority change so the view matches the server again.
        if (!success)
            await LoadData();

        string msg;
        Severity severity;
        if (!success)
        {
            msg = $"Zuweisung Mitarbeiter {dropInfo.Item.Model!.ResourceName} Priorität {parsed} für {dropInfo.Item.Model!.SkillName} fehlgeschlagen";
            severity = Severity.Error;
        }
        else
        {
            msg = $"Mitarbeiter {dropInfo.Item.Model!.ResourceName} Priorität {parsed} für {dropInfo.Item.Model!.SkillName} zugewiesen";
            severity = Severity.Success;
        }
        Snackbar.Add(msg, severity);
    }

    private void ToggleCollapse(string skillName)
    {
        // The first toggle of a skill stores true (expanded), and each later toggle flips the
        // stored value.
        if (!_collapseStates.TryAdd(skillName, true)) _collapseStates[skillName] = !_collapseStates[skillName];
        StateHasChanged();
    }

    /// <summary>
    /// A skill that has never been toggled counts as collapsed.
    /// </summary>
    private bool IsExpanded(string skillName) => _collapseStates.ContainsKey(skillName) && _collapseStates[skillName];
    
    private async Task LoadData()
    {
        var skillResourceMaps = await ApiService.GetWorkerSkillResourceMaps();
        _workerPriorities = [.. skillResourceMaps.Select(WorkerPriorityEditModel.FromDto)];
        await InvokeAsync(StateHasChanged);
    }
}
