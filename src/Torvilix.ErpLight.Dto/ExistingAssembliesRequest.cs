/*
 * Carries the same data as ExecuteImportDto, with a customer identifier instead of the overwrite
 * flag.
 */
namespace Torvilix.ErpLight.Dto;

public record ExistingAssembliesRequest(
    long ImportId, 
    SalesOrderDto SalesOrder, 
    string OrderStatus, 
    long CustomerId, 
    DateTimeOffset Deadline);
