/*
 * Blazor page for editors that lists resource groups and forwards add, update and delete requests
 * to ApiService. LoadData replaces the shared _resourceGroups list with name-sorted edit models
 * built from the API's DTOs. The three change methods pass a DTO through and turn the API's
 * boolean result into a snackbar message, without touching the list.
 */
using Torvilix.ErpLight.Dto;
using MudBlazor;
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.EditModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Torvilix.ErpLight.Client.Pages.Common;

[Route("/common/resourcegroups")]
[Authorize(Roles="editor")]
public partial class ErpResourceGroups: ErpLightComponent
{
    /// <summary>
    /// Starts empty, so anything rendered before LoadData completes shows no groups.
    /// </summary>
    private List<ResourceGroupEditModel> _resourceGroups = [];
    private const string Title = "Ressourcengruppen";

    private async Task LoadData()
    {
        var resourceGroups = await ApiService.GetResourceGroups();

        // Builds a new list rather than changing the old one in place, so the previous list stays
        // intact.
        _resourceGroups = [..resourceGroups.OrderBy(x => x.Name).Select(ResourceGroupEditModel.FromDto)];
        
        // InvokeAsync runs the re-render on the component's dispatcher, which makes it usable
        // after the awaited API call.
        await InvokeAsync(StateHasChanged);
    }

    // delete resource group
    private async Task DeleteResourceGroup(ResourceGroupDto resourceGroup)
    {
        var result = await ApiService.TryDeleteResourceGroup(resourceGroup);
        // One boolean picks both the message text and its severity.
        Snackbar.Add(result ? $"{resourceGroup.Name} gelöscht" : $"{resourceGroup.Name} konnte nicht gelöscht werden", result ? Severity.Success : Severity.Error);
    }

    // add resource group
    private async Task AddResourceGroup(ResourceGroupDto resourceGroup)
    {
        var result = await ApiService.TryAddResourceGroup(resourceGroup);
        Snackbar.Add(result ? $"{resourceGroup.Name} hinzugefügt" : $"{resourceGroup.Name} konnte nicht hinzugefügt werden", result ? Severity.Success : Severity.Error);
    }

    // update resource group
    private async Task UpdateResourceGroup(ResourceGroupDto resourceGroup)
    {
        var result = await ApiService.TryUpdateResourceGroup(resourceGroup);
        Snackbar.Add(result ? $"{resourceGroup.Name} gespeichert" : $"{resourceGroup.Name} konnte nicht gespeichert werden", result ? Severity.Success : Severity.Error);
    }
}
