/*
 * A generic editable table card that shows a caller-supplied list of edit models in a MudTable,
 * with one row editable at a time. Add, update and delete become calls to caller callbacks, and
 * each row is first turned into a domain model with ToDto. BusyProvider is flagged busy around
 * every load or change, and each change or cancel reruns LoadingTask before the card re-renders.
 * Adding takes two steps: AddNewItem appends a blank row and renders, then OnAfterRenderAsync puts
 * that row into edit mode and scrolls to it. The add button stays disabled while a row is being
 * edited.
 */
using Torvilix.ErpLight.Client.EditModels.Base;
using Torvilix.ErpLight.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazorFix;
namespace Torvilix.ErpLight.Client.Components.Base;

public class DataTableComponent<TEditModel, TDomainModel> : ComponentBase
    where TEditModel : EditModelBase<TDomainModel>, new()
{
    [Inject]
    public required IScrollManager ScrollManager { get; set; }
    [Inject]
    public required BusyProvider BusyProvider { get; set; }
    [Parameter, EditorRequired]
    public required string Title { get; set; }
    [Parameter, EditorRequired]
    public required RenderFragment ColGroup { get; set; }
    [Parameter, EditorRequired]
    public required RenderFragment HeaderContent { get; set; }
    [Parameter, EditorRequired]
    public required RenderFragment<TEditModel> RowTemplate { get; set; }
    [Parameter, EditorRequired]
    public required RenderFragment<TEditModel> RowEditingTemplate { get; set; }
    [Parameter, EditorRequired]
    public required List<TEditModel> EditModels { get; set; }

    [Parameter, EditorRequired]
    public required Func<TDomainModel, Task> OnDelete { get; set; }

    [Parameter, EditorRequired]
    public required Func<TDomainModel, Task> OnAdd { get; set; }

    [Parameter, EditorRequired]
    public required Func<TDomainModel, Task> OnUpdate { get; set; }
    [Parameter, EditorRequired]
    public required Func<Task> LoadingTask { get; set; }

    /// <summary>
    /// Set by the reference capture in the render tree and still null before the first render,
    /// hence the null-conditional call in OnAfterRenderAsync.
    /// </summary>
    private MudTable<TEditModel> _table;

    /// <summary>
    /// The row in edit mode; while it is non-null, AddNewEnabled is false and the add button is
    /// disabled.
    /// </summary>
    private TEditModel? _editingItem;
    /// <summary>
    /// The blank row from AddNewItem, held only until the next render has put it into the table.
    /// </summary>
    private TEditModel? _newItem;
    /// <summary>
    /// Makes SaveItem call OnAdd instead of OnUpdate; AddNewItem sets it and StartEdit clears it.
    /// </summary>
    private bool _isNew;
    private bool AddNewEnabled => _editingItem == null;

    protected override async Task OnInitializedAsync()
    {
        // The busy flag is cleared in finally, so a LoadingTask that throws does not leave the
        // busy state on.
        BusyProvider.IsBusy();
        try
        {
            await LoadingTask();
            await InvokeAsync(StateHasChanged);
        }
        finally
        {
            BusyProvider.IsNotBusy();
        }
        await base.OnInitializedAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only non-null right after AddNewItem; it is cleared here, so later renders skip this
        // block and the row enters edit mode just once.
        if (_newItem != null)
        {
            _editingItem = _newItem;
            _newItem = null;
            _table?.SetEditingItem(_editingItem);
            // Re-renders so the add button shows as disabled now that a row is being edited.
            await InvokeAsync(StateHasChanged);

            // Scroll to the new row
            await ScrollManager.ScrollIntoViewAsync(".erp-edit-table .mud-table-body tr:last-child", ScrollBehavior.Smooth);
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    private void AddNewItem()
    {
        _newItem = new TEditModel();
        _isNew = true;

        // A new list is built and assigned, so the list instance the parent passed in is not
        // changed.
        EditModels = EditModels.Append(_newItem!).ToList();

        StateHasChanged();
    }

    private void StartEdit(object item)
    {
        // The table passes the row as object; any other type makes this null.
        _editingItem = item as TEditModel;
        _isNew = false;
    }

    private async Task CancelEdit()
    {
        // Cancelling reruns LoadingTask before leaving edit mode; if the load throws, _editingItem
        // stays set and the final re-render is skipped.
        BusyProvider.IsBusy();
        try
        {
            await LoadingTask();
            _editingItem = null;
        }
        finally
        {
            BusyProvider.IsNotBusy();
        }
        await InvokeAsync(StateHasChanged);
    }

    private async Task DeleteItem(TEditModel item)
    {
        BusyProvider.IsBusy();
        try
        {
            // If OnDelete throws, the reload and the re-render are skipped, but the finally block
            // still clears busy.
            var dto = item.ToDto();
            await OnDelete(dto);
            await LoadingTask();
        }
        finally
        {
            BusyProvider.IsNotBusy();
        }
        await InvokeAsync(StateHasChanged);
    }

    private async Task SaveItem()
    {
        // There is nothing to save when no row is in edit mode.
        if (_editingItem == null) return;
        BusyProvider.IsBusy();
        try
        {
            var dto = _editingItem.ToDto();
            // The callback starts before _editingItem is cleared, so edit mode ends and the add
            // button enables again even if the awaited save later throws.
            var task = _isNew ? OnAdd(dto) : OnUpdate(dto);
            _editingItem = null;
            await task;
            await LoadingTask();
        }
        finally
        {
            BusyProvider.IsNotBusy();
        }
        await InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(0);
        builder.AddComponentParameter(1, "Class", "main-card erp-main-card");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudText>(3);
            card.AddComponentParameter(4, "Typo", Typo.h5);
            card.AddComponentParameter(5, "Class", "mb-4");
            card.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, Title)));
            card.CloseComponent();

            card.OpenComponent<MudTable<TEditModel>>(9);
            card.AddComponentParameter(10, "Items", EditModels);
            card.AddComponentParameter(11, "Class", "erp-edit-table");
            card.AddComponentParameter(12, "EditTrigger", TableEditTrigger.EditButton);
            card.AddComponentParameter(13, "EditButtonPosition", TableEditButtonPosition.End);
            card.AddComponentParameter(14, "ApplyButtonPosition", TableApplyButtonPosition.End);
            card.AddComponentParameter(15, "CanCancelEdit", true);
            // The preview click records which row is being edited; the commit and cancel callbacks
            // await the tasks returned by SaveItem and CancelEdit.
            card.AddComponentParameter(16, "OnPreviewEditClick", EventCallback.Factory.Create<object>(this, StartEdit));
            card.AddComponentParameter(17, "OnCommitEditClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => SaveItem()));
            card.AddComponentParameter(18, "OnCancelEditClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => CancelEdit()));
            // Blocking row switching keeps the table to one open row, which matches the single
            // _editingItem.
            card.AddComponentParameter(19, "IsEditRowSwitchingBlocked", true);
            card.AddComponentParameter(20, "FixedHeader", true);
            card.AddComponentParameter(21, "Dense", true);
            card.AddComponentParameter(22, "Hover", true);
            card.AddAttribute(23, "ColGroup", (RenderFragment)(colGroup =>
            {
                colGroup.AddContent(24, ColGroup);
                // Two more col elements follow the caller's columns, for the button cells added
                // after each row's own cells.
                colGroup.AddMarkupContent(25, "\n            <col class=\"erp-edit-table-button-column\">\n            <col class=\"erp-edit-table-button-column\">");
            }));
            card.AddAttribute(26, "HeaderContent", (RenderFragment)(header =>
            {
                header.AddContent(27, HeaderContent);
                // An empty header cell sits above the extra button cell that follows each row's
                // content.
                header.OpenComponent<MudTh>(29);
                header.CloseComponent();
            }));
            card.AddAttribute(30, "RowTemplate", (RenderFragment<TEditModel>)(context => row =>
            {
                row.AddContent(31, RowTemplate(context));
                row.OpenComponent<MudTd>(33);
                row.AddAttribute(34, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudIconButton>(35);
                    // The lambda captures this row's model, so each delete button removes its own
                    // row.
                    cell.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteItem(context)));
                    cell.AddComponentParameter(37, "Icon", Icons.Material.Filled.Delete);
                    cell.AddComponentParameter(38, "Color", Color.Error);
                    cell.CloseComponent();
                }));
                row.CloseComponent();
            }));
            card.AddAttribute(39, "RowEditingTemplate", (RenderFragment<TEditModel>)(context => row =>
            {
                row.AddContent(40, RowEditingTemplate(context));
                // In edit mode, an empty cell takes the place of the delete button so the row
                // keeps the same number of cells.
                row.OpenComponent<MudTd>(42);
                row.CloseComponent();
            }));
            card.AddAttribute(43, "EditButtonContent", (RenderFragment<EditButtonContext>)(button => editButton =>
            {
                editButton.OpenComponent<MudIconButton>(44);
                editButton.AddComponentParameter(45, "Size", Size.Medium);
                editButton.AddComponentParameter(46, "Icon", Icons.Material.Filled.Edit);
                // The table's own action and disabled state are wired to this icon button, so it
                // only changes how the edit button looks.
                editButton.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, button.ButtonAction));
                editButton.AddComponentParameter(48, "Disabled", button.ButtonDisabled);
                editButton.CloseComponent();
            }));
            // Stores the table instance so OnAfterRenderAsync can call SetEditingItem on it.
            card.AddComponentReferenceCapture(49, value => _table = (MudTable<TEditModel>)value);
            card.CloseComponent();

            card.OpenComponent<MudIconButton>(51);
            card.AddComponentParameter(52, "Size", Size.Large);
            card.AddComponentParameter(53, "Icon", Icons.Material.Filled.Add);
            card.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewItem));
            card.AddComponentParameter(55, "Class", "mt-4");
            card.AddComponentParameter(56, "Disabled", !AddNewEnabled);
            card.AddComponentParameter(57, "Style", "width: 50px; height: 50px;");
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
