// Stand-in for the ERP Light backend: the data it holds in memory, seeded from seed.json.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torvilix.ErpLight.Dto;

namespace ErpLightServer.Api;

public sealed class MasterData
{
    public List<ShiftPlanDto> ShiftPlans = [];
    public List<PublicHolidayDto> PublicHolidays = [];
    public List<ResourceAbsenceDto> ResourceAbsences = [];
    public List<WorkerDto> Workers = [];
    public List<WorkStationDto> WorkStations = [];
    public List<HumanSkillDto> HumanSkills = [];
    public List<MachineSkillDto> MachineSkills = [];
    public List<SkillGroupDto> SkillGroups = [];
    public List<SkillResourceMapDto> WorkerSkillResourceMaps = [];
    public List<SkillResourceMapDto> WorkplaceSkillResourceMaps = [];
    public List<StockLocationDto> StockLocations = [];
    public List<ResourceGroupDto> ResourceGroups = [];
    public List<GroupingCriteriaTemplateDto> GroupingCriteriaTemplates = [];
}

public sealed record SeedImport(long Id, bool Archived, JObject File);

public sealed record ErpData(List<CustomerDto> Customers, List<SalesOrderDto> SalesOrders);

public sealed partial class Store
{
    public static readonly JsonSerializerSettings Settings = new()
    {
        TypeNameHandling = TypeNameHandling.None,
        DateFormatHandling = DateFormatHandling.IsoDateFormat,
        DateParseHandling = DateParseHandling.DateTimeOffset,
    };

    public static readonly string[] OrderStatuses = ["NotStarted", "Offerte", "Auftrag", "Import", "Ready", "Released"];
    public static readonly string[] Priorities = ["Ignore", "Default", "High", "Highest"];

    private long _lastId = 999;

    public readonly SemaphoreSlim Gate = new(1, 1);

    public MasterData Master = new();
    public TenantConfigurationDto TenantConfiguration = TenantConfigurationDto.Empty;
    public List<CustomerDto> Customers = [];
    public List<SalesOrderDto> SalesOrders = [];
    public ErpData Erp = new([], []);
    public SyncUpdateDto SyncState = new() { SyncObject = "SalesOrders", LastUpdate = DateTimeOffset.UtcNow, LastStart = null, LastFinish = null, State = "Idle" };
    public List<JobCalculationImportDto> Imports = [];
    public List<SeedImport> ImportFiles = [];
    public List<ExecuteImportDto> Imported = [];
    public List<AssemblyDto> Assemblies = [];
    public List<OrderDto> Orders = [];
    public List<TaskDto> Tasks = [];
    public List<PriceScaleDto> PriceScales = [];
    public List<OrderImageDto> Images = [];
    public List<ExportStateDto> ExportStates = [];
    public Dictionary<string, string> ExportData = [];

    public static Store Load(string path)
    {
        var json = JObject.Parse(File.ReadAllText(path));
        var store = json.ToObject<Store>(JsonSerializer.Create(Settings))!;
        store.Bump(json);
        foreach (var seed in store.ImportFiles)
        {
            var text = seed.File.ToString(Formatting.None);
            store.AddImport(ParseImport(text) ?? throw new InvalidOperationException($"seed import {seed.Id} is invalid"), text, seed.Id, seed.Archived);
        }
        foreach (var import in store.Imported)
        {
            var (id, error) = store.Import(import);
            if (id is null)
                throw new InvalidOperationException($"seed import {import.ImportId}: {error!.ErrorMessages[0].Message}");
        }
        store.RefreshMaps();
        return store;
    }

    public long NextId() => ++_lastId;

    private void Bump(JObject json) => _lastId = Math.Max(_lastId, json.Descendants().OfType<JProperty>()
        .Where(p => p.Name.EndsWith("id", StringComparison.OrdinalIgnoreCase) && p.Value.Type == JTokenType.Integer)
        .Select(p => (long)p.Value).DefaultIfEmpty(0).Max());

    public void RefreshMaps()
    {
        Refresh(Master.WorkerSkillResourceMaps, Master.Workers.Select(w => (w.Id, $"{w.FirstName} {w.LastName}", w.SkillIds)),
            id => Master.HumanSkills.FirstOrDefault(s => s.Id == id)?.Name);
        Refresh(Master.WorkplaceSkillResourceMaps, Master.WorkStations.Select(w => (w.Id, w.Name, w.SkillIds)),
            id => Master.MachineSkills.FirstOrDefault(s => s.Id == id)?.Name);
    }

    private void Refresh(List<SkillResourceMapDto> maps, IEnumerable<(long Id, string Name, IReadOnlyCollection<long> SkillIds)> resources, Func<long, string?> skillName)
    {
        var fresh = resources
            .SelectMany(r => r.SkillIds.Distinct().Select(skillId => (r, skillId, name: skillName(skillId))))
            .Where(x => x.name is not null)
            .Select(x => maps.FirstOrDefault(m => m.SkillId == x.skillId && m.ResourceId == x.r.Id) is { } map
                ? map with { ResourceName = x.r.Name, SkillName = x.name! }
                : new SkillResourceMapDto(NextId(), x.skillId, x.r.Id, 1, x.r.Name, x.name!))
            .ToList();
        maps.Clear();
        maps.AddRange(fresh);
    }

    public JObject AdminConfiguration()
    {
        RefreshMaps();
        var m = Master;
        var json = JObject.FromObject(m, JsonSerializer.Create(Settings));
        json.AddFirst(new JProperty("Metadata", JObject.FromObject(new
        {
            TenantId = 1,
            CreatedAt = DateTimeOffset.UtcNow,
            PublicHolidays = m.PublicHolidays.Count,
            ResourceAbsences = m.ResourceAbsences.Count,
            ResourceAbsenceMaps = m.ResourceAbsences.Sum(a => a.ResourceIds.Count),
            Resources = m.Workers.Count + m.WorkStations.Count,
            ResourceShiftMaps = m.Workers.Sum(w => w.ShiftPlanIds.Count) + m.WorkStations.Sum(w => w.ShiftPlanIds.Count),
            ShiftPlans = m.ShiftPlans.Count,
            Skills = m.HumanSkills.Count + m.MachineSkills.Count,
            SkillGroups = m.SkillGroups.Count,
            SkillResourceMaps = m.WorkerSkillResourceMaps.Count + m.WorkplaceSkillResourceMaps.Count,
            Stocks = m.StockLocations.Count,
            ResourceGroups = m.ResourceGroups.Count,
            GroupingCriteriaTemplates = m.GroupingCriteriaTemplates.Count,
        }, JsonSerializer.Create(Settings))));
        return json;
    }

    public bool SetAdminConfiguration(string text)
    {
        try
        {
            var json = JObject.Parse(text);
            if (json["Metadata"] is not JObject)
                return false;
            Master = json.ToObject<MasterData>(JsonSerializer.Create(Settings))!;
            Bump(json);
            RefreshMaps();
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    public List<ConfigEvaluationResultDto> EvaluateConfiguration()
    {
        var m = Master;
        var results = new List<ConfigEvaluationResultDto>();
        void Add(bool failed, string severity, string page, string message)
        {
            if (failed)
                results.Add(new(severity, page, message));
        }

        var groupIds = m.SkillGroups.Select(g => g.Id).ToHashSet();
        var workerSkills = m.Workers.SelectMany(w => w.SkillIds).ToHashSet();
        var stationSkills = m.WorkStations.SelectMany(w => w.SkillIds).ToHashSet();
        foreach (var s in m.HumanSkills)
        {
            Add(!workerSkills.Contains(s.Id), "Warnung", "Fähigkeiten Mitarbeiter", $"Die Fähigkeit '{s.Name}' ist keinem Mitarbeiter zugewiesen.");
            Add(!s.Default && !groupIds.Contains(s.SkillGroupId), "Fehler", "Fähigkeiten Mitarbeiter", $"Die Fähigkeit '{s.Name}' gehört zu keiner Fähigkeitsgruppe.");
        }
        foreach (var s in m.MachineSkills)
        {
            Add(!stationSkills.Contains(s.Id), "Warnung", "Fähigkeiten Arbeitsplätze", $"Die Fähigkeit '{s.Name}' ist keinem Arbeitsplatz zugewiesen.");
            Add(!s.Default && !groupIds.Contains(s.SkillGroupId), "Fehler", "Fähigkeiten Arbeitsplätze", $"Die Fähigkeit '{s.Name}' gehört zu keiner Fähigkeitsgruppe.");
        }
        foreach (var g in m.SkillGroups)
        {
            Add(!m.HumanSkills.Any(s => s.SkillGroupId == g.Id) && !m.MachineSkills.Any(s => s.SkillGroupId == g.Id),
                "Warnung", "Fähigkeitsgruppen", $"Die Fähigkeitsgruppe '{g.Name}' hat keine Fähigkeiten.");
            Add(g.GroupingCriteriaTemplateIds.Any(id => m.GroupingCriteriaTemplates.All(t => t.Id.ToString() != id)),
                "Fehler", "Fähigkeitsgruppen", $"Die Fähigkeitsgruppe '{g.Name}' verweist auf ein unbekanntes Gruppierungskriterium.");
        }

        var resources = m.Workers.Select(w => ("Mitarbeiter", $"{w.FirstName} {w.LastName}", w.SkillIds, w.ShiftPlanIds, w.ResourceGroupId, w.External, m.HumanSkills.Select(s => s.Id)))
            .Concat(m.WorkStations.Select(w => ("Arbeitsplätze", w.Name, w.SkillIds, w.ShiftPlanIds, w.ResourceGroupId, w.External, m.MachineSkills.Select(s => s.Id))));
        foreach (var (page, name, skillIds, shiftPlanIds, groupId, external, known) in resources)
        {
            Add(!external && shiftPlanIds.Count == 0, "Fehler", page, $"'{name}' hat keinen Schichtplan.");
            Add(shiftPlanIds.Any(id => m.ShiftPlans.All(p => p.Id != id)), "Fehler", page, $"'{name}' verweist auf einen unbekannten Schichtplan.");
            Add(m.ResourceGroups.All(g => g.Id != groupId), "Fehler", page, $"'{name}' gehört zu keiner Ressourcengruppe.");
            Add(skillIds.Except(known).Any(), "Fehler", page, $"'{name}' hat eine unbekannte Fähigkeit.");
            Add(skillIds.Count == 0, "Warnung", page, $"'{name}' hat keine Fähigkeiten.");
        }
        foreach (var p in m.ShiftPlans)
        {
            Add(p.ValidUntil < DateTimeOffset.UtcNow, "Warnung", "Schichtpläne", $"Der Schichtplan '{p.Name}' ist abgelaufen.");
            Add(p.ShiftEnd <= p.ShiftStart, "Fehler", "Schichtpläne", $"Der Schichtplan '{p.Name}' endet vor seinem Beginn.");
        }
        var resourceIds = m.Workers.Select(w => w.Id).Concat(m.WorkStations.Select(w => w.Id)).ToHashSet();
        foreach (var a in m.ResourceAbsences)
            Add(a.ResourceIds.Any(id => !resourceIds.Contains(id)), "Warnung", "Abwesenheiten", $"Die Abwesenheit '{a.Description}' betrifft eine unbekannte Ressource.");

        Add(results.Count == 0, "Info", "Konfiguration", "Keine Probleme gefunden.");
        return results;
    }

    public void SyncSalesOrders()
    {
        var start = DateTimeOffset.UtcNow;
        foreach (var c in Erp.Customers)
        {
            Customers.RemoveAll(x => x.CustomerId == c.CustomerId);
            Customers.Add(c);
        }
        foreach (var s in Erp.SalesOrders.Where(s => s.Status == "draft"))
        {
            var i = SalesOrders.FindIndex(x => x.ExtSalesOrderId == s.ExtSalesOrderId);
            var synced = s with { Id = i < 0 ? NextId() : SalesOrders[i].Id, ExistsInCustomerErp = true };
            if (i < 0)
                SalesOrders.Add(synced);
            else
                SalesOrders[i] = synced;
        }
        var now = DateTimeOffset.UtcNow;
        SyncState = SyncState with { LastUpdate = now, LastStart = start, LastFinish = now, State = "Finished" };
    }

    public bool DeleteAssembly(long id)
    {
        var orderIds = Orders.Where(o => o.AssemblyId == id).Select(o => o.Id).ToHashSet();
        var removed = Assemblies.RemoveAll(a => a.Id == id) > 0;
        Orders.RemoveAll(o => o.AssemblyId == id);
        Tasks.RemoveAll(t => t.AssemblyId == id);
        Images.RemoveAll(i => i.AssemblyId == id);
        PriceScales.RemoveAll(p => orderIds.Contains(p.OrderId));
        return removed;
    }

    public bool UpdateAssembly(long id, AssemblyUpdateDto update)
    {
        var i = Assemblies.FindIndex(a => a.Id == id);
        if (i < 0)
            return false;
        var old = Assemblies[i];
        Assemblies[i] = update.Assembly with
        {
            Id = id,
            SalesOrderId = old.SalesOrderId,
            ExtSalesOrderId = old.ExtSalesOrderId,
            ImportTime = old.ImportTime,
            Initialized = old.Initialized,
            ImportCorrelationId = old.ImportCorrelationId,
            ExecutionStatus = old.ExecutionStatus,
            VersionIncrement = old.VersionIncrement + 1,
        };
        Replace(Orders, update.Orders ?? [], o => o.Id, o => o.AssemblyId == id);
        Replace(Tasks, update.Tasks ?? [], t => t.Id, t => t.AssemblyId == id);
        return true;
    }

    private static void Replace<T>(List<T> list, IEnumerable<T> items, Func<T, long> key, Func<T, bool> belongs)
    {
        foreach (var item in items)
        {
            var i = list.FindIndex(x => belongs(x) && key(x) == key(item));
            if (i >= 0)
                list[i] = item;
        }
    }

    public int Export(string type, long assemblyId)
    {
        var a = Assemblies.FirstOrDefault(x => x.Id == assemblyId);
        if (a is null)
            return StatusCodes.Status404NotFound;
        var label = type.ToUpperInvariant();
        void Record(string state, string message) =>
            ExportStates.Add(new(a.Id, type, state, a.VersionIncrement, message, DateTimeOffset.UtcNow, a.ProjectName));

        if (!(type == "erp" ? TenantConfiguration.ErpExportEnabled : TenantConfiguration.CamExportEnabled))
        {
            Record("ExportFailed", $"Der {label}-Export ist in der Konfiguration deaktiviert.");
            return StatusCodes.Status403Forbidden;
        }
        if (a.OrderStatus is not ("Ready" or "Released"))
        {
            Record("ExportFailed", $"Die Baugruppe hat den Status {a.OrderStatus} und kann nicht exportiert werden.");
            return StatusCodes.Status409Conflict;
        }
        if (ExportStates.Any(e => e.AssemblyId == a.Id && e.Type == type && e.Version == a.VersionIncrement && e.State == "ExportFinished"))
            return StatusCodes.Status304NotModified;

        Record("ExportFinished", $"{label}-Export der Version {a.VersionIncrement} abgeschlossen.");
        ExportData[$"{a.Id}/{type}/{a.VersionIncrement}"] = JsonConvert.SerializeObject(
            new AssemblyContainerDto(a, Orders.Where(o => o.AssemblyId == a.Id).ToList(), Tasks.Where(t => t.AssemblyId == a.Id).ToList()),
            Formatting.None, Settings);
        return StatusCodes.Status200OK;
    }
}
