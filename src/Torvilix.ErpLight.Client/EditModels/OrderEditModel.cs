/*
 * Wraps one order and its tasks for editing and exposes a change stream that the owning assembly
 * model subscribes to. FromDto sorts the tasks by Sequence and keeps the price scales and images.
 * ToDto rebuilds the order using ids, sales order and deadline taken from the assembly DTO passed
 * in.
 */
using Torvilix.Connectivity.Common.Timing;
using Torvilix.ErpLight.Dto;
using System.Reactive;
using System.Reactive.Subjects;

namespace Torvilix.ErpLight.Client.EditModels;

public class OrderEditModel
{
    /// <summary>
    /// Signals Notes changes through DirtyStream. Nothing listens until the assembly model
    /// subscribes, and earlier signals are not replayed.
    /// </summary>
    private readonly Subject<Unit> _dirtySubject = new();
    private string _notes;

    public IReadOnlyCollection<OrderImageDto> Images { get; private set; } = Array.Empty<OrderImageDto>();
    public IReadOnlyCollection<PriceScaleDto> PriceScales { get; private set; } = Array.Empty<PriceScaleDto>();
    public List<TaskEditModel> Tasks { get; private init; } = new();

    /// <summary>
    /// The private constructor forces creation through FromDto.
    /// </summary>
    private OrderEditModel() {}

    public string Notes
    {
        get => _notes;
        set
        {
            // Assigning the same text again does not emit, so it does not mark anything dirty.
            if (_notes == value)
                return;

            _notes = value;
            _dirtySubject.OnNext(Unit.Default);
        }
    }

    public string? NotesPreview
    {
        // Text longer than 20 characters is cut and marked with an ellipsis. For example, a
        // 25-character note becomes its first 20 characters plus "...", 23 in total. Notes of 20
        // or fewer characters are returned as is, and null stays null because null?.Length > 20 is
        // false.
        get => (Notes?.Length > 20) ? Notes[..20] + "..." : Notes;
    }

    public IObservable<Unit> DirtyStream => _dirtySubject;

    public required string ExtPartId { get; init; }
    public required string? AuxPartId { get; init; }
    public required string? PartType { get; init; }
    public string? ExtendedMaterialId { get; private init; }
    public required string Name { get; init; }
    public required string DrawingNumber { get; init; }
    public required string RevisionNumber { get; init; }
    public required string ExtOrderId { get; init; }
    public required int Amount { get; init; }
    public required double? Weight { get; init; }
    public required string Dimensions { get; init; }
    public required string MaterialId { get; init; }
    public bool IsAssembly { get; private init; }
    public bool IsVirtual { get; private init; }
    private string ExtNextOrderId { get; init; }
    private long OrderId { get; init; }
    private long? NextOrderId { get; init; }

    /// <summary>
    /// Notes is assigned in the initializer and emits, but no subscriber exists yet. Images are
    /// kept as the list passed in, while price scales are copied.
    /// </summary>
    public static OrderEditModel FromDto(OrderDto order, List<TaskEditModel> tasks, 
        IEnumerable<PriceScaleDto> priceScales, List<OrderImageDto> images)
    {
        return new OrderEditModel
        {
            Name = order.Name,
            DrawingNumber = order.DrawingNumber,
            RevisionNumber = order.Revision,
            ExtPartId = order.PartId,
            ExtNextOrderId = order.ExtNextOrderId,
            ExtOrderId = order.ExtOrderId,
            NextOrderId = order.NextOrderId,
            Tasks = [.. tasks.OrderBy(x => x.Sequence)],
            Amount = order.Amount,
            Weight = order.Weight,
            Dimensions = order.Dimensions,
            Images = images,
            MaterialId = order.MaterialId,
            ExtendedMaterialId = order.ExtendedMaterialId,
            PriceScales = [.. priceScales],
            Notes = order.Notes,
            OrderId = order.Id,
            AuxPartId = order.AuxPartId,
            PartType = order.PartType,
            IsAssembly = order.IsAssembly,
            IsVirtual = order.IsVirtual
        };
    }

    /// <summary>
    /// Sales order id, assembly ids and deadline come from the assembly DTO rather than this model,
    /// so every order saves with its assembly's deadline.
    /// </summary>
    public OrderDto ToDto(AssemblyDto assembly)
    {
        return new OrderDto(
            OrderId,
            assembly.SalesOrderId,
            assembly.Id,
            NextOrderId,
            assembly.ExtAssemblyId,
            ExtOrderId,
            ExtNextOrderId,
            ExtOrderId,
            Name,
            Amount,
            Weight,
            Dimensions,
            ExtPartId,
            AuxPartId,
            PartType,
            DrawingNumber,
            RevisionNumber,
            assembly.Deadline,
            0,
            Notes,
            MaterialId,
            ExtendedMaterialId,
            IsAssembly,
            IsVirtual,
            1
        );
    }
}
