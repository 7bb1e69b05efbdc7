/*
 * Carries one order's named image as an immutable, value-compared record.
 */
namespace Torvilix.ErpLight.Dto
{
    public record OrderImageDto(
        long Id,
        long? SalesOrderId,
        long AssemblyId,
        long OrderId,
        string? ExtOrderId,
        string Name,
        string Image
    );
}
