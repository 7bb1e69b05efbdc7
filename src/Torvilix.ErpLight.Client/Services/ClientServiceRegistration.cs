/*
 * Registers the client services, mostly as singletons. A single
 * LocalStorageAuthenticationStateProvider instance serves both auth interfaces, and a single
 * ApiWebSocketConnection serves IWebSocket. ApiService gets an HttpClient that sends its requests
 * through AccessTokenHandler.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor.Services;
using Torvilix.ErpLight.Client.Services.Api;
using Torvilix.ErpLight.Client.Services.Authentication;
using Torvilix.ErpLight.Client.Services.Configuration;
using Torvilix.ErpLight.Client.Services.WebSockets;

namespace Torvilix.ErpLight.Client.Services;

public static class ClientServiceRegistration
{
    public static IServiceCollection AddErpLightClient(this IServiceCollection services)
    {
        services.AddMudServices();
        services.AddBlazoredLocalStorageAsSingleton();
        services.AddSingleton<BusyProvider>();
        services.AddSingleton<ThemeService>();
        services.AddSingleton<LocalStorageAuthenticationStateProvider>();
        // Forwarding to the concrete registration makes both interfaces resolve the same instance;
        // AddSingleton<Interface, Impl> would create a second one.
        services.AddSingleton<AuthenticationStateProvider>(sp => sp.GetRequiredService<LocalStorageAuthenticationStateProvider>());
        services.AddSingleton<IAuthenticationService>(sp => sp.GetRequiredService<LocalStorageAuthenticationStateProvider>());
        services.AddAuthorizationCore();
        services.AddCascadingAuthenticationState();
        // SettingsProvider.ApiUrl is read when ApiService is first resolved, so the settings must
        // be initialised before then.
        services.AddSingleton(sp => new ApiService(new HttpClient(new AccessTokenHandler(sp.GetRequiredService<ILocalStorageService>()))
        {
            BaseAddress = new Uri(SettingsProvider.ApiUrl)
        }));
        services.AddSingleton<ApiWebSocketConnection>();
        return services.AddSingleton<IWebSocket>(sp => sp.GetRequiredService<ApiWebSocketConnection>());
    }
}
