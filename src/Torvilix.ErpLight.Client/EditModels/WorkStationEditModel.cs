/*
 * Holds the editable state of a workstation form and converts it to and from WorkStationDto.
 * FromDto turns skill and shift plan ids into strings for selection controls, and ToDto checks the
 * input and parses them back to long. While External is set, Capacity is held at -1 and the
 * previous value is kept for when External is cleared.
 */
using Torvilix.ErpLight.Client.EditModels.Base;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Client.EditModels;

public class WorkStationEditModel : EditModelBase<WorkStationDto>
{
    /// <summary>
    /// Value restored by SetExternal(false). It starts at 1, so a station loaded as external
    /// (Capacity -1) gets capacity 1 when External is switched off.
    /// </summary>
    private double _capacityBackup = 1;

    /// <summary>
    /// Stays -1 for a station not built by FromDto; only FromDto can set it.
    /// </summary>
    private long Id { get; init; } = -1;

    public string Name { get; set; }
    public long ResourceGroupId { get; set; }
    public string ExternalId { get; set; }

    public bool External { get; private set; } = false;

    public double Capacity { get; private set; }

    public bool Default { get; private set; }

    public string CapacityString
    {
        get
        {
            if (External)
                return string.Empty;

            // Prints at most two decimals, e.g. 2.5 gives "2.5" and 3 gives "3".
            return Capacity.ToString("0.##");
        }
    }

    public void SetCapacity(double capacity)
    {
        // Keeps two decimals, e.g. 1.234 becomes 1.23.
        Capacity = double.Round(capacity, 2);
    }

    public void SetExternal(bool value)
    {
        if (value)
        {
            // Saves the current capacity before replacing it with the -1 used for external
            // stations.
            _capacityBackup = Capacity;
            Capacity = -1;
        }
        else
        {
            Capacity = _capacityBackup;
        }

        External = value;
    }
    
    public void SetDefault(bool value)
    {
        // Changing the default flag also empties the selected skills.
        SkillIds = [];
        Default = value;
    }

    public IEnumerable<string> SkillIds { get; set; } = [];
    public IEnumerable<string> ShiftPlanIds { get; set; } = [];


    public static WorkStationEditModel FromDto(WorkStationDto workStation) =>
        new WorkStationEditModel()
        {
            Id = workStation.Id,
            Name = workStation.Name,
            Default = workStation.Default,
            SkillIds = workStation.SkillIds.Select(id => id.ToString()),
            ShiftPlanIds = workStation.ShiftPlanIds.Select(id => id.ToString()),
            ResourceGroupId = workStation.ResourceGroupId,
            External = workStation.External,
            ExternalId = workStation.ExternalId,
            Capacity = workStation.External ? -1 : workStation.Capacity
        };

    public override WorkStationDto ToDto()
    {
        // A name, at least one skill and at least one shift plan are required; otherwise a plain
        // Exception is thrown, which callers must catch.
        if (string.IsNullOrEmpty(Name) ||
            !SkillIds.Any() ||
            !ShiftPlanIds.Any())
        {
            throw new Exception("invalid data");
        }

        // long.Parse throws FormatException if any selected id string is not numeric.
        return new WorkStationDto(
            Id,
            Name,
            SkillIds.Select(long.Parse).ToList(),
            ShiftPlanIds.Select(long.Parse).ToList(),
            ResourceGroupId,
            External,
            Default,
            External ? -1 : Capacity,
            ExternalId);
    }
}
