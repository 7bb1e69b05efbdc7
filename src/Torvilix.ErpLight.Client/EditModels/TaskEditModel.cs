/*
 * Holds one task of an order as an editable client-side model, built from a TaskDto by FromDto and
 * turned back into a TaskDto by ToDto. FromDto picks out the main human and workplace skill (rank
 * 0), the auxiliary workers (rank above 0) and the skill lists that can be chosen from. The
 * setters, OnSetActive and the aux-worker methods push a signal on one static subject when a value
 * really changes. Every instance and every nested aux worker shares that subject, so DirtyStream
 * reports edits from all of them.
 */
using Torvilix.Connectivity.Common.Timing;
using Torvilix.ErpLight.Client.Services.Extensions;
using Torvilix.ErpLight.Dto;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Subjects;

namespace Torvilix.ErpLight.Client.EditModels;

[DebuggerDisplay("Process: {ExtTypeName}; Amount: {Amount};")]
public class TaskEditModel
{
  /// <summary>
  /// Static, so one stream is shared by all TaskEditModel and AuxWorkerEditModel instances, and a
  /// subscriber cannot tell which task changed.
  /// </summary>
  private static readonly Subject<Unit> _dirtySubject = new();

  public IObservable<Unit> DirtyStream => _dirtySubject;

  private long _humanSkillId;

  public long HumanSkillId
  {
    get => _humanSkillId;
    set
    {
      // The equality check means assigning the same value again raises no dirty signal. Object
      // initializers run this setter too, so FromDto can already signal while it builds the model.
      if (_humanSkillId == value)
        return;

      _humanSkillId = value;

      _dirtySubject.OnNext(Unit.Default);
    }
  }

  private long _machineSkillId;

  public long MachineSkillId
  {
    get => _machineSkillId;
    set
    {
      if (_machineSkillId == value)
        return;

      _machineSkillId = value;

      _dirtySubject.OnNext(Unit.Default);
    }
  }

  private string? _notes;

  public string? Notes
  {
    get => _notes;
    set
    {
      if (_notes == value)
        return;

      _notes = value;

      _dirtySubject.OnNext(Unit.Default);
    }
  }

  /// <summary>
  /// Changed only through OnSetActive outside construction, so that deactivation also drops the aux
  /// workers.
  /// </summary>
  public bool Active { get; private set; }

  public List<AuxWorkerEditModel> AuxWorkers { get; private init; } = [];

  public IEnumerable<ResourceSkillMapDto> WorkerSkills { get; private init; } = [];

  public IEnumerable<Skill> PossibleAuxWorkerSkillSelection { get; private init; } = [];

  public IEnumerable<ResourceSkillMapDto> WorkplaceSkills { get; private init; } = [];

  public int Sequence { get; private init; }

  public string ExtTypeName { get; private init; } = null!;

  public string ProcessType { get; private init; } = null!;

  public int Amount { get; private init; }

  public SkillGroupDto? Operation { get; private init; }

  public TimeSpan SetupTime { get; private init; }

  public TimeSpan RunTime { get; private init; }

  private string ExtTaskId { get; init; } = null!;

  private bool IsFixed { get; init; }

  private DateTime? StartTimePlanned { get; init; }

  private DateTime? EndTimePlanned { get; init; }

  private TimeSpan? MoveTime { get; init; }

  private TimeSpan? WaitTime { get; init; }

  private string? AggregateId { get; init; }

  private double? AdditionalCosts { get; init; }

  private long TaskId { get; init; }

  /// <summary>
  /// Private, so instances come only from FromDto.
  /// </summary>
  private TaskEditModel()
  {
  }

  public void OnSetActive(bool active)
  {
    if (Active == active)
      return;

    // When active is false, the aux workers are cleared below. Only one dirty signal is raised for
    // the whole change.
    Active = active is true;

    _dirtySubject.OnNext(Unit.Default);

    if (active is not true)
      AuxWorkers.Clear();
  }

  public record Skill(long SkillId, string? SkillName);

  /// <summary>
  /// A record, so Skill equality in the setter and AuxWorkers.Remove compare by value. Two aux
  /// workers with the same skill, segment and rank count as equal.
  /// </summary>
  public record AuxWorkerEditModel
  {
    private Skill? _skill;

    public Skill? Skill
    {
      get => _skill;
      set
      {
        if (_skill == value)
          return;

        _skill = value;

        _dirtySubject.OnNext(Unit.Default);
      }
    }

    private SelectOption _taskSegment = null!;

    public required SelectOption TaskSegment
    {
      get => _taskSegment;
      set
      {
        if (_taskSegment == value)
          return;

        _taskSegment = value;

        _dirtySubject.OnNext(Unit.Default);
      }
    }

    public required int Rank { get; init; }
  }

  public void OnRemoveAuxWorker(AuxWorkerEditModel auxWorker)
  {
    // Signals only if a matching entry was found and removed.
    if (AuxWorkers.Remove(auxWorker))
    {
      _dirtySubject.OnNext(Unit.Default);
    }
  }

  public void OnAddAuxWorker()
  {
    // The new rank is one above the highest existing rank, or 1 when the list is empty. For
    // example, ranks 1 and 3 give 4. Gaps from removed workers are not reused.
    var currentRank = AuxWorkers.Select(x => x.Rank).DefaultIfEmpty(0).Max() + 1;

    // The Add itself raises no signal, but the initializer's TaskSegment setter does, because it
    // moves away from null. The default skill is the task's main human skill, and only if
    // WorkerSkills contains it.
    AuxWorkers.Add(
      new AuxWorkerEditModel
      {
        TaskSegment = TaskSegmentsDe.First(), // Happy Path: Assumption, there is always at least one entry in the task segment selection
        Skill = WorkerSkills.FirstOrDefault(x => x.SkillId == HumanSkillId) is { } auxSkill
          ? new Skill(HumanSkillId, auxSkill.SkillName)
          : null,
        Rank = currentRank
      }
    );
  }

  public static TaskEditModel FromDto(
      TaskDto taskDto,
      List<HumanSkillDto> humanSkills,
      List<MachineSkillDto> machineSkills,
      List<SkillGroupDto> skillGroups,
      List<WorkerDto> workers,
      List<WorkStationDto> workStations
    )
  {
    // Matches by substring. For example, a task ExtTypeName of "Weld" matches a group whose
    // ExtTypeName is "Weld;Cut". The first such group wins.
    var operation = skillGroups.FirstOrDefault(skillGroup => skillGroup.ExtTypeName is not null && skillGroup.ExtTypeName.Contains(taskDto.ExtTypeName));

    // Filter skills by
    // 1) ExtType in TaskSkill
    // 2) Has Worker / Workstation
    // 3) Bring into an order for default and alphabet.
    var workerSkills = humanSkills
      .ToResourceSkillMaps(skillGroups)
      .FilterByExtType(taskDto.ExtTypeName)
      .WhereAnyResourceAssigned(workers, workStations)
      .OrderByDefaultAndName()
      .ToList();

    // No ExttypeName -> more general, to be used by Auxworkers
    var auxWorkerSkillSelection = humanSkills
      .ToResourceSkillMaps(skillGroups)
      .WhereAnyResourceAssigned(workers, workStations)
      .OrderByDefaultAndName()
      .ToList();

    // Built like workerSkills but from machine skills, giving the workplace choices.
    var machineSkillMaps = machineSkills
      .ToResourceSkillMaps(skillGroups)
      .FilterByExtType(taskDto.ExtTypeName)
      .WhereAnyResourceAssigned(workers, workStations)
      .OrderByDefaultAndName()
      .ToList();

    // Rank is not combined with a resource type here, so any skill with rank above 0 becomes an
    // aux worker. It looks up a human skill and leaves Skill null if there is none. First throws
    // if the task segment is not in TaskSegmentsDe. The query is lazy and only runs when it is
    // spread into AuxWorkers below.
    var auxWorkerEditModels = taskDto
      .Skills
      .Where(s => s.Rank > 0) // Aux worker are rank > 0
      .Select(s =>
      {
        var skill = humanSkills.FirstOrDefault(x => x.Id == s.SkillId);
        return new AuxWorkerEditModel
        {
          Skill = skill is null ? null : new Skill(skill.Id, skill.Name),
          TaskSegment = TaskSegmentsDe.First(segment => segment.Option == s.TaskSegment),
          Rank = s.Rank
        };
      });

    // HumanSkillId and MachineSkillId become -1 when there is no rank 0 skill of that resource
    // type. Planned times are truncated to milliseconds and held as local time. ToDto converts
    // them back with ToUtc.
    return new TaskEditModel
    {
      TaskId = taskDto.Id,
      ExtTaskId = taskDto.ExtTaskId,
      ExtTypeName = taskDto.ExtTypeName,
      ProcessType = taskDto.ProcessType,
      Sequence = taskDto.Sequence,
      Active = taskDto.Active,
      Amount = taskDto.Amount,
      IsFixed = taskDto.IsFixed,
      SetupTime = taskDto.SetupTime,
      RunTime = taskDto.RunTime,
      MoveTime = taskDto.MoveTime,
      WaitTime = taskDto.WaitTime,
      StartTimePlanned = taskDto.StartTimePlanned.TruncateToMilliseconds().LocalDateTime,
      EndTimePlanned = taskDto.EndTimePlanned.TruncateToMilliseconds().LocalDateTime,
      Notes = taskDto.Notes,
      AggregateId = taskDto.AggregateId,
      AdditionalCosts = taskDto.AdditionalCosts,
      WorkerSkills = workerSkills,
      PossibleAuxWorkerSkillSelection = auxWorkerSkillSelection.Select(x => new Skill(x.SkillId, x.SkillName)).ToList(),
      HumanSkillId = taskDto.Skills.Where(s => s.ResourceType == "human").FirstOrDefault(s => s.Rank == 0)?.SkillId ?? -1,
      WorkplaceSkills = machineSkillMaps,
      MachineSkillId = taskDto.Skills.Where(s => s.ResourceType == "workplace").FirstOrDefault(s => s.Rank == 0)?.SkillId ?? -1,
      Operation = operation,

      AuxWorkers = [.. auxWorkerEditModels]
    };
  }

  public TaskDto ToDto(AssemblyDto assembly, OrderDto order)
  {
    // Both main skills are always written with rank 0 and segment "full", even when their id is
    // -1. Aux workers without a chosen skill are left out. Their segment is stored as the Option
    // key, not the Translation.
    return new TaskDto(
      TaskId,
      assembly.SalesOrderId,
      assembly.Id,
      order.Id,
      order.ExtOrderId,
      ExtTaskId,
      ExtTypeName.Or(ProcessType),
      ProcessType,
      (Operation?.Name).Or(ProcessType),
      Active is true,
      Sequence,
      Amount,
      IsFixed,
      "WarmStart",
      MoveTime.GetValueOrDefault().RoundToMilliseconds(),
      SetupTime.RoundToMilliseconds(),//NOTE: We don't want fractions of a millisecond
      RunTime.RoundToMilliseconds(),//NOTE: We don't want fractions of a millisecond
      WaitTime.GetValueOrDefault().RoundToMilliseconds(),
      StartTimePlanned.ToUtc(),
      EndTimePlanned.ToUtc(),
      Notes,
      AggregateId,
      AdditionalCosts,
      1,
      [
        new TaskSkillDto(HumanSkillId, "human", "full", 0),
        new TaskSkillDto(MachineSkillId, "workplace", "full", 0),
        .. AuxWorkers.Where(x => x.Skill is not null).Select(x => new TaskSkillDto(x.Skill!.SkillId, "human", x.TaskSegment.Option, x.Rank))
        ]
      );
  }

  public record SelectOption(string Option, string Translation);

  /// <summary>
  /// Option is the value stored in TaskSkillDto.TaskSegment, and Translation is the German display
  /// text. The first entry is the default for new aux workers, so the order matters.
  /// </summary>
  public static readonly List<SelectOption> TaskSegmentsDe =
  [
      new("full", "Gesamter Arbeitsschritt"),
      new("setup", "Nur Rüstzeit"),
      new("runtime", "Nur Hauptschritt"),
      new("finish", "Nur Abräumen")
  ];
}
