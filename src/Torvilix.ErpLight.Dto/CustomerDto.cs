/*
 * Positional record of a customer's identifiers and postal address fields, compared by value.
 */
namespace Torvilix.ErpLight.Dto;

public record CustomerDto(
    long CustomerId,
    string Number,
    string Name,
    string AdditionalInfo,
    string Address,
    string Country,
    string ZipCode,
    string City);
