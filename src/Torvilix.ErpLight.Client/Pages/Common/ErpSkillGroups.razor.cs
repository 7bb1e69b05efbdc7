/*
 * Backs the editor-only skill group page. LoadData fetches skill groups and grouping criteria
 * templates, sorts both by name and keeps them for rendering. The add, update and delete handlers
 * call the matching API method and show a success or error snackbar; none reloads the lists. The
 * selection-text helper resolves ids against the loaded templates, so LoadData must run first.
 */
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Client.Services.Extensions;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Pages.Common;

[Route("/common/skillgroups")]
[Authorize(Roles = "editor")]
public partial class ErpSkillGroups : ErpLightComponent
{
    private const string Title = "Fähigkeiten Gruppen";
    private List<SkillGroupEditModel> _skillGroups = [];
    private List<GroupingCriteriaTemplateDto> _groupingCriteriaTemplates = [];

    private async Task LoadData()
    {
        var skillgroups = await ApiService.GetSkillGroups();
        var grouping = await ApiService.GetGroupingCriteriaTemplates();

        // Skill groups become edit models; templates stay as DTOs for the id-to-name lookup.
        _skillGroups = [.. skillgroups.OrderBy(x => x.Name).Select(SkillGroupEditModel.FromDto)];
        _groupingCriteriaTemplates = [.. grouping.OrderBy(x => x.Name)];

        // InvokeAsync runs the rerender on the component's dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    private async Task DeleteSkillGroup(SkillGroupDto skillGroup)
    {
        var (text, severity) = await ApiService.TryDeleteSkillGroup(skillGroup)
            ? ($"{skillGroup.Name} gelöscht", Severity.Success)
            : ($"{skillGroup.Name} konnte nicht gelöscht werden", Severity.Error);

        Snackbar.Add(text, severity);
    }

    private async Task AddSkillGroup(SkillGroupDto skillGroup)
    {
        var (text, severity) = await ApiService.TryAddSkillGroup(skillGroup)
            ? ($"{skillGroup.Name} hinzugefügt", Severity.Success)
            : ($"{skillGroup.Name} konnte nicht hinzugefügt werden", Severity.Error);

        Snackbar.Add(text, severity);
    }

    private async Task UpdateSkillGroup(SkillGroupDto skillGroup)
    {
        var (text, severity) = await ApiService.TryUpdateSkillGroup(skillGroup)
            ? ($"{skillGroup.Name} gespeichert", Severity.Success)
            : ($"{skillGroup.Name} konnte nicht gespeichert werden", Severity.Error);

        Snackbar.Add(text, severity);
    }

    /// <summary>
    /// long.Parse throws on a non-numeric id. An id with no loaded template maps to a null name:
    /// with only template 3 loaded, ids "3" and "9" give its name and null.
    /// </summary>
    private string GroupingCriteriaMultiSelect(List<string> groupingCriteriaTemplateIds)
        => groupingCriteriaTemplateIds
                        .Select(long.Parse)
                        .MultiSelectionTextFunc(x => _groupingCriteriaTemplates.FirstOrDefault(y => y.Id == x)?.Name);
}
