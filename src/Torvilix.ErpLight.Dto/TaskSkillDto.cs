/*
 * Immutable record of one skill a task requires, with its rank.
 */
namespace Torvilix.ErpLight.Dto;

public record TaskSkillDto(
    long SkillId,
    string ResourceType,
    string TaskSegment,
    int Rank
);
