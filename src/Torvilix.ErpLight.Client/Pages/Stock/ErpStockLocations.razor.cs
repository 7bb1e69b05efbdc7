/*
 * A Blazor page for the editor role that lists stock locations in a generic data table. The page
 * builds its render tree by hand. It hands the table its backing list of edit models, a loading
 * delegate, and add, update and delete callbacks, plus fragments for the header, the read-only
 * rows and the editing rows. LoadData replaces the list with API results sorted by name. Each
 * mutation callback calls the API and reports the outcome in a snackbar. Editing rows write user
 * input straight into the edit model through ValueChanged callbacks.
 */
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Pages.Stock;

[Route("/stock/location")]
[Authorize(Roles = "editor")]
public class ErpStockLocations : ErpLightComponent
{
    private const string Title = "Lagerorte";

    /// <summary>
    /// The order of these headers must match the cell order in RenderRow and RenderEditingRow and
    /// the five col elements in ColGroup, so adding a column means changing all four.
    /// </summary>
    private static readonly string[] Headers = ["Name", "Standort", "Zone", "Typ", "Externe ID"];

    /// <summary>
    /// Value is what gets stored in the edit model's Type and Text is the label shown in the
    /// select; picking the "Regal" label stores "shelf".
    /// </summary>
    private static readonly (string Value, string Text)[] TypeOptions =
    [
        ("bin", "Kiste"),
        ("shelf", "Regal"),
        ("other", "Andere")
    ];

    private List<StockLocationEditModel> _stockLocations = [];

    private async Task LoadData()
    {
        var locations = await ApiService.GetStockLocations();
        // This assigns a fresh list rather than clearing the old one, so the table receives the
        // new reference only when the page re-renders, which the StateHasChanged call below
        // triggers.
        _stockLocations = [];
        _stockLocations.AddRange(locations.OrderBy(x => x.Name).Select(StockLocationEditModel.FromDto));
        // InvokeAsync runs StateHasChanged on the renderer's synchronization context, whatever
        // context the awaited API call resumed on.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// None of the three mutation handlers reload _stockLocations; each only reports the API
    /// result, naming the location in the message.
    /// </summary>
    private async Task DeleteStockLocation(StockLocationDto stockLocation)
    {
        var success = await ApiService.TryDeleteStockLocation(stockLocation);
        var text = success ? $"{stockLocation.Name} gelöscht" : $"{stockLocation.Name} konnte nicht gelöscht werden";
        var severity = success ? Severity.Success : Severity.Error;
        Snackbar.Add(text, severity);
    }

    private async Task AddStockLocation(StockLocationDto stockLocation)
    {
        var success = await ApiService.TryAddStockLocation(stockLocation);
        var text = success ? $"{stockLocation.Name} hinzugefügt" : $"{stockLocation.Name} konnte nicht hinzugefügt werden";
        var severity = success ? Severity.Success : Severity.Error;
        Snackbar.Add(text, severity);
    }

    private async Task UpdateStockLocation(StockLocationDto stockLocation)
    {
        var success = await ApiService.TryUpdateStockLocation(stockLocation);
        var text = success ? $"{stockLocation.Name} gespeichert" : $"{stockLocation.Name} konnte nicht gespeichert werden";
        var severity = success ? Severity.Success : Severity.Error;
        Snackbar.Add(text, severity);
    }

    /// <summary>
    /// Sequence numbers are constant per call site, as Blazor's diffing expects; loops such as the
    /// one in RenderHeader reuse the same numbers on every iteration.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, Title)));
        builder.CloseComponent();

        builder.OpenComponent<DataTableComponent<StockLocationEditModel, StockLocationDto>>(2);
        builder.AddComponentParameter(3, "EditModels", _stockLocations);
        builder.AddComponentParameter(4, "Title", Title);
        builder.AddComponentParameter(5, "LoadingTask", new Func<Task>(LoadData));
        builder.AddComponentParameter(6, "OnAdd", new Func<StockLocationDto, Task>(AddStockLocation));
        builder.AddComponentParameter(7, "OnUpdate", new Func<StockLocationDto, Task>(UpdateStockLocation));
        builder.AddComponentParameter(8, "OnDelete", new Func<StockLocationDto, Task>(DeleteStockLocation));
        // Five col elements, one for each entry in Headers.
        builder.AddAttribute(9, "ColGroup", (RenderFragment)(cols => cols.AddMarkupContent(0, "<col>\n        <col>\n        <col>\n        <col>\n        <col>")));
        builder.AddAttribute(10, "HeaderContent", (RenderFragment)RenderHeader);
        builder.AddAttribute(11, "RowTemplate", new RenderFragment<StockLocationEditModel>(RenderRow));
        builder.AddAttribute(12, "RowEditingTemplate", new RenderFragment<StockLocationEditModel>(RenderEditingRow));
        builder.CloseComponent();
    }

    private static void RenderHeader(RenderTreeBuilder builder)
    {
        foreach (var header in Headers)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, header)));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// This is static because it only reads the model; the Typ column shows TypeDisplayString
    /// rather than the stored Type code.
    /// </summary>
    private static RenderFragment RenderRow(StockLocationEditModel model) => builder =>
    {
        RenderCell(builder, model.Name);
        RenderCell(builder, model.Location);
        RenderCell(builder, model.Zone);
        RenderCell(builder, model.TypeDisplayString);
        RenderCell(builder, model.ExternalId);
    };

    /// <summary>
    /// A null text is passed through to AddContent unchanged.
    /// </summary>
    private static void RenderCell(RenderTreeBuilder builder, string? text)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Unlike RenderRow, this is an instance method because the ValueChanged callbacks it creates
    /// use this page as their receiver, so the page re-renders after each edit.
    /// </summary>
    private RenderFragment RenderEditingRow(StockLocationEditModel model) => builder =>
    {
        RenderTextFieldCell(builder, model.Name, value => model.Name = value);
        RenderTextFieldCell(builder, model.Location, value => model.Location = value);
        RenderTextFieldCell(builder, model.Zone, value => model.Zone = value);
        RenderTypeSelectCell(builder, model);
        RenderTextFieldCell(builder, model.ExternalId, value => model.ExternalId = value);
    };

    /// <summary>
    /// The value is captured when the row renders. Immediate makes ValueChanged fire while the user
    /// types instead of on blur, so setValue updates the model keystroke by keystroke.
    /// </summary>
    private void RenderTextFieldCell(RenderTreeBuilder builder, string value, Action<string> setValue)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudTextField<string>>(0);
            cell.AddComponentParameter(1, "Required", true);
            cell.AddComponentParameter(2, "Immediate", true);
            cell.AddComponentParameter(3, "Value", value);
            cell.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderTypeSelectCell(RenderTreeBuilder builder, StockLocationEditModel model)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudSelect<string>>(0);
            cell.AddComponentParameter(1, "Required", true);
            cell.AddComponentParameter(2, "Value", model.Type);
            // Writes the chosen option's Value, such as "bin", into model.Type.
            cell.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.Type = value));
            cell.AddAttribute(4, "ChildContent", (RenderFragment)(items =>
            {
                foreach (var option in TypeOptions)
                {
                    items.OpenComponent<MudSelectItem<string>>(0);
                    items.AddComponentParameter(1, "Value", option.Value);
                    items.AddAttribute(2, "ChildContent", (RenderFragment)(item => item.AddContent(0, option.Text)));
                    items.CloseComponent();
                }
            }));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
