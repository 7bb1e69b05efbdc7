/*
 * Bundles an import identifier, sales order, status, deadline and overwrite flag.
 */
namespace Torvilix.ErpLight.Dto;

public record ExecuteImportDto(
    long ImportId,
    SalesOrderDto SalesOrder, 
    string OrderStatus, 
    DateTimeOffset Deadline, 
    bool Overwrite);
