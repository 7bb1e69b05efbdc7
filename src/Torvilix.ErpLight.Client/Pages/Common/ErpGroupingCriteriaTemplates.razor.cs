/*
 * Renders an editor-only page that lists grouping criteria templates in a generic data table and
 * lets the user add, edit and delete them. LoadData is handed to the table as its loading task. It
 * fetches the templates and the tenant configuration, and the configuration decides which data
 * sources the editor offers. The add, update and delete handlers pass the DTO to ApiService and
 * report success or failure in a snackbar. In edit mode the selects are chained: the Object
 * options depend on Source, and the ProcessType options depend on both Source and Object.
 */
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Pages.Common;

[Route("/common/groupingcriteria")]
[Authorize(Roles = "editor")]
public class ErpGroupingCriteriaTemplates : ErpLightComponent
{
    private const string Title = "Kriterien für Gruppierung";
    
    private List<GroupingCriteriaTemplateEditModel> _templates = new();
    /// <summary>
    /// Stays null until LoadData has run, so the Source select checks it with null-conditional
    /// access and offers only "ERP" in the meantime.
    /// </summary>
    private TenantConfigurationDto _settings;	

    /// <summary>
    /// Runs as the table's LoadingTask. It fetches the templates first and the tenant configuration
    /// second, then triggers a rerender through InvokeAsync.
    /// </summary>
    private async Task LoadData()
    {
        var templates = await ApiService.GetGroupingCriteriaTemplates();
        _settings = await ApiService.GetTenantConfiguration();
        // Builds a fresh list instead of clearing the old one, so the table receives a new
        // EditModels reference on the next render.
        _templates = new List<GroupingCriteriaTemplateEditModel>();
        // Sorts the DTOs by Name before converting each one to an edit model, so rows always
        // appear in alphabetical order.
        _templates.AddRange(templates.OrderBy(x => x.Name).Select(GroupingCriteriaTemplateEditModel.FromDto));
        await InvokeAsync(StateHasChanged);
    }

    private async Task DeleteTemplate(GroupingCriteriaTemplateDto template)
    {
        // The API call returns false on failure, which selects the error message and severity.
        // Either way the message names the template.
        var (msg, severity) = !await ApiService.TryDeleteGroupingCriteriaTemplate(template)
            ? ($"{template.Name} konnte nicht gelöscht werden", Severity.Error)
            : ($"{template.Name} gelöscht", Severity.Success);
        Snackbar.Add(msg, severity);
    }

    private async Task AddTemplate(GroupingCriteriaTemplateDto template)
    {
        var (msg, severity) = !await ApiService.TryAddGroupingCriteriaTemplate(template)
            ? ($"{template.Name} konnte nicht hinzugefügt werden", Severity.Error)
            : ($"{template.Name} hinzugefügt", Severity.Success);
        Snackbar.Add(msg, severity);
    }
    
    private async Task UpdateTemplate(GroupingCriteriaTemplateDto template)
    {
        var (msg, severity) = !await ApiService.TryUpdateGroupingCriteriaTemplate(template)
            ? ($"{template.Name} konnte nicht gespeichert werden", Severity.Error)
            : ($"{template.Name} gespeichert", Severity.Success);
        Snackbar.Add(msg, severity);
    }

    /// <summary>
    /// Turns a stored weight key into the German label shown in read-only rows. Any other key,
    /// including null, yields null and leaves the cell empty. The labels must stay in step with the
    /// Weight select options in the editing template.
    /// </summary>
    private static string? TranslateWeight(string weight) => weight switch
    {
        "ignored" => "Ignoriert",
        "soft" => "Tief",
        "medium" => "Mittel",
        "strong" => "Hoch",
        "forced" => "Erzwungen",
        _ => null
    };

    /// <summary>
    /// Inside each RenderFragment lambda, sequence numbers start again at zero because every
    /// fragment writes to its own builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Title)));
        builder.CloseComponent();

        builder.OpenComponent<DataTableComponent<GroupingCriteriaTemplateEditModel, GroupingCriteriaTemplateDto>>(3);
        builder.AddComponentParameter(4, "EditModels", _templates);
        builder.AddComponentParameter(5, "Title", Title);
        builder.AddComponentParameter(6, "LoadingTask", new Func<Task>(LoadData));
        builder.AddComponentParameter(7, "OnAdd", new Func<GroupingCriteriaTemplateDto, Task>(AddTemplate));
        builder.AddComponentParameter(8, "OnUpdate", new Func<GroupingCriteriaTemplateDto, Task>(UpdateTemplate));
        builder.AddComponentParameter(9, "OnDelete", new Func<GroupingCriteriaTemplateDto, Task>(DeleteTemplate));
        // Five col elements, matching the five header cells and the five cells in each row
        // template.
        builder.AddAttribute(10, "ColGroup", (RenderFragment)(cols =>
            cols.AddMarkupContent(11, "<col>\n        <col>\n        <col>\n        <col>\n        <col>")));
        builder.AddAttribute(12, "HeaderContent", (RenderFragment)(header =>
        {
            AddHeaderCell(header, "Name");
            AddHeaderCell(header, "Quelle");
            AddHeaderCell(header, "Objekt");
            AddHeaderCell(header, "Gruppierbare Eigenschaft");
            AddHeaderCell(header, "Gewichtung Optimierung");
        }));
        // A RenderFragment<T> is curried: the table passes a row's edit model as context and gets
        // back the fragment that renders that row.
        builder.AddAttribute(13, "RowTemplate", (RenderFragment<GroupingCriteriaTemplateEditModel>)(context => row =>
        {
            AddCell(row, context.Name);
            AddCell(row, context.Source);
            AddCell(row, context.Object);
            AddCell(row, context.ProcessType);
            AddCell(row, TranslateWeight(context.Weight));
        }));
        // Editing writes straight into the context edit model through the ValueChanged callbacks.
        // The table later receives the edited data as a DTO in OnUpdate or OnAdd.
        builder.AddAttribute(14, "RowEditingTemplate", (RenderFragment<GroupingCriteriaTemplateEditModel>)(context => row =>
        {
            row.OpenComponent<MudTd>(0);
            row.AddAttribute(1, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudTextField<string>>(2);
                cell.AddComponentParameter(3, "Required", true);
                // With Immediate set, Name is updated while the user types rather than only when
                // the field loses focus.
                cell.AddComponentParameter(4, "Immediate", true);
                cell.AddComponentParameter(5, "Value", context.Name);
                cell.AddComponentParameter(6, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => context.Name = value));
                cell.CloseComponent();
            }));
            row.CloseComponent();

            // "erp" is always offered, and one more source is added depending on ImportType. For
            // example, ImportType "Wsi4" gives the options ERP and WSi.
            AddSelectCell(row, context.Source, value => context.Source = value, items =>
            {
                AddSelectItem(items, "erp", "ERP");
                if (_settings?.ImportType == "Wsi4")
                {
                    AddSelectItem(items, "wsi4", "WSi");
                }
                if (_settings?.ImportType == "ZeroAdmin")
                {
                    AddSelectItem(items, "zeroadmin", "ZeroAdmin");
                }
            });

            // The options are chosen from context.Source at render time. A source of "zeroadmin",
            // or no source at all, produces an empty list.
            AddSelectCell(row, context.Object, value => context.Object = value, items =>
            {
                switch (context.Source)
                {
                    case "erp":
                        AddSelectItem(items, "order", "Auftrag");
                        AddSelectItem(items, "task", "Arbeitsschritt");
                        break;
                    case "wsi4":
                        AddSelectItem(items, "sheetmetalpart", "SheetMetalPart");
                        AddSelectItem(items, "coating", "Coating");
                        break;
                }
            });

            // The options depend on both Source and Object. For example, erp + order gives
            // Material, erp + task gives nothing, and wsi4 + coating gives Oberfläche.
            AddSelectCell(row, context.ProcessType, value => context.ProcessType = value, items =>
            {
                switch (context.Source)
                {
                    case "erp":
                        if (context.Object == "order")
                        {
                            AddSelectItem(items, "material", "Material");
                        }
                        break;
                    case "wsi4":
                        switch (context.Object)
                        {
                            case "sheetmetalpart":
                                AddSelectItem(items, "thickness", "Blechdicke");
                                AddSelectItem(items, "material", "Material");
                                break;
                            case "coating":
                                AddSelectItem(items, "surface", "Oberfläche");
                                break;
                        }
                        break;
                }
            });

            // A fixed set of five weights whose keys match the cases in TranslateWeight.
            AddSelectCell(row, context.Weight, value => context.Weight = value, items =>
            {
                AddSelectItem(items, "ignored", "Ignoriert");
                AddSelectItem(items, "soft", "Tief");
                AddSelectItem(items, "medium", "Mittel");
                AddSelectItem(items, "strong", "Hoch");
                AddSelectItem(items, "forced", "Erzwungen");
            });
        }));
        builder.CloseComponent();
    }

    private static void AddHeaderCell(RenderTreeBuilder builder, string text)
    {
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(2, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Accepts null text, which is what TranslateWeight returns for an unknown weight. AddContent
    /// then renders nothing.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, string? text)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(2, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Not static, because the callback is created with this as its receiver. Blazor therefore
    /// rerenders this component after each selection, and that rerender rebuilds the dependent
    /// Object and ProcessType options.
    /// </summary>
    private void AddSelectCell(RenderTreeBuilder builder, string? value, Action<string> setValue, RenderFragment items)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudSelect<string>>(2);
            cell.AddComponentParameter(3, "Required", true);
            cell.AddComponentParameter(4, "Value", value);
            cell.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            // The caller's items fragment becomes the select's child content and supplies its
            // MudSelectItem entries.
            cell.AddAttribute(6, "ChildContent", items);
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The value is the stored key written to the edit model, and the text is the label the user
    /// sees.
    /// </summary>
    private static void AddSelectItem(RenderTreeBuilder builder, string value, string text)
    {
        builder.OpenComponent<MudSelectItem<string>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(item => item.AddContent(3, text)));
        builder.CloseComponent();
    }
}
