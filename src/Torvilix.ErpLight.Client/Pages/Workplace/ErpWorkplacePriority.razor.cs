/*
 * Blazor page where editors drag workplaces between numbered priority slots inside each skill.
 * LoadData fills _workplacePriorities from the API, and rendering groups that list by skill name
 * into collapsible sections. Each section has one drop zone per priority, from 1 up to the group's
 * highest priority plus one. A drop writes the new priority through ItemUpdated. If that fails,
 * the list is reloaded from the server. _collapseStates holds which sections are open across
 * renders.
 */
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.EditModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Pages.Workplace;

[Route("/workplace/priority")]
[Authorize(Roles = "editor")]
public class ErpWorkplacePriority : ErpLightComponent
{
    private const string Title = "Priorität innerhalb von Fähigkeiten";
    /// <summary>
    /// Keyed by skill name; a missing key counts as collapsed, so every section starts closed.
    /// </summary>
    private readonly Dictionary<string, bool> _collapseStates = [];

    private List<WorkplacePriorityEditModel> _workplacePriorities = [];

    private WorkplacePriorityEditModel? _newItem;

    /// <summary>
    /// Rebuilt on every read, so each drop container gets fresh DropItem wrappers whose Selector
    /// matches a drop zone Identifier, e.g. skill "Weld" with priority 2 gives "Weld__2". Every
    /// container receives all items, but only those whose selector names one of its own zones are
    /// shown.
    /// </summary>
    private List<DropItem> Items 
        => GroupedPrioritiesBySkill.SelectMany(groupedBySkill
            => groupedBySkill.Select(model
                => new DropItem
                {
                    Model = model,
                    Selector = $"{model.SkillName}__{model.Priority}"
                })).ToList();

    private List<IGrouping<string, WorkplacePriorityEditModel>> GroupedPrioritiesBySkill
            => _workplacePriorities.GroupBy(x => x.SkillName).ToList();

    /// <summary>
    /// Pairs an edit model with the drop zone identifier it currently sits in; MudDropContainer
    /// places each item by comparing Selector with zone identifiers.
    /// </summary>
    private class DropItem
    {
        public string Selector { get; set; } = null!;
        public WorkplacePriorityEditModel Model { get; set; } = null!;
    }

    protected override async Task OnInitializedAsync()
    {
        // The busy indicator stays on until LoadData has finished.
        BusyProvider.IsBusy();
        await LoadData();
        await InvokeAsync(StateHasChanged);

        BusyProvider.IsNotBusy();
        await base.OnInitializedAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Cleared before scrolling so the scroll to the last table row happens once, not on every
        // later render.
        if (_newItem is not null)
        {
            _newItem = null;
            await InvokeAsync(StateHasChanged);
            await ScrollManager.ScrollIntoViewAsync(".erp-edit-table .mud-table-body tr:last-child", ScrollBehavior.Smooth);
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Handles a drop. The text after the last "__" of the zone identifier becomes the model's new
    /// Priority, and the change is saved through the API. A snackbar reports success or failure
    /// either way.
    /// </summary>
    private async Task ItemUpdated(MudItemDropInfo<DropItem> dropInfo)
    {
        var isSuccess = false;
        var model = dropInfo.Item?.Model;
        // Moved first so the item shows in the target zone even before the save is known.
        dropInfo.Item.Selector = dropInfo.DropzoneIdentifier;

        // Stays -100 in the message only when the model is null, because the parse is skipped;
        // TryParse itself writes 0 when it fails.
        var parsed = -100;
        if (model is not null
            && int.TryParse(dropInfo.DropzoneIdentifier.Split("__").LastOrDefault(), out parsed))
        {
            model.Priority = parsed;
            isSuccess = await ApiService.TryUpdateWorkplaceSkillResMap(model.ToDto());
        }

        // Reloading replaces the locally changed Priority with the server's values, undoing the
        // move on screen.
        if (!isSuccess)
            await LoadData();

        (string text, Severity severity) = isSuccess
            ? ($"Arbeitsplatz {dropInfo.Item.Model.ResourceName} Priorität {parsed} für {dropInfo.Item.Model.SkillName} zugewiesen",
                Severity.Success)
            : ($"Zuweisung Arbeitsplatz {dropInfo.Item.Model.ResourceName} Priorität {parsed} für {dropInfo.Item.Model.SkillName} fehlgeschlagen",
                Severity.Error);

        Snackbar.Add(text, severity);
    }

    /// <summary>
    /// TryAdd succeeds only on a skill's first click and stores true, which opens the section.
    /// Later clicks flip the stored value.
    /// </summary>
    private void ToggleCollapse(string skillName)
    {
        if (!_collapseStates.TryAdd(skillName, true))
        {
            _collapseStates[skillName] = !_collapseStates[skillName];
        }
        StateHasChanged();
    }

    private bool IsExpanded(string skillName)
    {
        return _collapseStates.ContainsKey(skillName) && _collapseStates[skillName];
    }
    
    /// <summary>
    /// A new list is assigned rather than cleared, so rendering and Items always read a complete
    /// set of models.
    /// </summary>
    private async Task LoadData()
    {
        var skillResourceMaps = await ApiService.GetWorkplaceSkillResourceMaps();

        _workplacePriorities = [];
        _workplacePriorities.AddRange(skillResourceMaps.Select(WorkplacePriorityEditModel.FromDto));
        
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The same Title feeds the browser tab through PageTitle and the heading inside the card.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(0, Title)));
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddComponentParameter(3, "Class", "main-card erp-main-card");
        builder.AddAttribute(4, "ChildContent", RenderCardContent());
        builder.CloseComponent();
    }

    private RenderFragment RenderCardContent() => builder =>
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h5);
        builder.AddComponentParameter(2, "Class", "mb-4");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, Title)));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "style", "height: 80vh; overflow-y: auto;");
        // Sections are ordered by skill name. Reusing sequence numbers 6–8 inside the loop is the
        // usual pattern for repeated render blocks.
        foreach (var skillGroup in GroupedPrioritiesBySkill.OrderBy(g => g.Key))
        {
            builder.OpenComponent<MudPaper>(6);
            builder.AddComponentParameter(7, "Class", "pa-4 mb-4");
            builder.AddAttribute(8, "ChildContent", RenderSkillGroup(skillGroup));
            builder.CloseComponent();
        }
        builder.CloseElement();
    };

    private RenderFragment RenderSkillGroup(IGrouping<string, WorkplacePriorityEditModel> skillGroup) => builder =>
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleCollapse(skillGroup.Key)));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(buttonBuilder =>
        {
            buttonBuilder.OpenComponent<MudText>(0);
            buttonBuilder.AddComponentParameter(1, "Typo", Typo.h6);
            buttonBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, skillGroup.Key)));
            buttonBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudCollapse>(3);
        builder.AddComponentParameter(4, "Expanded", IsExpanded(skillGroup.Key));
        builder.AddAttribute(5, "ChildContent", RenderDropContainer(skillGroup));
        builder.CloseComponent();
    };

    /// <summary>
    /// Each skill gets its own container, so a drop in one section is handled against that
    /// section's zones only.
    /// </summary>
    private RenderFragment RenderDropContainer(IGrouping<string, WorkplacePriorityEditModel> skillGroup) => builder =>
    {
        builder.OpenComponent<MudDropContainer<DropItem>>(0);
        builder.AddComponentParameter(1, "Items", Items);
        // An item lands in the zone whose Identifier equals its Selector; an item matching no zone
        // is not rendered.
        builder.AddComponentParameter(2, "ItemsSelector",
            new Func<DropItem, string, bool>((item, dropzone) => item.Selector == dropzone));
        builder.AddComponentParameter(3, "ItemDropped",
            EventCallback.Factory.Create(this, new Func<MudItemDropInfo<DropItem>, Task>(ItemUpdated)));
        builder.AddComponentParameter(4, "Class", "d-flex flex-wrap flex-grow-1");
        builder.AddAttribute(5, "ChildContent", RenderPriorityGrid(skillGroup));
        builder.AddAttribute(6, "ItemRenderer", (RenderFragment<DropItem>)(context => itemBuilder =>
        {
            itemBuilder.OpenComponent<MudListItem<string>>(0);
            itemBuilder.AddComponentParameter(1, "Text", context.Model.ResourceName);
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Builds one row per priority followed by a divider.
    /// </summary>
    private static RenderFragment RenderPriorityGrid(IGrouping<string, WorkplacePriorityEditModel> skillGroup) => builder =>
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            // The loop runs to the maximum plus one, leaving an empty slot to drag a workplace
            // into. With a top priority of 3 it draws rows 1 to 4. GroupBy groups are never empty,
            // so Max always has a value. Priorities below 1 get no row.
            for (var priority = 1; priority < skillGroup.Max(model => model.Priority) + 2; priority++)
            {
                var prio = priority.ToString();
                gridBuilder.OpenComponent<MudGrid>(0);
                gridBuilder.AddAttribute(1, "ChildContent", RenderPriorityRow(skillGroup.Key, prio));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudDivider>(2);
                gridBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Draws the label column (width 1) and the drop zone column (width 9) for one priority.
    /// </summary>
    private static RenderFragment RenderPriorityRow(string skillName, string prio) => builder =>
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<MudText>(0);
            itemBuilder.AddComponentParameter(1, "Typo", Typo.body1);
            itemBuilder.AddComponentParameter(2, "Class", "rounded d-flex pa-6 ma-8");
            itemBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(0, prio);
                textBuilder.AddMarkupContent(1, ".Priorität");
            }));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(3);
        builder.AddComponentParameter(4, "xs", 9);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<MudList<string>>(0);
            itemBuilder.AddComponentParameter(1, "Class", "d-flex flex-column mud-height-full");
            itemBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(listBuilder =>
            {
                listBuilder.OpenComponent<MudDropZone<DropItem>>(0);
                // Must follow the same "skill__priority" format as DropItem.Selector and the
                // parsing in ItemUpdated. Otherwise items neither appear here nor save the right
                // priority.
                listBuilder.AddComponentParameter(1, "Identifier", skillName + "__" + prio);
                listBuilder.AddComponentParameter(2, "Class", "rounded d-flex mud-background-gray pa-6 ma-8 flex-wrap");
                listBuilder.CloseComponent();
            }));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    };
}
