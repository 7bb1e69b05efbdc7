// Stand-in for the ERP Light backend and for Keycloak: serves the client, its configuration, a sign-in service and the API.
using ErpLightServer.Api;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddErpLightApi(builder.Configuration);

var app = builder.Build();
app.UseWebSockets();
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.MapErpLightApi();
app.MapFallbackToFile("index.html");
app.Run();

public partial class Program;
