namespace Torvilix.ErpLight.Dto;

/// <summary>
/// Record equality compares Id and Name, not Id alone.
/// </summary>
public record ResourceGroupDto(long Id, string Name);
