// Stand-in for the ERP Light backend's API: the endpoints under /api/ and the web socket /ws/{tenant}.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torvilix.ErpLight.Dto;
using Torvilix.ErpLight.Dto.WebSockets;

namespace ErpLightServer.Api;

public static class ErpLightApi
{
    public static IServiceCollection AddErpLightApi(this IServiceCollection services, IConfiguration configuration) => services
        .AddSingleton(_ => Store.Load(configuration["ErpLight:SeedFile"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json")))
        .AddSingleton<Sockets>();

    public static WebApplication MapErpLightApi(this WebApplication app)
    {
        var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
        {
            var store = context.HttpContext.RequestServices.GetRequiredService<Store>();
            await store.Gate.WaitAsync();
            try
            {
                return await next(context);
            }
            finally
            {
                store.Gate.Release();
            }
        });

        api.MapGet("assemblies", (Store s) => Json(s.Assemblies.Where(a => a.Initialized)));
        api.MapGet("assemblies/getAllIncludingUninitialized", (Store s) => Json(s.Assemblies));
        api.MapGet("assemblies/pending", (Store s) => Json(s.Imports.Select(Info)));
        api.MapGet("assemblies/pending/{id:long}", (Store s, long id) => Json(s.Imports.Where(i => i.Id == id).Select(Info).FirstOrDefault()));
        api.MapGet("assemblies/raw/{id:long}", (Store s, long id) =>
            s.Imports.FirstOrDefault(i => i.Id == id) is { } import ? Results.Content(import.JsonData, "application/json") : Results.NotFound());
        api.MapGet("assemblies/archived", (Store s) => Json(s.Imports.Where(i => i.Archived).Select(Info)));
        api.MapPost("assemblies/archived", async (Store s, HttpRequest r) => SetArchived(s, (await Read<JobCalculationImportInfoDto>(r))?.Id, true));
        api.MapPut("assemblies/archived/{id:long}", (Store s, long id) => SetArchived(s, id, false));
        api.MapDelete("assemblies/archived/{id:long}", (Store s, long id) =>
        {
            var import = s.Imports.FirstOrDefault(i => i.Id == id && i.Archived);
            if (import is null)
                return Results.NotFound();
            if (s.Assemblies.Any(a => a.ImportCorrelationId == import.CorrelationId))
                return Error("Der Import ist als Baugruppe übernommen und kann nicht gelöscht werden.");
            s.Imports.Remove(import);
            return Results.Ok();
        });
        api.MapGet("assemblies/{id:long}", (Store s, long id) => Json(s.Assemblies.FirstOrDefault(a => a.Id == id)));
        api.MapPut("assemblies/{id:long}", async (Store s, HttpRequest r, long id) =>
            await Read<AssemblyUpdateDto>(r) is not { Assembly: { } a } update || !Store.OrderStatuses.Contains(a.OrderStatus) || !Store.Priorities.Contains(a.Priority)
                ? Results.BadRequest()
                : Found(s.UpdateAssembly(id, update)));
        api.MapDelete("assemblies/{id:long}", (Store s, long id) => Found(s.DeleteAssembly(id)));
        api.MapPost("assemblies/triggerErpExport", (Store s, HttpRequest r) => Export(s, "erp", r));
        api.MapPost("assemblies/triggerCamExport", (Store s, HttpRequest r) => Export(s, "cam", r));

        Crud(api, "shiftplans", s => s.Master.ShiftPlans, x => x.Id, (x, id) => x with { Id = id });
        Crud(api, "resourceabsences", s => s.Master.ResourceAbsences, x => x.Id, (x, id) => x with { Id = id });
        Crud(api, "publicholidays", s => s.Master.PublicHolidays, x => x.Id, (x, id) => x with { Id = id });
        Crud(api, "groupingcriteriatemplates", s => s.Master.GroupingCriteriaTemplates, x => x.Id, (x, id) => x with { Id = id });
        Crud(api, "humanskills", s => s.Master.HumanSkills, x => x.Id, (x, id) => x with { Id = id });
        Crud(api, "machineskills", s => s.Master.MachineSkills, x => x.Id, (x, id) => x with { Id = id });
        Crud(api, "resourcegroups", s => s.Master.ResourceGroups, x => x.Id, (x, id) => x with { Id = id });
        Crud(api, "skillgroups", s => s.Master.SkillGroups, x => x.Id, (x, id) => x with { Id = id });
        Crud(api, "stocklocations", s => s.Master.StockLocations, x => x.Id, (x, id) => x with { Id = id });
        Crud(api, "workers", s => s.Master.Workers, x => x.Id, (x, id) => x with { Id = id });
        Crud(api, "workstations", s => s.Master.WorkStations, x => x.Id, (x, id) => x with { Id = id });
        Crud(api, "salesorders", s => s.SalesOrders, x => x.Id, (x, id) => x with { Id = id }, s => s.TenantConfiguration.SalesOrderCreationEnabled);
        Maps(api, "workerskillresourcemaps", s => s.Master.WorkerSkillResourceMaps);
        Maps(api, "workplaceskillresourcemaps", s => s.Master.WorkplaceSkillResourceMaps);

        api.MapGet("configevaluation/full", (Store s) => Json(s.EvaluateConfiguration()));
        api.MapGet("tenantconfiguration", (Store s) => Json(s.TenantConfiguration));
        api.MapPut("tenantconfiguration", async (Store s, HttpRequest r) =>
        {
            if (await Read<TenantConfigurationDto>(r) is not { ImportType: "Wsi4" or "Wsi4Legacy" or "ZeroAdmin" } configuration)
                return Results.BadRequest();
            s.TenantConfiguration = configuration;
            return Results.Ok();
        });
        api.MapGet("tenantconfiguration/licenses", () => Json(Licenses()));
        api.MapGet("tenantconfiguration/version", () => Results.Text(
            typeof(ErpLightApi).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? typeof(ErpLightApi).Assembly.GetName().Version!.ToString()));
        api.MapGet("admin/configuration", (Store s) => Results.Content(s.AdminConfiguration().ToString(), "application/json"));
        api.MapPost("admin/configuration", async (Store s, HttpRequest r) =>
            s.SetAdminConfiguration(await Text(r)) ? Results.Ok() : Error("Die Konfigurationsdatei ist ungültig."));

        api.MapGet("customers", (Store s) => Json(s.Customers));
        api.MapPost("erpcommunication/syncsalesorders", (Store s) =>
        {
            s.SyncSalesOrders();
            return Results.Ok();
        });
        api.MapGet("erpcommunication/syncstate", (Store s) => Json(s.SyncState));
        api.MapGet("exportstates", (Store s) => Json(s.ExportStates));
        api.MapPost("exportstates/data", async (Store s, HttpRequest r) =>
            await Read<ExportStateDto>(r) is { } e && s.ExportData.TryGetValue($"{e.AssemblyId}/{e.Type}/{e.Version}", out var data)
                ? Results.Text(data)
                : Results.NotFound());

        api.MapGet("images/{id:long}", (Store s, long id) => OfAssembly(s, id, s.Images.Where(x => x.AssemblyId == id)));
        api.MapGet("orders/{id:long}", (Store s, long id) => OfAssembly(s, id, s.Orders.Where(x => x.AssemblyId == id)));
        api.MapGet("tasks/{id:long}", (Store s, long id) => OfAssembly(s, id, s.Tasks.Where(x => x.AssemblyId == id)));
        api.MapGet("pricescales/{id:long}", (Store s, long id) =>
            OfAssembly(s, id, s.PriceScales.Where(p => s.Orders.Any(o => o.Id == p.OrderId && o.AssemblyId == id))));

        api.MapPost("import/existing", async (Store s, HttpRequest r) =>
            await Read<ExistingAssembliesRequest>(r) is { } request ? Json(s.Existing(request)) : Results.BadRequest());
        api.MapPost("import", async (Store s, HttpRequest r) =>
        {
            if (await Read<ExecuteImportDto>(r) is not { } request)
                return Results.BadRequest();
            var (id, error) = s.Import(request);
            return id is null ? Json(error, StatusCodes.Status400BadRequest) : Json(id);
        });
        api.MapPost("imports", async (Store s, Sockets sockets, HttpRequest r) =>
        {
            var json = await Text(r);
            if (Store.ParseImport(json) is not { } file)
                return Error("Die Importdaten sind ungültig.");
            var import = s.AddImport(file, json, s.NextId());
            await sockets.Broadcast(new NewImportDataMessage());
            return Json(import.Id);
        });

        app.Map("/ws/{tenant}", async (HttpContext context, Sockets sockets) =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            await sockets.Serve(socket, context.RequestAborted);
        });
        return app;
    }

    private static void Crud<T>(RouteGroupBuilder api, string path, Func<Store, List<T>> list, Func<T, long> key, Func<T, long, T> withId,
        Func<Store, bool>? canAdd = null) where T : class
    {
        api.MapGet(path, (Store s) => Json(list(s)));
        api.MapGet($"{path}/{{id:long}}", (Store s, long id) => Json(list(s).FirstOrDefault(x => key(x) == id)));
        api.MapPost(path, async (Store s, HttpRequest r) =>
        {
            if (canAdd?.Invoke(s) == false)
                return Error("Das Anlegen ist in der Konfiguration deaktiviert.");
            if (await Read<T>(r) is not { } item)
                return Results.BadRequest();
            var id = s.NextId();
            list(s).Add(withId(item, id));
            return Json(id);
        });
        api.MapPut($"{path}/{{id:long}}", async (Store s, HttpRequest r, long id) =>
        {
            var i = list(s).FindIndex(x => key(x) == id);
            if (i < 0)
                return Results.NotFound();
            if (await Read<T>(r) is not { } item)
                return Results.BadRequest();
            list(s)[i] = withId(item, id);
            return Results.Ok();
        });
        api.MapDelete($"{path}/{{id:long}}", (Store s, long id) => Found(list(s).RemoveAll(x => key(x) == id) > 0));
    }

    private static void Maps(RouteGroupBuilder api, string path, Func<Store, List<SkillResourceMapDto>> list)
    {
        api.MapGet(path, (Store s) =>
        {
            s.RefreshMaps();
            return Json(list(s));
        });
        api.MapPut($"{path}/{{id:long}}", async (Store s, HttpRequest r, long id) =>
        {
            s.RefreshMaps();
            var i = list(s).FindIndex(m => m.Id == id);
            if (i < 0)
                return Results.NotFound();
            if (await Read<SkillResourceMapDto>(r) is not { Priority: > 0 } map)
                return Results.BadRequest();
            list(s)[i] = list(s)[i] with { Priority = map.Priority };
            return Results.Ok();
        });
    }

    private static IResult SetArchived(Store s, long? id, bool archived)
    {
        var i = s.Imports.FindIndex(x => x.Id == id && x.Archived != archived);
        if (i < 0)
            return Results.NotFound();
        s.Imports[i] = s.Imports[i] with { Archived = archived };
        return Results.Ok();
    }

    private static async Task<IResult> Export(Store s, string type, HttpRequest r) =>
        await Read<AssemblyDto>(r) is { } a ? Results.StatusCode(s.Export(type, a.Id)) : Results.BadRequest();

    private static IResult OfAssembly<T>(Store s, long id, IEnumerable<T> items) =>
        s.Assemblies.Any(a => a.Id == id) ? Json(items) : Results.NotFound();

    private static JobCalculationImportInfoDto Info(JobCalculationImportDto i) => new(i.Id, i.Name, i.CorrelationId, i.Type, i.InsertTime, i.Archived);

    private static IResult Found(bool found) => found ? Results.Ok() : Results.NotFound();

    private static IResult Json(object? value, int status = StatusCodes.Status200OK) => value is null
        ? Results.NotFound()
        : Results.Content(JsonConvert.SerializeObject(value, Store.Settings), "application/json", null, status);

    private static IResult Error(string message) => Json(new ApiError(message), StatusCodes.Status400BadRequest);

    private static async Task<string> Text(HttpRequest r)
    {
        using var reader = new StreamReader(r.Body);
        return await reader.ReadToEndAsync();
    }

    private static async Task<T?> Read<T>(HttpRequest r) where T : class
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(await Text(r), Store.Settings);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static List<NugetPackageInfo> Licenses()
    {
        var deps = (AppContext.GetData("APP_CONTEXT_DEPS_FILES") as string)?.Split(';').FirstOrDefault(File.Exists);
        if (deps is null)
            return [];
        var packages = Environment.GetEnvironmentVariable("NUGET_PACKAGES")
                       ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
        return ((JObject)JObject.Parse(File.ReadAllText(deps))["libraries"]!).Properties()
            .Where(p => (string?)p.Value["type"] == "package")
            .Select(p =>
            {
                var name = p.Name.Split('/')[0];
                var nuspec = Path.Combine(packages, (string?)p.Value["path"] ?? p.Name.ToLowerInvariant(), $"{name.ToLowerInvariant()}.nuspec");
                var license = File.Exists(nuspec)
                    ? XDocument.Load(nuspec).Descendants().Where(e => e.Name.LocalName is "license" or "licenseUrl").Select(e => e.Value).FirstOrDefault()
                    : null;
                return new NugetPackageInfo(name, p.Name.Split('/')[1], license ?? "unbekannt");
            })
            .OrderBy(p => p.PackageName)
            .ToList();
    }
}

public sealed class Sockets
{
    private readonly ConcurrentDictionary<WebSocket, byte> _sockets = new();

    public async Task Serve(WebSocket socket, CancellationToken cancellation)
    {
        _sockets[socket] = 0;
        try
        {
            var buffer = new byte[1024];
            while (socket.State == WebSocketState.Open && (await socket.ReceiveAsync(buffer, cancellation)).MessageType != WebSocketMessageType.Close)
            {
            }
            if (socket.State == WebSocketState.CloseReceived)
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException)
        {
        }
        finally
        {
            _sockets.TryRemove(socket, out _);
        }
    }

    public async Task Broadcast(WebSocketMessage message)
    {
        var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, typeof(WebSocketMessage), new WebSocketSerializerSettings()));
        foreach (var socket in _sockets.Keys.Where(s => s.State == WebSocketState.Open))
        {
            try
            {
                await socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception e) when (e is WebSocketException or ObjectDisposedException)
            {
            }
        }
    }
}
