/*
 * Keeps the menu in step with the colour scheme. OnInitialized subscribes to
 * ThemeService.SchemeStream, re-renders on each emission and reads the portal link once from
 * settings. Dispose ends the subscription.
 */
using Torvilix.Connectivity.Common.Reactive;
using Torvilix.ErpLight.Client.Services;
using Torvilix.ErpLight.Client.Services.Configuration;
using Microsoft.AspNetCore.Components;
using System;
using System.Reactive;

namespace Torvilix.ErpLight.Client.Layout
{
    public sealed partial class NavMenu : ComponentBase, IDisposable
    {
        private IDisposable? _themeSubscription;
        private string? _portalLink;

        [Inject]
        public ThemeService ThemeService { get; set; } = default!;

        protected override void OnInitialized()
        {
            _themeSubscription = ThemeService.SchemeStream
                .SelectAsync(async _ =>
                {
                    // InvokeAsync runs StateHasChanged on the renderer's context, since the stream
                    // may emit from another thread.
                    await InvokeAsync(StateHasChanged);
                })
                .Subscribe();

            _portalLink = SettingsProvider.PortalLink;
        }

        public void Dispose()
        {
            _themeSubscription?.Dispose();
        }
    }
}
