/*
 * Builds an editable client-side view of an assembly with its orders and tasks from transfer
 * objects, tracks whether anything in that tree changed, and turns the edits back into an update
 * payload. FromDto builds the child order models by filtering tasks, price scales and images by
 * order id. It parses the status and priority strings with fallbacks and finds the customer
 * through the sales order. SubscribeDirty must be called after construction to route change
 * signals from tasks, orders and this model into Dirty, and Dispose releases those subscriptions.
 * ToUpdateDto flattens the non-virtual orders and their tasks into one payload.
 */
using Torvilix.Connectivity.Common.Helpers;
using Torvilix.Connectivity.Common.Timing;
using Torvilix.ErpLight.Dto;
using System.Reactive;
using System.Reactive.Subjects;

namespace Torvilix.ErpLight.Client.EditModels;

public sealed class AssemblyEditModel : IDisposable
{
    private readonly SubscriptionManager _subscriptionManager = new();
    /// <summary>
    /// Emits when Notes or Priority actually change. It only reaches Dirty once SubscribeDirty has
    /// subscribed, and a Subject does not replay, so signals sent before that are lost.
    /// </summary>
    private readonly Subject<Unit> _dirtySubject = new();
    private string _notes;
    private Torvilix.ErpLight.Client.EditModels.Priority _priority;

    public string Notes
    {
        get => _notes;
        set
        {
            // The equality guard means assigning the current value again sends no signal and does
            // not mark the model dirty.
            if (_notes == value)
                return;

            _notes = value;
            _dirtySubject.OnNext(Unit.Default);
        }
    }

    public Torvilix.ErpLight.Client.EditModels.Priority Priority
    {
        get => _priority;
        set
        {
            if (_priority == value)
                return;

            _priority = value;
            _dirtySubject.OnNext(Unit.Default);
        }
    }

    public required string Name { get; init; }
    public required string ProjectName { get; init; }
    public required string ImportCorrelationId { get; init; }
    public string? ExtSalesOrderId { get; private init; }
    public required string ExtPartId { get; init; }
    public required string ExtAssemblyId { get; init; }
    public string? CustomerName { get; private init; }
    public string? DrawingNumber { get; private init; }
    public string? RevisionNumber { get; private init; }
    public int Amount { get; private init; }
    public required OrderStatus OrderStatus { get; init; }
    public required DateTime Deadline { get; init; }
    public bool IsVirtual { get; private init; }
    public required string ExecutionStatus { get; init; }
    /// <summary>
    /// These private identifiers are only carried from FromDto to ToUpdateDto so the saved DTO
    /// keeps the same keys and import time.
    /// </summary>
    private long AssemblyId { get; init; }
    private long? SalesOrderId { get; init; }
    private DateTimeOffset ImportTime { get; init; }

    public List<OrderEditModel> Orders { get; private init; } = new();

    public bool Initialized { get; init; }
    public bool Dirty { get; private set; }

    public static AssemblyEditModel FromDto(AssemblyDto assembly, IEnumerable<OrderDto> orders, 
        List<PriceScaleDto> priceScales, List<OrderImageDto> images, List<TaskDto> tasks, List<HumanSkillDto> humanSkills, 
        List<MachineSkillDto> machineSkills, List<SkillGroupDto> skillGroups, List<WorkerDto> workers, List<WorkStationDto> workStations, List<SalesOrderDto> salesOrders, 
        List<CustomerDto> customers, bool dirtyOnLoad = false)
    {
        // Each order scans the full task, price scale and image lists for rows with its own id. An
        // order with no matching rows gets empty lists.
        var orderEditModels = orders.Select(order => OrderEditModel.FromDto(order,
                tasks.Where(task => task.OrderId == order.Id)
                    .Select(task => TaskEditModel.FromDto(task, humanSkills, machineSkills, skillGroups, workers, workStations)).ToList(),
                priceScales.Where(x => x.OrderId == order.Id).ToList(),
                images.Where(x => x.OrderId == order.Id).ToList()))
            .ToList();

        // Strings that TryParse cannot match fall back to NotStarted and Default. For example, an
        // unrecognised status "Foo" becomes OrderStatus.NotStarted instead of throwing.
        var orderStatusParsed = Enum.TryParse<OrderStatus>(assembly.OrderStatus, out var orderStatus);
        var priorityParsed = Enum.TryParse<Torvilix.ErpLight.Client.EditModels.Priority>(assembly.Priority, out var priority);

        // SingleOrDefault yields null when no sales order matches and throws if two or more share
        // the id.
        var salesOrder = salesOrders.SingleOrDefault(x => x.Id == assembly.SalesOrderId);
        // The not-null check stops a missing sales order, or one without a customer id, from
        // matching a customer whose CustomerId is null. In that case CustomerName stays null.
        var customer = customers.SingleOrDefault(c => c.CustomerId == salesOrder?.CustomerId && salesOrder?.CustomerId is not null);


        // Notes and Priority go through their setters here and emit, but nothing is subscribed
        // yet, so Dirty only reflects dirtyOnLoad. Deadline is turned into local time and
        // converted back with ToUtc on save.
        return new AssemblyEditModel
        {
            AssemblyId = assembly.Id,
            ExtAssemblyId = assembly.ExtAssemblyId,
            ExtPartId = assembly.ExtPartId,
            Name = assembly.Name,
            Amount = assembly.Amount,
            ExtSalesOrderId = assembly.ExtSalesOrderId,
            SalesOrderId = assembly.SalesOrderId,
            Notes = assembly.Notes,
            Deadline = assembly.Deadline.LocalDateTime,
            OrderStatus = orderStatusParsed ? orderStatus : OrderStatus.NotStarted,
            Priority = priorityParsed ? priority : Torvilix.ErpLight.Client.EditModels.Priority.Default,
            IsVirtual = assembly.IsVirtual,
            Orders = orderEditModels,
            ProjectName = assembly.ProjectName,
            DrawingNumber = assembly.DrawingNumber,
            RevisionNumber = assembly.RevisionNumber,
            ImportTime = assembly.ImportTime.TruncateToMilliseconds(),
            Initialized = assembly.Initialized,
            ImportCorrelationId = assembly.ImportCorrelationId,
            CustomerName = customer?.Name,
            Dirty = dirtyOnLoad,
            ExecutionStatus = assembly.ExecutionStatus
        };
    }

    /// <summary>
    /// Priority and OrderStatus are written as enum names, the same strings FromDto parses back.
    /// </summary>
    public AssemblyUpdateDto ToUpdateDto()
    {
        var assemblyDto = new AssemblyDto(
            AssemblyId,
            SalesOrderId,
            ExtSalesOrderId,
            ExtAssemblyId,
            Name,
            ProjectName,
            ExtPartId,
            DrawingNumber,
            RevisionNumber,
            Amount,
            Priority.ToString(),
            OrderStatus.ToString(),
            Deadline.ToUtc(),
            Notes,
            IsVirtual,
            ImportTime,
            1,
            Initialized,
            ImportCorrelationId,
            ExecutionStatus
        );

        var orderDtos = new List<OrderDto>();
        var taskDtos = new List<TaskDto>();

        // Each kept order's DTO is passed to its tasks so they are built against that order.
        // Virtual orders and all their tasks are left out of the payload.
        foreach (var orderEditModel in Orders.Where(x => !x.IsVirtual)) // don't save virtual orders
        {
            var orderDto = orderEditModel.ToDto(assemblyDto);
            orderDtos.Add(orderDto);
            taskDtos.AddRange(orderEditModel.Tasks.Select(taskEditModel => taskEditModel.ToDto(assemblyDto, orderDto)));
        }

        return new AssemblyUpdateDto(assemblyDto, orderDtos, taskDtos);
    }

    /// <summary>
    /// The subscriptions stay in place, so the next change after a reset sets Dirty again.
    /// </summary>
    public void ResetDirty()
    {
        Dirty = false;
    }

    /// <summary>
    /// Call this once after FromDto. Until then, edits to Notes, Priority, orders or tasks do not
    /// set Dirty.
    /// </summary>
    public void SubscribeDirty()
    {
        var taskSubscriptions = Orders.SelectMany(o => o.Tasks)
            .Select(t => t.DirtyStream.Subscribe(SetDirty));

        var orderSubscriptions = Orders.Select(o => o.DirtyStream.Subscribe(SetDirty));

        var thisSubscription = _dirtySubject.Subscribe(SetDirty);

        _subscriptionManager.AddSubscriptions(taskSubscriptions);
        _subscriptionManager.AddSubscriptions(orderSubscriptions);
        _subscriptionManager.AddSubscriptions(thisSubscription);
    }

    /// <summary>
    /// Releases the subscriptions made in SubscribeDirty, after which changes no longer reach
    /// Dirty.
    /// </summary>
    public void Dispose()
    {
        _subscriptionManager.Dispose();
    }

    /// <summary>
    /// The Unit value is ignored. Dirty only becomes true here and only returns to false through
    /// ResetDirty.
    /// </summary>
    private void SetDirty(Unit __)
    {
        Dirty = true;
    }
}
