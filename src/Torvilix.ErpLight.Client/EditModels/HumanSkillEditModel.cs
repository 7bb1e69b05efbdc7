/*
 * Copies human skill DTO fields into an editable model and back. ToDto rejects a missing name or a
 * skill group id of -1.
 */
using Torvilix.Connectivity.Common.Timing;
using Torvilix.ErpLight.Client.EditModels.Base;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Client.EditModels;

public class HumanSkillEditModel : EditModelBase<HumanSkillDto>
{
    private long Id { get; init; } = -1;
    public string? Name { get; set; }
    public long SkillGroupId { get; set; }
    public string? ExternalId { get; set; }
    public bool Default { get; private set; }

    /// <summary>
    /// SkillGroupId is reset to -1 whatever the value passed, so ToDto throws until a group is
    /// assigned again.
    /// </summary>
    public void SetDefault(bool value)
    {
        SkillGroupId = -1;
        Default = value;
    }

    public static HumanSkillEditModel FromDto(HumanSkillDto humanSkill)
    {
        return new HumanSkillEditModel
        {
            Id = humanSkill.Id,
            Name = humanSkill.Name,
            Default = humanSkill.Default,
            SkillGroupId = humanSkill.SkillGroupId,
            ExternalId = humanSkill.ExternalId
        };
    }

    public override HumanSkillDto ToDto()
    {
        // The value -1 is the same one SetDefault writes, so a skill left in that state cannot be
        // saved.
        if (Name == null || SkillGroupId == -1)
        {
            throw new Exception("invalid data");
        }

        return new HumanSkillDto(Id, Name, SkillGroupId, Default, ExternalId);
    }
}
