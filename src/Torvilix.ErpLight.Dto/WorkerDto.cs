/*
 * Immutable worker record referencing skills, shift plans and a resource group by id, with cost
 * rate, capacity and optional external id.
 */
namespace Torvilix.ErpLight.Dto;

public record WorkerDto(
  long Id,
  string FirstName,
  string LastName,
  IReadOnlyCollection<long> SkillIds,
  IReadOnlyCollection<long> ShiftPlanIds,
  long ResourceGroupId,
  double CostRate,
  bool External,
  bool Default,
  double Capacity,
  string? ExternalId,
  string KeycloakId);
