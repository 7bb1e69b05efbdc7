/*
 * Price figures for one scale value of an order; both amounts are optional.
 */
namespace Torvilix.ErpLight.Dto;

public record PriceScaleDto(long OrderId, int ScaleValue, double? ManufacturingCosts, double? SellingPrice);
