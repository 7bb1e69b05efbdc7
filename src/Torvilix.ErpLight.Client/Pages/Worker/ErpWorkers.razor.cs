/*
 * Code-behind for the editor-only workers page: LoadData fetches workers, skills, shift plans and
 * resource groups, sorts them for display and re-renders. Add, update and delete each call the API
 * and show a German snackbar that names the worker and the outcome. The multi-select text
 * functions turn the selected string ids back into skill or shift plan names, using the lists
 * loaded here.
 */
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Client.Services;
using Torvilix.ErpLight.Client.Services.Extensions;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Pages.Worker;

[Route(Routes.Workers)]
[Authorize(Roles = "editor")]
public partial class ErpWorkers : ErpLightComponent
{
    private List<WorkerEditModel> _workers = new();
    private List<HumanSkillDto> _humanSkills = new();
    private List<ShiftPlanDto> _shiftPlans = new();
    private List<ResourceGroupDto> _resourceGroups = new();
    private const string Title = "Mitarbeiter";

    /// <summary>
    /// The four requests run one after another, not in parallel; the fields are replaced only after
    /// all of them succeed, so a call that throws leaves the previous lists in place.
    /// </summary>
    private async Task LoadData()
    {
        var workers = await ApiService.GetWorkers();
        var humanSkills = await ApiService.GetHumanSkills();
        var shiftPlans = await ApiService.GetShiftPlans();
        var resourceGroups = await ApiService.GetResourceGroups();

        _workers = workers.OrderBy(x => x.LastName).ThenBy(x => x.FirstName).Select(WorkerEditModel.FromDto).ToList();
        _humanSkills = humanSkills.OrderBy(x => x.Name).ToList();
        _shiftPlans = shiftPlans.OrderBy(x => x.Name).ToList();
        _resourceGroups = resourceGroups.OrderBy(x => x.Name).ToList();

        await InvokeAsync(StateHasChanged);
    }

    private async Task AddWorker(WorkerDto worker) =>
        Notify(worker, await ApiService.TryAddWorker(worker), "hinzugefügt", "konnte nicht hinzugefügt werden");

    private async Task UpdateWorker(WorkerDto worker) =>
        Notify(worker, await ApiService.TryUpdateWorker(worker), "gespeichert", "konnte nicht gespeichert werden");

    private async Task DeleteWorker(WorkerDto worker) =>
        Notify(worker, await ApiService.TryDeleteWorker(worker), "gelöscht", "konnte nicht gelöscht werden");

    /// <summary>
    /// The message is the first name, then the last name, then the outcome text, for example ending
    /// in "gelöscht"; a failure uses Error severity instead of Success.
    /// </summary>
    private void Notify(WorkerDto worker, bool succeeded, string success, string failure) =>
        Snackbar.Add($"{worker.FirstName} {worker.LastName} {(succeeded ? success : failure)}",
            succeeded ? Severity.Success : Severity.Error);

    /// <summary>
    /// long.Parse throws on a non-numeric id, and an id missing from _humanSkills maps to an empty
    /// name.
    /// </summary>
    private string SkillMultiSelect(List<string> skillIds) =>
        skillIds.Select(long.Parse).MultiSelectionTextFunc(x => _humanSkills.FirstOrDefault(y => y.Id == x)?.Name ?? string.Empty);

    private string ShiftMultiSelect(List<string> shiftPlanIds) =>
        shiftPlanIds.Select(long.Parse).MultiSelectionTextFunc(x => _shiftPlans.FirstOrDefault(y => y.Id == x)?.Name ?? string.Empty);
}
