/*
 * Blazor page for editors that imports an assembly without a sales order. It wraps the ZeroAdmin
 * component in a centred card and hands it the route's ImportId and the German stepper captions. A
 * cancel button below steps back in browser history. Unlike the status-driven import page, this
 * page has no branching or stored state, so every render produces the same structure.
 */
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.Components.Steppers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudExtensions.Utilities;

namespace Torvilix.ErpLight.Client.Pages.Assembly;

[Authorize(Roles = "editor")]
[Route("/assemblies/importWithoutSalesOrder/{ImportId}")]
public class ZeroAdminImport : ErpLightComponent
{
    /// <summary>
    /// Same captions as the status-driven import page, so both import flows label their stepper
    /// buttons alike.
    /// </summary>
    private readonly StepperLocalizedStrings _localizedStrings =
        new()
        {
            Next = "Weiter",
            Previous = "Zurück",
            Finish = "Importieren"
        };

    /// <summary>
    /// Passed on to ZeroAdmin as raw route text, without parsing it into a number.
    /// </summary>
    [Parameter] public required string ImportId { get; set; }
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    public void GoBack()
    {
        // Uses the same javascript: history-back navigation as the other import page, with
        // forceLoad and replace both false.
        Navigation.NavigateTo("javascript:history.back()",
                              false,
                              false);
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadPendingImport();

        await base.OnInitializedAsync();
    }

    private async Task LoadPendingImport()
    {
        BusyProvider.IsBusy();
      
        BusyProvider.IsNotBusy();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals, unique within this class, so Blazor's diffing can
        // match frames across renders.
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
        // The card always holds ZeroAdmin followed by the cancel button.
        builder.OpenComponent<ZeroAdmin>(5);
        builder.AddComponentParameter(6, "ImportId", ImportId);
        builder.AddComponentParameter(7, "LocalizedStrings", _localizedStrings);
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(9);
        builder.AddComponentParameter(10, "class", "mx-auto mt-8");
        builder.AddComponentParameter(11, "Color", Color.Default);
        builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddContent(14, "Abbrechen")));
        builder.CloseComponent();
    }
}
