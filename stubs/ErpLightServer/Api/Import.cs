// Stand-in for the ERP Light backend: the calculation tools' imports (the stand-in's own format, see README.md) and their assemblies.
using Newtonsoft.Json;
using Torvilix.ErpLight.Dto;

namespace ErpLightServer.Api;

public sealed record ImportTask(string Type, string? Name, TimeSpan SetupTime, TimeSpan RunTime);

public sealed record ImportPriceScale(int Scale, double? ManufacturingCosts, double? SellingPrice);

public sealed record ImportPart(
    string PartId, string Name, int Amount, string? DrawingNumber, string? Revision, string? Material, double? Weight,
    string? Dimensions, string? Notes, List<ImportTask>? Tasks, List<ImportPriceScale>? PriceScales, string? Image);

public sealed record ImportFile(string Type, string Name, string? CorrelationId, string? OptimizerDmsLinks, ImportPart Assembly, List<ImportPart>? Parts);

public sealed partial class Store
{
    public static ImportFile? ParseImport(string json)
    {
        try
        {
            var file = JsonConvert.DeserializeObject<ImportFile>(json, Settings);
            return file is { Type: "Wsi4" or "ZeroAdmin", Name.Length: > 0, Assembly: not null }
                   && (file.Parts ?? []).Prepend(file.Assembly).All(p =>
                       p is { PartId.Length: > 0, Name.Length: > 0, Amount: > 0 } && (p.Tasks ?? []).All(t => t is { Type.Length: > 0 }))
                ? file
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public JobCalculationImportDto AddImport(ImportFile file, string json, long id, bool archived = false)
    {
        var import = new JobCalculationImportDto(id, file.Name, file.CorrelationId ?? Guid.NewGuid().ToString(), file.Type,
            DateTimeOffset.UtcNow, json, archived, file.OptimizerDmsLinks ?? string.Empty);
        Imports.Add(import);
        return import;
    }

    private static AssemblyDto Head(JobCalculationImportDto import, ImportFile file, SalesOrderDto? salesOrder, string status, DateTimeOffset deadline, long id) =>
        new(id, salesOrder?.Id > 0 ? salesOrder.Id : null, salesOrder?.ExtSalesOrderId!, file.Assembly.PartId, file.Assembly.Name, file.Name,
            file.Assembly.PartId, file.Assembly.DrawingNumber ?? string.Empty, file.Assembly.Revision ?? string.Empty, file.Assembly.Amount, "Default", status, deadline,
            file.Assembly.Notes ?? string.Empty, false, DateTimeOffset.UtcNow, 1, true, import.CorrelationId, "Offen");

    public ExistingAssembliesInfoDto? Existing(ExistingAssembliesRequest request)
    {
        var import = Imports.FirstOrDefault(i => i.Id == request.ImportId);
        var file = import is null ? null : ParseImport(import.JsonData);
        if (file is null)
            return null;

        var a = Head(import!, file, request.SalesOrder, request.OrderStatus, request.Deadline, 0);
        var ext = request.SalesOrder?.ExtSalesOrderId;
        AssemblyDto[] Same(Func<AssemblyDto, bool> match) => Assemblies.Where(x => x.Initialized).Where(match).ToArray();
        return new([a],
            Same(x => ext is not null && x.ExtSalesOrderId == ext),
            Same(x => SalesOrders.FirstOrDefault(s => s.Id == x.SalesOrderId)?.CustomerId == request.CustomerId),
            Same(x => x.ProjectName == a.ProjectName),
            Same(x => x.ExtPartId == a.ExtPartId),
            Same(x => x.ExtPartId == a.ExtPartId && x.RevisionNumber == a.RevisionNumber));
    }

    public (long? Id, ApiError? Error) Import(ExecuteImportDto request)
    {
        static (long?, ApiError?) Fail(string message) => (null, new ApiError(message));

        var import = Imports.FirstOrDefault(i => i.Id == request.ImportId);
        if (import is null)
            return Fail($"Der Import {request.ImportId} existiert nicht.");
        var file = ParseImport(import.JsonData);
        if (file is null)
            return Fail($"Die Daten des Imports '{import.Name}' sind ungültig.");
        if (!OrderStatuses.Contains(request.OrderStatus))
            return Fail($"Unbekannter Auftragsstatus '{request.OrderStatus}'.");
        var existing = Assemblies.FirstOrDefault(a => a.ImportCorrelationId == import.CorrelationId);
        if (existing is not null && !request.Overwrite)
            return Fail($"Der Import '{import.Name}' wurde bereits als Baugruppe übernommen.");

        var salesOrder = request.SalesOrder;
        if (salesOrder is not null)
        {
            if (Customers.All(c => c.CustomerId != salesOrder.CustomerId))
                return Fail($"Der Kunde {salesOrder.CustomerId} existiert nicht.");
            var stored = salesOrder.Id > 0
                ? SalesOrders.FirstOrDefault(s => s.Id == salesOrder.Id)
                : SalesOrders.FirstOrDefault(s => s.ExtSalesOrderId == salesOrder.ExtSalesOrderId && s.CustomerId == salesOrder.CustomerId);
            if (stored is null && salesOrder.Id > 0)
                return Fail($"Der Verkaufsauftrag {salesOrder.Id} existiert nicht.");
            if (stored is null && !TenantConfiguration.SalesOrderCreationEnabled)
                return Fail("Das Erstellen von Verkaufsaufträgen ist deaktiviert.");
            if (stored is null)
            {
                stored = salesOrder with { Id = NextId() };
                SalesOrders.Add(stored);
            }
            salesOrder = stored;
        }

        if (existing is not null)
            DeleteAssembly(existing.Id);

        var deadline = request.Deadline;
        var assembly = Head(import, file, salesOrder, request.OrderStatus, deadline, NextId());
        Assemblies.Add(assembly);
        var workerSkills = Master.Workers.SelectMany(w => w.SkillIds).ToHashSet();
        var stationSkills = Master.WorkStations.SelectMany(w => w.SkillIds).ToHashSet();
        var rootId = NextId();
        var parts = (file.Parts ?? []).Select(p => (p, id: NextId(), next: (long?)rootId)).Prepend((file.Assembly, rootId, null)).ToList();
        foreach (var (part, orderId, next) in parts)
        {
            var ext = $"{import.CorrelationId}-{part.PartId}";
            Orders.Add(new OrderDto(orderId, assembly.SalesOrderId, assembly.Id, next, assembly.ExtAssemblyId, ext,
                next is null ? null : $"{import.CorrelationId}-{file.Assembly.PartId}", ext, part.Name, part.Amount, part.Weight, part.Dimensions,
                part.PartId, null, next is null ? "assembly" : "part", part.DrawingNumber, part.Revision, deadline, null, part.Notes,
                part.Material, null, next is null, false, 1));
            PriceScales.AddRange((part.PriceScales ?? []).Select(s => new PriceScaleDto(orderId, s.Scale, s.ManufacturingCosts, s.SellingPrice)));
            if (!string.IsNullOrEmpty(part.Image))
                Images.Add(new OrderImageDto(NextId(), assembly.SalesOrderId, assembly.Id, orderId, ext, part.Name, part.Image));

            var sequence = 0;
            foreach (var task in part.Tasks ?? [])
            {
                sequence += 10;
                var group = Master.SkillGroups.FirstOrDefault(g => g.ExtTypeName is not null && g.ExtTypeName.Contains(task.Type));
                var duration = task.SetupTime + task.RunTime * part.Amount;
                Tasks.Add(new TaskDto(NextId(), assembly.SalesOrderId, assembly.Id, orderId, ext, $"{ext}-{sequence}", task.Type, task.Type,
                    task.Name ?? group?.Name ?? task.Type, !(group?.DisabledByDefault ?? false), sequence, part.Amount, false, "WarmStart",
                    TimeSpan.Zero, task.SetupTime, task.RunTime, TimeSpan.Zero, deadline - duration, deadline, string.Empty, null!, null, 1,
                    [
                        new(PickSkill(Master.HumanSkills.Select(s => (s.Id, s.Name, s.SkillGroupId)), workerSkills, task.Type), "human", "full", 0),
                        new(PickSkill(Master.MachineSkills.Select(s => (s.Id, s.Name, s.SkillGroupId)), stationSkills, task.Type), "workplace", "full", 0),
                    ]));
            }
        }

        Imports[Imports.IndexOf(import)] = import with { Archived = true };
        return (assembly.Id, null);
    }

    private long PickSkill(IEnumerable<(long Id, string Name, long GroupId)> skills, HashSet<long> held, string type) => skills
        .Select(s => (s, group: Master.SkillGroups.FirstOrDefault(g => g.Id == s.GroupId)))
        .Where(x => x.group is not null && held.Contains(x.s.Id)
                    && (x.group.Default || (x.group.ExtTypeName ?? string.Empty).Split(';').Contains(type, StringComparer.OrdinalIgnoreCase)))
        .OrderBy(x => x.group!.Default).ThenBy(x => x.s.Name)
        .Select(x => x.s.Id)
        .DefaultIfEmpty(-1)
        .First();
}
