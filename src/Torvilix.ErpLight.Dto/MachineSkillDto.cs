/*
 * Positional value record; MachineSkillMode is a plain string, not checked against a fixed set.
 */
namespace Torvilix.ErpLight.Dto
{
    public record MachineSkillDto(
        long Id
         , string Name
         , long SkillGroupId
         , bool Default
         , string ExternalId
         , string MachineSkillMode);
}
