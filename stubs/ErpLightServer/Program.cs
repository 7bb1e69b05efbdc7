// Stand-in for the ERP Light backend and for Keycloak: serves the client, its configuration, a sign-in service and the API.
using ErpLightServer.Api;
using ErpLightServer.Keycloak;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddSingleton<KeycloakTokens>();
builder.Services.AddErpLightApi(builder.Configuration);

var app = builder.Build();
app.UseWebSockets();
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();

app.MapGet("/internal/configuration", (HttpRequest r, IConfiguration c) => new
{
    OptimizerUrl = c["Client:OptimizerUrl"],
    PortalUrl = c["Client:PortalUrl"],
    ApiUrl = $"{r.Origin()}/api/",
    WebSocketUrl = $"{(r.IsHttps ? "wss" : "ws")}://{r.Host}{r.PathBase}/ws",
    KeyCloakSettings = new { ClientId = c["Keycloak:ClientId"], BaseAddress = $"{r.Origin()}/keycloak/" }
});
app.MapKeycloakStandIn();

app.Use(async (context, next) =>
{
    if (context.Request.Path.StartsWithSegments("/api") &&
        context.RequestServices.GetRequiredService<KeycloakTokens>().UserOf(context.Request) is null)
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
    else
        await next(context);
});
app.MapErpLightApi();
app.MapFallback("/api/{**path}", () => Results.NotFound());
app.MapFallbackToFile("index.html");
app.Run();

public partial class Program;
