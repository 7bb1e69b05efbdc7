/*
 * Abstract base that gives derived components the shared injected services: snackbar and dialog
 * UI, scrolling, navigation, the busy indicator, API access, a web socket and theming. It holds no
 * state or logic of its own, so subclasses gain only these injected properties.
 */
using Torvilix.ErpLight.Client.Services;
using Torvilix.ErpLight.Client.Services.Api;
using Torvilix.ErpLight.Client.Services.WebSockets;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Components.Base;

public abstract class ErpLightComponent : ComponentBase
{
    [Inject]
    public required ISnackbar Snackbar { get; set; }
    [Inject]
    public required IDialogService DialogService { get; set; }
    [Inject]
    public required IScrollManager ScrollManager { get; set; }
    [Inject]
    public required NavigationManager NavigationManager { get; set; }
    [Inject]
    public required BusyProvider BusyProvider {get; set;}
    [Inject]
    public required ApiService ApiService { get; set; }
    [Inject]
    public required IWebSocket WebSocket { get; set; }
    [Inject]
    public required ThemeService ThemeService { get; set; }
}
