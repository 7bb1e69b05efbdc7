/*
 * Shows machine skills in an editable table for users in the editor role, and builds the page in
 * code through a RenderTreeBuilder rather than in markup. The page passes its edit-model list and
 * its add, update and delete callbacks to a generic data table component, which runs LoadData as
 * its loading task and calls back with DTOs. LoadData also fills the skill-group list. Both row
 * templates use that list to turn a group id into a name and to offer group choices. Each callback
 * shows its API result as a snackbar message.
 */
#nullable enable
using Torvilix.ErpLight.Client.Components;
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Pages.Workplace;

[Route("/workplace/skills")]
[Authorize(Roles = "editor")]
public class ErpMachineSkills : ErpLightComponent
{
	private const string Title = "Fähigkeiten Maschinen";
	/// <summary>
	/// Replaced by a new list on each load, so the table receives whichever instance exists when
	/// the page renders.
	/// </summary>
	private List<MachineSkillEditModel> _machineSkills = new();
	private List<SkillGroupDto> _skillGroups = new();

	/// <summary>
	/// Fetches skills, then groups, one after the other. It sorts each set by name and replaces
	/// both lists rather than clearing them. It then queues a re-render through InvokeAsync so the
	/// update runs on the renderer's dispatcher.
	/// </summary>
	private async Task LoadData()
	{
		var machineSkills = await ApiService.GetMachineSkills();
		var skillGroups = await ApiService.GetSkillGroups();

		_machineSkills = new List<MachineSkillEditModel>();
		// Sorting happens on the DTOs before mapping, so the table starts out in name order.
		_machineSkills.AddRange(machineSkills.OrderBy(x => x.Name).Select(MachineSkillEditModel.FromDto!));

		_skillGroups = new List<SkillGroupDto>();
		_skillGroups.AddRange(skillGroups.OrderBy(x => x.Name));

		await InvokeAsync(StateHasChanged);
	}

	/// <summary>
	/// None of the three callbacks changes _machineSkills or calls LoadData, so the local list
	/// changes only when LoadData runs again.
	/// </summary>
	private async Task DeleteMachineSkill(MachineSkillDto machineSkill)
	{
		string message;
		Severity severity;

		// The skill name is put into the message text on both success and failure.
		if (!await ApiService.TryDeleteMachineSkill(machineSkill))
		{
			message = machineSkill.Name + " konnte nicht gelöscht werden";
			severity = Severity.Error;
		}
		else
		{
			message = machineSkill.Name + " gelöscht";
			severity = Severity.Success;
		}

		Snackbar.Add(message, severity);
	}

	private async Task AddMachineSkill(MachineSkillDto machineSkill)
	{
		string message;
		Severity severity;

		if (!await ApiService.TryAddMachineSkill(machineSkill))
		{
			message = machineSkill.Name + " konnte nicht hinzugefügt werden";
			severity = Severity.Error;
		}
		else
		{
			message = machineSkill.Name + " hinzugefügt";
			severity = Severity.Success;
		}

		Snackbar.Add(message, severity);
	}

	private async Task UpdateMachineSkill(MachineSkillDto machineSkill)
	{
		string message;
		Severity severity;

		if (!await ApiService.TryUpdateMachineSkill(machineSkill))
		{
			message = machineSkill.Name + " konnte nicht gespeichert werden";
			severity = Severity.Error;
		}
		else
		{
			message = machineSkill.Name + " gespeichert";
			severity = Severity.Success;
		}

		Snackbar.Add(message, severity);
	}

	/// <summary>
	/// This is a linear search by id. If the id is not found, or no groups have loaded yet, it
	/// returns an empty string, so the group cell renders blank instead of throwing.
	/// </summary>
	private string GetSkillGroupName(long skillGroupId)
	{
		return _skillGroups.FirstOrDefault(group => group.Id == skillGroupId)?.Name ?? string.Empty;
	}

	/// <summary>
	/// Sequence numbers here are fixed literals, which lets the renderer match frames across
	/// renders. Each nested RenderFragment starts its own numbering at 0.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PageTitle>(0);
		builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, Title)));
		builder.CloseComponent();

		builder.OpenComponent<DataTableComponent<MachineSkillEditModel, MachineSkillDto>>(2);
		builder.AddComponentParameter(3, "EditModels", _machineSkills);
		builder.AddComponentParameter(4, "Title", Title);
		builder.AddComponentParameter(5, "LoadingTask", new Func<Task>(LoadData));
		builder.AddComponentParameter(6, "OnAdd", new Func<MachineSkillDto, Task>(AddMachineSkill));
		builder.AddComponentParameter(7, "OnUpdate", new Func<MachineSkillDto, Task>(UpdateMachineSkill));
		builder.AddComponentParameter(8, "OnDelete", new Func<MachineSkillDto, Task>(DeleteMachineSkill));
		// Five col elements, one for each of the five header and row cells.
		builder.AddAttribute(9, "ColGroup", (RenderFragment)(columns =>
			columns.AddMarkupContent(0, "<col>\n<col>\n<col>\n<col>\n<col>")));
		builder.AddAttribute(10, "HeaderContent", (RenderFragment)BuildHeader);
		// The row template takes the row's edit model and returns a fragment, so BuildRow and
		// BuildEditingRow capture that model as context.
		builder.AddAttribute(11, "RowTemplate",
			(RenderFragment<MachineSkillEditModel>)(context => row => BuildRow(row, context)));
		builder.AddAttribute(12, "RowEditingTemplate",
			(RenderFragment<MachineSkillEditModel>)(context => row => BuildEditingRow(row, context)));
		builder.CloseComponent();
	}

	private static void BuildHeader(RenderTreeBuilder builder)
	{
		// The header order must stay the same as the cell order in BuildRow and BuildEditingRow.
		AddHeaderCell(builder, 0, "Name");
		AddHeaderCell(builder, 1, "Gruppe");
		AddHeaderCell(builder, 2, "Modus");
		AddHeaderCell(builder, 3, "Externe ID");
		AddHeaderCell(builder, 4, "Default");
	}

	private void BuildRow(RenderTreeBuilder builder, MachineSkillEditModel context)
	{
		AddCell(builder, 0, cell => cell.AddContent(0, context.Name));
		AddCell(builder, 1, cell => cell.AddContent(0, GetSkillGroupName(context.SkillGroupId)));
		AddCell(builder, 2, cell => cell.AddContent(0, context.MachineSkillModeDisplayString));
		AddCell(builder, 3, cell => cell.AddContent(0, context.ExternalId));
		AddCell(builder, 4, cell =>
		{
			cell.OpenComponent<BooleanIcon>(0);
			cell.AddComponentParameter(1, "Value", context.Default);
			cell.CloseComponent();
		});
	}

	/// <summary>
	/// Each ValueChanged callback writes straight into the row's edit model. Edits therefore land
	/// on the same object that the read-only row and the update callback use.
	/// </summary>
	private void BuildEditingRow(RenderTreeBuilder builder, MachineSkillEditModel context)
	{
		AddCell(builder, 0, cell =>
		{
			cell.OpenComponent<MudTextField<string>>(0);
			cell.AddComponentParameter(1, "Required", true);
			cell.AddComponentParameter(2, "Immediate", true);
			cell.AddComponentParameter(3, "Value", context.Name);
			cell.AddComponentParameter(4, "ValueChanged",
				EventCallback.Factory.Create<string>(this, value => context.Name = value));
			cell.CloseComponent();
		});

		AddCell(builder, 1, cell =>
		{
			cell.OpenComponent<MudSelect<long>>(0);
			// Lets the select show the chosen id as the group's name instead of the number.
			cell.AddComponentParameter(1, "ToStringFunc", new Func<long, string>(GetSkillGroupName));
			cell.AddComponentParameter(2, "Required", true);
			cell.AddComponentParameter(3, "Value", context.SkillGroupId);
			cell.AddComponentParameter(4, "ValueChanged",
				EventCallback.Factory.Create<long>(this, value => context.SkillGroupId = value));
			cell.AddAttribute(5, "ChildContent", (RenderFragment)(items =>
			{
				// Only groups whose Default flag equals the skill's Default are offered. After the
				// checkbox changes Default, the next render offers a different set, and the
				// current SkillGroupId may no longer be among the items.
				foreach (var skillGroup in _skillGroups.Where(group => group.Default == context.Default))
				{
					AddSelectItem(items, 0, skillGroup.Id, skillGroup.Name);
				}
			}));
			cell.CloseComponent();
		});

		AddCell(builder, 2, cell =>
		{
			cell.OpenComponent<MudSelect<string>>(0);
			cell.AddComponentParameter(1, "Required", true);
			cell.AddComponentParameter(2, "Value", context.MachineSkillMode);
			cell.AddComponentParameter(3, "ValueChanged",
				EventCallback.Factory.Create<string>(this, value => context.MachineSkillMode = value));
			cell.AddAttribute(4, "ChildContent", (RenderFragment)(items =>
			{
				// The stored values are lowercase codes, and the second argument is the German
				// label shown to the user.
				AddSelectItem(items, 0, "manual", "Manuell");
				AddSelectItem(items, 1, "semiautomated", "Halb-Automatisiert");
				AddSelectItem(items, 2, "fullyautomated", "Automatisiert");
			}));
			cell.CloseComponent();
		});

		AddCell(builder, 3, cell =>
		{
			cell.OpenComponent<MudTextField<string>>(0);
			cell.AddComponentParameter(1, "Value", context.ExternalId);
			cell.AddComponentParameter(2, "ValueChanged",
				EventCallback.Factory.Create<string>(this, value => context.ExternalId = value));
			cell.CloseComponent();
		});

		AddCell(builder, 4, cell =>
		{
			cell.OpenComponent<MudCheckBox<bool>>(0);
			cell.AddComponentParameter(1, "Value", context.Default);
			cell.AddComponentParameter(2, "ValueChanged",
				EventCallback.Factory.Create<bool>(this, x => context.SetDefault(x)));
			cell.CloseComponent();
		});
	}

	private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
	{
		// The region gives each helper call its own sequence scope. Inner frames can then reuse 0
		// to 2, while callers only need distinct sequence numbers between sibling cells.
		builder.OpenRegion(sequence);
		builder.OpenComponent<MudTh>(0);
		builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, text)));
		builder.CloseComponent();
		builder.CloseRegion();
	}

	private static void AddCell(RenderTreeBuilder builder, int sequence, RenderFragment content)
	{
		builder.OpenRegion(sequence);
		builder.OpenComponent<MudTd>(0);
		builder.AddAttribute(1, "ChildContent", content);
		builder.CloseComponent();
		builder.CloseRegion();
	}

	private static void AddSelectItem<T>(RenderTreeBuilder builder, int sequence, T value, string text)
	{
		builder.OpenRegion(sequence);
		builder.OpenComponent<MudSelectItem<T>>(0);
		builder.AddComponentParameter(1, "Value", value);
		builder.AddAttribute(2, "ChildContent", (RenderFragment)(item => item.AddContent(0, text)));
		builder.CloseComponent();
		builder.CloseRegion();
	}
}
