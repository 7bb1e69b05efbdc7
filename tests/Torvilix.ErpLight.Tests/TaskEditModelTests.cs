/*
 * Builds a TaskEditModel from a TaskDto and fixed catalog lists (skill groups, human and machine
 * skills, one worker, one station). It checks which skills are offered, how aux workers are built
 * from the ranked task skills and then edited, and what ToDto writes back. The static data is
 * internal so other test classes can reuse it. The Collection attribute puts these tests in the
 * xUnit collection named after TaskEditModel, so they do not run in parallel with other tests in
 * that collection.
 */
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Tests;

[Collection(nameof(TaskEditModel))]
public class TaskEditModelTests
{
    internal static readonly List<SkillGroupDto> Groups =
    [
        new(1, "Laserschneiden", "Laser;Stanzen", false, false, [], false),
        new(2, "Schweissen", "Schweissen", false, false, [], false),
        new(3, "Allgemein", "", true, false, [], false),
    ];

    internal static readonly List<HumanSkillDto> HumanSkills =
    [
        new(10, "Laser Profi", 1, false, ""),
        new(11, "Schweisser", 2, false, ""),
        new(12, "Helfer", 3, true, ""),
        new(13, "Laser Neuling", 1, false, ""),
    ];

    internal static readonly List<MachineSkillDto> MachineSkills = [new(20, "Laser 1", 1, false, "", "manual"), new(21, "Roboter", 2, false, "", "manual")];
    internal static readonly List<WorkerDto> Workers = [new(1, "Anna", "Muster", [10, 11, 12], [1], 1, 0, false, false, 1, null, "")];
    internal static readonly List<WorkStationDto> Stations = [new(2, "Laser", [20, 21], [1], 1, false, false, 1, null)];

    internal static TaskDto NewTask(long orderId, params TaskSkillDto[] skills) =>
        new(9, 5, 1, orderId, "O-3", "T-9", "Stanzen", "Fertigung", "Laserschneiden", true, 1, 2, false, "WarmStart",
            TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(30), TimeSpan.Zero,
            DateTimeOffset.Parse("2024-05-01T08:00:00Z"), DateTimeOffset.Parse("2024-05-01T09:00:00Z"), "notiz", "agg", 1.5, 1, skills);

    /// <summary>
    /// The rank 0 rows are the main human and workplace skills, and ranks 1 and 2 become aux
    /// workers. Skill 99 is in none of the catalog lists.
    /// </summary>
    private static readonly TaskSkillDto[] Skills =
    [
        new(10, "human", "full", 0),
        new(20, "workplace", "full", 0),
        new(11, "human", "setup", 1),
        new(99, "human", "runtime", 2),
    ];

    private static TaskEditModel Model(TaskDto task) =>
        TaskEditModel.FromDto(task, HumanSkills, MachineSkills, Groups, Workers, Stations);

    [Fact]
    public void OffersAssignedSkillsOfTheTaskType()
    {
        var task = Model(NewTask(3, Skills));
        // The test expects 10 and 12 but not 11 or 13. Skill 13 is missing from the only worker's
        // skill list, skill 11 is in group 2 while the task's operation is Laserschneiden (group
        // 1), and skill 12 is in group 3.
        Assert.Equal([10L, 12L], task.WorkerSkills.Select(s => s.SkillId));
        Assert.Equal([20L], task.WorkplaceSkills.Select(s => s.SkillId));
        Assert.Equal([10L, 11L, 12L], task.PossibleAuxWorkerSkillSelection.Select(s => s.SkillId));
        Assert.Equal((10L, 20L), (task.HumanSkillId, task.MachineSkillId));
        Assert.Equal("Laserschneiden", task.Operation?.Name);
    }

    [Fact]
    public void AuxWorkersComeFromRankedSkills()
    {
        var task = Model(NewTask(3, Skills));
        // The rank 2 aux worker has no Skill because 99 is not in the catalog, and the tuple shows
        // that as -1.
        Assert.Equal([(11L, "setup", 1), (-1L, "runtime", 2)], task.AuxWorkers.Select(a => (a.Skill?.SkillId ?? -1, a.TaskSegment.Option, a.Rank)));

        task.OnAddAuxWorker();
        // The added aux worker takes the first offered skill, the first segment and rank 3, after
        // the existing ranks 1 and 2.
        Assert.Equal(new TaskEditModel.AuxWorkerEditModel { Skill = new(10, "Laser Profi"), TaskSegment = TaskEditModel.TaskSegmentsDe[0], Rank = 3 }, task.AuxWorkers[^1]);

        var first = task.AuxWorkers[0];
        task.OnRemoveAuxWorker(first);
        Assert.DoesNotContain(first, task.AuxWorkers);
        task.OnAddAuxWorker();
        // After rank 1 is removed, two aux workers with ranks 2 and 3 remain. Adding another must
        // still give a distinct rank, so reusing count plus one (3) would fail this check.
        Assert.Equal(task.AuxWorkers.Count, task.AuxWorkers.Select(a => a.Rank).Distinct().Count());

        task.OnSetActive(false);
        Assert.Empty(task.AuxWorkers);
    }

    [Fact]
    public void ToDtoWritesMainAndAuxSkills()
    {
        var task = Model(NewTask(3, Skills));
        task.HumanSkillId = 12;
        var assembly = AssemblyEditModelTests.Assembly;
        var dto = task.ToDto(assembly, AssemblyEditModelTests.Order(3, false));
        // The main human skill is now 12 at rank 0. The workplace skill and the setup aux skill
        // are kept, and the runtime aux row with unknown skill 99 is dropped.
        TaskSkillDto[] expected = [new(12, "human", "full", 0), Skills[1], Skills[2]];
        Assert.Equal(expected, dto.Skills);
        Assert.Equal(("Stanzen", "Laserschneiden", assembly.SalesOrderId, 3L), (dto.ExtTypeName, dto.Name, dto.SalesOrderId, dto.OrderId));
    }
}
