/*
 * Immutable record describing a named grouping criteria template; every property is required, so
 * object initializers must set all six.
 */
namespace Torvilix.ErpLight.Dto;

public record GroupingCriteriaTemplateDto
{
    public required long Id { get; init; }
    public required string Name { get; init; }
    public required string Source { get; init; }
    public required string ObjectType { get; init; }
    public required string ProcessType { get; init; }
    public required string Weight { get; init; }
}
