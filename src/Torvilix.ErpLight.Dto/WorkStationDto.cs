/*
 * Immutable work station record referencing skills, shift plans and one resource group by id.
 */
namespace Torvilix.ErpLight.Dto;

public record WorkStationDto(
  long Id,
  string Name,
  IReadOnlyCollection<long> SkillIds,
  IReadOnlyCollection<long> ShiftPlanIds,
  long ResourceGroupId,
  bool External,
  bool Default,
  double Capacity,
  string? ExternalId);
