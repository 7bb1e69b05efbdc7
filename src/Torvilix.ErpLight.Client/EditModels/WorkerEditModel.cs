/*
 * Holds the editable state of a worker form and converts it to and from WorkerDto. Skill and shift
 * plan ids are kept as strings for selection controls and parsed back to long in ToDto. Id and
 * CostRate can only be set by FromDto, so ToDto sends them back unchanged.
 */
using Torvilix.ErpLight.Client.EditModels.Base;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Client.EditModels;

public class WorkerEditModel : EditModelBase<WorkerDto>
{
    /// <summary>
    /// Stays -1 for a worker not built by FromDto.
    /// </summary>
    private long Id { get; init; } = -1;

    public string FirstName { get; set; }
    public string LastName { get; set; }

    private double CostRate { get; init; }
    public bool External { get; set; }
    public string ExternalId { get; set; }

    public string? KeycloakId { get; set; }
    public bool Default { get; private set; }
    
    /// <summary>
    /// Changing the default flag also empties the selected skills.
    /// </summary>
    public void SetDefault(bool value)
    {
        SkillIds = [];
        Default = value;
    }
    
    public IEnumerable<string> SkillIds { get; set; } = [];
    public IEnumerable<string> ShiftPlanIds { get; set; } = [];

    /// <summary>
    /// Stays -1 until a group is loaded or chosen.
    /// </summary>
    public long ResourceGroupId { get; set; } = -1;
    

    public static WorkerEditModel FromDto(WorkerDto worker) =>
        new WorkerEditModel
        {
            Id = worker.Id,
            FirstName = worker.FirstName,
            LastName = worker.LastName,
            CostRate = worker.CostRate,
            External = worker.External,
            SkillIds = worker.SkillIds.Select(id => id.ToString()),
            ShiftPlanIds = worker.ShiftPlanIds.Select(id => id.ToString()),
            ResourceGroupId = worker.ResourceGroupId,
            ExternalId = worker.ExternalId,
            Default = worker.Default,
            KeycloakId = worker.KeycloakId
        };

    public override WorkerDto ToDto()
    {
        // Only FirstName is required, so LastName may be empty; at least one skill and one shift
        // plan are also needed, or a plain Exception is thrown.
        if (string.IsNullOrEmpty(FirstName) ||
            !SkillIds.Any() ||
            !ShiftPlanIds.Any())
        {
            throw new Exception("invalid data");
        }

        // Capacity is always sent as 1 for workers, and long.Parse throws on any id string that is
        // not numeric.
        return new WorkerDto(
            Id,
            FirstName,
            LastName,
            SkillIds.Select(long.Parse).ToList(),
            ShiftPlanIds.Select(long.Parse).ToList(),
            ResourceGroupId,
            CostRate,
            External,
            Default,
            Capacity: 1,
            ExternalId,
            KeycloakId);
    }
}
