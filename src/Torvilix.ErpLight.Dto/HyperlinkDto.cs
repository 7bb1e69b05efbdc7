/*
 * Immutable positional record for a hyperlink; only Id and AssemblyId are non-nullable, so every
 * other reference or identifier may be absent.
 */
namespace Torvilix.ErpLight.Dto;

public record HyperlinkDto(
    long Id,
    long? SalesOrderId,
    long AssemblyId,
    long? OrderId,
    long? TaskId,
    string? ExtPartId,
    string?  Url,
    string? FileType,
    string? ExtAssemblyId,
    string? HyperlinkType,
    string?  Description,
    string?  ExtOrderId,
    string?  ExtTaskId
);
