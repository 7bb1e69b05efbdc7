using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MudBlazor.Services;
using Torvilix.ErpLight.Client;
using Torvilix.ErpLight.Client.Services;
using Torvilix.ErpLight.Client.Services.Api;
using Torvilix.ErpLight.Client.Services.Authentication;
using Torvilix.ErpLight.Client.Services.Configuration;
using Torvilix.ErpLight.Client.Services.WebSockets;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

await SettingsProvider.Initialize(new Uri(builder.HostEnvironment.BaseAddress));

builder.Services.AddMudServices();
builder.Services.AddBlazoredLocalStorageAsSingleton();
builder.Services.AddSingleton<BusyProvider>();
builder.Services.AddSingleton<ThemeService>();
builder.Services.AddSingleton<LocalStorageAuthenticationStateProvider>();
builder.Services.AddSingleton<AuthenticationStateProvider>(sp => sp.GetRequiredService<LocalStorageAuthenticationStateProvider>());
builder.Services.AddSingleton<IAuthenticationService>(sp => sp.GetRequiredService<LocalStorageAuthenticationStateProvider>());
builder.Services.AddAuthorizationCore();
builder.Services.AddCascadingAuthenticationState();
builder.Services.AddSingleton(sp => new ApiService(new HttpClient(new AccessTokenHandler(sp.GetRequiredService<ILocalStorageService>()))
{
    BaseAddress = new Uri(SettingsProvider.ApiUrl)
}));
builder.Services.AddSingleton<ApiWebSocketConnection>();
builder.Services.AddSingleton<IWebSocket>(sp => sp.GetRequiredService<ApiWebSocketConnection>());

var host = builder.Build();
host.Services.GetRequiredService<ApiWebSocketConnection>().ConnectAsync();
await host.RunAsync();
