/*
 * Page for editor-role users that lists employee skills and skill groups and sends add, update and
 * delete requests for single skills through ApiService. LoadData fills both lists, sorted by name,
 * and each change method reports the success or failure of its request in a snackbar.
 */
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Dto;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;

using MudBlazor;

namespace Torvilix.ErpLight.Client.Pages.Worker
{
  [Authorize(Roles = "editor")]
  public partial class ErpHumanSkills : ErpLightComponent
  {
    /// <summary>
    /// Starts empty so the page can render before LoadData has run.
    /// </summary>
    private List<HumanSkillEditModel> _humanSkills = new();
    private List<SkillGroupDto> _skillGroups = new();
    private const string Title = "Fähigkeiten Mitarbeiter";

    /// <summary>
    /// Both requests run one after the other, and the lists are replaced with new instances rather
    /// than cleared. A re-render is then requested through InvokeAsync so that it runs on the
    /// component's dispatcher.
    /// </summary>
    private async Task LoadData()
    {
      var humanSkills = await ApiService.GetHumanSkills();
      var skillGroups = await ApiService.GetSkillGroups();

      _humanSkills = new();
      _humanSkills.AddRange(humanSkills.OrderBy(x => x.Name).Select(HumanSkillEditModel.FromDto));

      _skillGroups = new();
      _skillGroups.AddRange(skillGroups.OrderBy(x => x.Name));

      await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The boolean result of the Try call alone picks the message and the severity, and
    /// _humanSkills is not changed here.
    /// </summary>
    private async Task DeleteHumanSkill(HumanSkillDto humanSkill)
    {
      string msgStr;
      Severity severity;
      if (!await ApiService.TryDeleteHumanSkill(humanSkill))
      {
        msgStr = humanSkill.Name + " konnte nicht gelöscht werden";
        severity = Severity.Error;
      }
      else
      {
        msgStr = humanSkill.Name + " gelöscht";
        severity = Severity.Success;
      }

      Snackbar.Add(msgStr, severity);
    }

    private async Task AddHumanSkill(HumanSkillDto humanSkill)
    {
      string msgStr;
      Severity severity;

      if (!await ApiService.TryAddHumanSkill(humanSkill))
      {
        msgStr = humanSkill.Name + " konnte nicht hinzugefügt werden";
        severity = Severity.Error;
      }
      else
      {
        msgStr = humanSkill.Name + " hinzugefügt";
        severity = Severity.Success;
      }

      Snackbar.Add(msgStr, severity);
    }

    private async Task UpdateHumanSkill(HumanSkillDto humanSkill)
    {
      string msgStr;
      Severity severity;

      if (!await ApiService.TryUpdateHumanSkill(humanSkill))
      {
        msgStr = humanSkill.Name + " konnte nicht gespeichert werden";
        severity = Severity.Error;
      }
      else
      {
        msgStr = humanSkill.Name + " gespeichert";
        severity = Severity.Success;
      }

      Snackbar.Add(msgStr, severity);
    }
  }
}
