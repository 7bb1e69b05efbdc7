/*
 * Keeps the layout in step with two service streams. Busy changes set the Busy flag and trigger a
 * re-render. Colour-scheme changes are saved to local storage under "darkMode", then trigger a
 * re-render. Both subscriptions are held by one manager, which Dispose releases. At start-up, dark
 * mode comes from the stored value if there is one, otherwise from the theme provider's system
 * preference.
 */
using Torvilix.Common.Blazor;
using Torvilix.Connectivity.Common.Helpers;
using Torvilix.Connectivity.Common.Reactive;
using Torvilix.ErpLight.Client.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Layout;

public sealed partial class MainLayout: IDisposable
{
    private readonly SubscriptionManager _subscriptionManager = new();

    [Inject] public required BusyProvider BusyProvider { get; set; }
    [Inject] public required ThemeService ThemeService { get; set; }
    [Inject] public required Blazored.LocalStorage.ILocalStorageService LocalStorageService { get; set; }

    private bool Busy { get; set; }

    private MudThemeProvider _mudThemeProvider = null!;
    private static readonly SsgrTheme _ssgrTheme = new();

    protected override async Task OnInitializedAsync()
    {
        var busySubscription = BusyProvider.BusyStream.SelectAsync(x =>
        {
            Busy = x;
            // InvokeAsync queues StateHasChanged onto the renderer's context, so re-rendering
            // works whatever thread the stream emits on.
            return InvokeAsync(StateHasChanged);
        }).Subscribe();

        var isDarkModeSubscription = ThemeService.SchemeStream.SelectAsync(async x =>
        {
            // The save completes before the re-render is requested.
            await LocalStorageService.SetItemAsync("darkMode", x);
            await InvokeAsync(StateHasChanged);
        }).Subscribe();

        _subscriptionManager.AddSubscriptions(busySubscription, isDarkModeSubscription);

        if (await LocalStorageService.ContainKeyAsync("darkMode"))
            ThemeService.IsDarkMode = await LocalStorageService.GetItemAsync<bool>("darkMode");
        else if (_mudThemeProvider != null!)
            ThemeService.IsDarkMode = await _mudThemeProvider.GetSystemPreference();
    }

    public void Dispose()
    {
        _subscriptionManager.Dispose();
    }
}
