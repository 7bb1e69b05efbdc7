/*
 * Starts the WebAssembly client: settings are loaded from the host base address before the host is
 * built, because the ApiService factory reads SettingsProvider.ApiUrl; then the WebSocket
 * connection starts and the app runs.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Torvilix.ErpLight.Client;
using Torvilix.ErpLight.Client.Services;
using Torvilix.ErpLight.Client.Services.Configuration;
using Torvilix.ErpLight.Client.Services.WebSockets;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

await SettingsProvider.Initialize(new Uri(builder.HostEnvironment.BaseAddress));
builder.Services.AddErpLightClient();

var host = builder.Build();
// ConnectAsync is not awaited, so the app starts running while the socket connects.
host.Services.GetRequiredService<ApiWebSocketConnection>().ConnectAsync();
await host.RunAsync();
