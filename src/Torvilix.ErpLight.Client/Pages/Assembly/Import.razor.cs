/*
 * Blazor page for editors that loads one pending assembly import, using the numeric id from the
 * route, and lets the user choose what to create from it. OnInitializedAsync fetches the import
 * into _selectedAssembly. BuildRenderTree then draws a card whose content depends on
 * _selectedStatus. With no status set, the card shows the assembly's name, import time and source,
 * plus two buttons. Each button stores Offerte or Auftrag through SetOrderStatus, and the next
 * render swaps in StepperVerkaufsauftrag with that status. A cancel button under every variant
 * steps back in browser history.
 */
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.Components.Steppers;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudExtensions.Utilities;

namespace Torvilix.ErpLight.Client.Pages.Assembly;

[Authorize(Roles = "editor")]
[Route("/assemblies/import/{ImportId}")]
public class Import : ErpLightComponent
{
    /// <summary>
    /// Button captions passed to whichever child component is rendered; Finish is labelled as the
    /// import action rather than a plain finish.
    /// </summary>
    private readonly StepperLocalizedStrings _localizedStrings =
        new()
        {
            Next = "Weiter",
            Previous = "Zurück",
            Finish = "Importieren"
        };

    private IEnumerable<JobCalculationImportInfoDto> _temp = Array.Empty<JobCalculationImportInfoDto>();
    /// <summary>
    /// Null until a choice button is clicked; this value alone decides which branch
    /// RenderCardContent draws.
    /// </summary>
    private OrderStatus? _selectedStatus;
    /// <summary>
    /// Stays null until LoadPendingImport returns, and the first render can run before that, so
    /// every read of it goes through ?.
    /// </summary>
    private JobCalculationImportInfoDto? _selectedAssembly;
    [Parameter] public required string ImportId { get; set; }
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    public void GoBack()
    {
        // The javascript: URL makes the browser step back one history entry instead of routing
        // inside the app; forceLoad and replace are both false.
        Navigation.NavigateTo("javascript:history.back()",
                              false,
                              false);
    }

    protected override async Task OnInitializedAsync()
    {
        // Awaited here so the component renders again with the loaded import once the API call
        // finishes.
        await LoadPendingImport();

        await base.OnInitializedAsync();
    }

    private void SetOrderStatus(OrderStatus orderStatus)
    {
        _selectedStatus = orderStatus;
    }

    private async Task LoadPendingImport()
    {
        BusyProvider.IsBusy();
        // ImportId arrives from the route as text: "42" requests import 42, while a value such as
        // "abc" makes long.Parse throw.
        _selectedAssembly = await ApiService.GetPendingImportById(long.Parse(ImportId));
        BusyProvider.IsNotBusy();
        
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are literal constants, unique across all render methods of this class,
        // so Blazor's diff can match frames between renders; keep new numbers unique and stable
        // when editing.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex justify-center");
        builder.OpenComponent<MudCard>(2);
        builder.AddComponentParameter(3, "Class", "stepper-main-card d-flex flex-column");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderCardContent);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderCardContent(RenderTreeBuilder builder)
    {
        // This is a nullable comparison: the initial null matches neither this test nor the next,
        // so the status choice is shown. Only a status equal to the enum's zero value shows
        // NoSalesOrder, and that test runs before the Offerte/Auftrag check.
        if (_selectedStatus == default(OrderStatus))
        {
            builder.OpenComponent<NoSalesOrder>(5);
            builder.AddComponentParameter(6, "ImportId", ImportId);
            builder.AddComponentParameter(7, "LocalizedStrings", _localizedStrings);
            builder.CloseComponent();
        }
        else if (_selectedStatus is OrderStatus.Offerte or OrderStatus.Auftrag)
        {
            builder.OpenComponent<StepperVerkaufsauftrag>(8);
            builder.AddComponentParameter(9, "ImportId", ImportId);
            // The is-pattern above has already ruled out null, so .Value cannot throw here.
            builder.AddComponentParameter(10, "Status", _selectedStatus.Value);
            builder.AddComponentParameter(11, "LocalizedStrings", _localizedStrings);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudStack>(12);
            builder.AddComponentParameter(13, "Spacing", 6);
            builder.AddComponentParameter(14, "Justify", Justify.SpaceAround);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)RenderStatusChoice);
            builder.CloseComponent();
        }

        // Rendered after the if/else, so the cancel button appears in all three states.
        builder.OpenComponent<MudButton>(54);
        builder.AddComponentParameter(55, "class", "mx-auto mt-8");
        builder.AddComponentParameter(56, "Color", Color.Default);
        builder.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
        builder.AddAttribute(58, "ChildContent", (RenderFragment)(content => content.AddContent(59, "Abbrechen")));
        builder.CloseComponent();
    }

    private void RenderStatusChoice(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(16);
        builder.AddComponentParameter(17, "Typo", Typo.h3);
        // Before the import is loaded, ?. yields null and the heading renders empty.
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(19, _selectedAssembly?.Name)));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(21);
        builder.AddAttribute(22, "ChildContent", (RenderFragment)RenderImportInfo);
        builder.CloseComponent();

        builder.AddMarkupContent(28, "<p>Was möchten Sie mit der Baugruppe tun?</p>\n");

        builder.OpenElement(29, "div");
        builder.OpenComponent<MudText>(30);
        builder.AddAttribute(31, "ChildContent", (RenderFragment)(content => content.AddContent(32, "Aus der Baugruppe eine Offerte erstellen.")));
        builder.CloseComponent();
        builder.OpenComponent<MudButton>(34);
        builder.AddComponentParameter(35, "Color", Color.Primary);
        builder.AddComponentParameter(36, "Size", Size.Large);
        builder.AddComponentParameter(37, "Variant", Variant.Filled);
        // The EventCallback is bound to this component, so the click stores the status and
        // triggers a re-render that switches to the stepper.
        builder.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetOrderStatus(OrderStatus.Offerte)));
        builder.AddAttribute(39, "ChildContent", (RenderFragment)(content => content.AddContent(40, "Offerte")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(42, "div");
        builder.OpenComponent<MudText>(43);
        builder.AddAttribute(44, "ChildContent", (RenderFragment)(content => content.AddContent(45, "Aus der Baugruppe einen Auftrag erstellen.")));
        builder.CloseComponent();
        builder.OpenComponent<MudButton>(47);
        builder.AddComponentParameter(48, "Color", Color.Primary);
        builder.AddComponentParameter(49, "Size", Size.Large);
        builder.AddComponentParameter(50, "Variant", Variant.Filled);
        // Same flow as the Offerte button, but it stores Auftrag; both values lead to the same
        // stepper branch.
        builder.AddComponentParameter(51, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetOrderStatus(OrderStatus.Auftrag)));
        builder.AddAttribute(52, "ChildContent", (RenderFragment)(content => content.AddContent(53, "Auftrag")));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderImportInfo(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(23, "\nImportzeit: ");
        // Before loading, the whole chain is null and nothing is written; afterwards, the insert
        // time is shown converted to local time.
        builder.AddContent(24, _selectedAssembly?.InsertTime.LocalDateTime);
        builder.AddMarkupContent(25, "\n<br>\nQuelle: ");
        builder.AddContent(26, _selectedAssembly?.Type);
    }
}
