/*
 * Immutable positional record for a human skill linked to a skill group by id.
 */
namespace Torvilix.ErpLight.Dto;

public record HumanSkillDto(
    long Id,
    string Name,
    long SkillGroupId,
    bool Default,
    string ExternalId
);
