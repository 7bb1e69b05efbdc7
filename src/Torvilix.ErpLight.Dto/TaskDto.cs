/*
 * Immutable record for one task: identifiers, planned durations and times, costs, and the
 * TaskSkillDto entries it requires.
 */
using System;
using System.Collections.Generic;

namespace Torvilix.ErpLight.Dto;

/// <summary>
/// Record equality compares Skills by reference, so equal but separate skill collections make two
/// tasks unequal.
/// </summary>
public record TaskDto(
    long Id,
    long? SalesOrderId,
    long AssemblyId,
    long OrderId,
    string ExtOrderId,
    string ExtTaskId,
    string ExtTypeName,
    string ProcessType,
    string Name,
    bool Active,
    int Sequence,
    int Amount,
    bool IsFixed,
    string Divisibility,
    TimeSpan MoveTime,
    TimeSpan SetupTime,
    TimeSpan RunTime,
    TimeSpan WaitTime,
    DateTimeOffset StartTimePlanned,
    DateTimeOffset EndTimePlanned,
    string Notes,
    string AggregateId,
    double? AdditionalCosts,
    int VersionIncrement,
    IReadOnlyCollection<TaskSkillDto> Skills
);
