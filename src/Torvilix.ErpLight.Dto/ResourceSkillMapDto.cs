namespace Torvilix.ErpLight.Dto;

/// <summary>
/// Record equality compares all four members, Default included.
/// </summary>
public record ResourceSkillMapDto(long SkillId, string SkillName, string ExtType, bool Default);
