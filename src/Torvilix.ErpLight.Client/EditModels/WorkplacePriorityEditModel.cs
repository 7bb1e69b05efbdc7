/*
 * Wraps a SkillResourceMapDto for a workplace priority form; only Priority is settable, and every
 * other value passes from FromDto to ToDto unchanged.
 */
using Torvilix.ErpLight.Client.EditModels.Base;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Client.EditModels;

public class WorkplacePriorityEditModel : EditModelBase<SkillResourceMapDto>
{
    /// <summary>
    /// Private, so the mapping id can come only from FromDto.
    /// </summary>
    private long Id { get; init; }
    public long SkillId { get; init; }

    public long ResourceId { get; init; }
    public int Priority { get; set; }
    
    public string ResourceName { get; init; }
    public string SkillName { get; init; }

    public static WorkplacePriorityEditModel FromDto(SkillResourceMapDto skillResourceMap) =>
        new WorkplacePriorityEditModel()
        {
            Id = skillResourceMap.Id,
            SkillId = skillResourceMap.SkillId,
            ResourceId = skillResourceMap.ResourceId,
            Priority = skillResourceMap.Priority,
            ResourceName = skillResourceMap.ResourceName,
            SkillName = skillResourceMap.SkillName
        };

    /// <summary>
    /// Positional arguments must match the SkillResourceMapDto constructor order.
    /// </summary>
    public override SkillResourceMapDto ToDto() =>
        new(Id, SkillId, ResourceId, Priority, ResourceName, SkillName);
}
