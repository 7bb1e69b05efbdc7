/*
 * Carries a sales order for JSON exchange through Newtonsoft.Json, whose attributes bind each
 * snake_case key, such as customer_id, to its positional record property.
 */
namespace Torvilix.ErpLight.Dto;

using System;
using Newtonsoft.Json;

/// <summary>
/// OrderDate accepts JSON null, but Deadline is a non-nullable value type, so a null deadline fails
/// deserialization.
/// </summary>
public record SalesOrderDto(
    [property: JsonProperty("id")]
    long Id,

    [property: JsonProperty("customer_id")]
    long CustomerId,

    [property: JsonProperty("ext_sales_order_id")]
    string ExtSalesOrderId,

    [property: JsonProperty("type")]
    string Type,

    [property: JsonProperty("exists_in_customer_erp")]
    bool ExistsInCustomerErp,

    [property: JsonProperty("purchase_order_number")]
    string PurchaseOrderNumber,

    [property: JsonProperty("notes")]
    string Notes,

    [property: JsonProperty("deadline")]
    DateTimeOffset Deadline,

    [property: JsonProperty("order_date")]
    DateTimeOffset? OrderDate,

    [property: JsonProperty("status")]
    string Status);
