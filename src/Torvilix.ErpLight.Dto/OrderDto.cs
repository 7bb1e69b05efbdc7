/*
 * Carries one order between layers as an immutable positional record, pairing numeric ids with
 * optional string external ids.
 */
using System;

namespace Torvilix.ErpLight.Dto
{
    /// <summary>
    /// Equality compares every member by value; nullable members may be absent, while Deadline
    /// keeps its offset from UTC.
    /// </summary>
    public record OrderDto(
        long Id,
        long? SalesOrderId,
        long AssemblyId,
        long? NextOrderId,
        string? ExtAssemblyId,
        string? ExtOrderId,
        string? ExtNextOrderId,
        string? ExtOrderNumber,
        string Name,
        int Amount,
        double? Weight,
        string? Dimensions,
        string PartId,
        string? AuxPartId,
        string? PartType,
        string? DrawingNumber,
        string? Revision,
        DateTimeOffset Deadline,
        double? PenaltyCost,
        string? Notes,
        string? MaterialId,
        string? ExtendedMaterialId,
        bool IsAssembly,
        bool IsVirtual,
        int VersionIncrement
    );
}
