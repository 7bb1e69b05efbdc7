/*
 * Absence periods: resource absences name the affected resources by id, while public holidays
 * carry no resource list.
 */
namespace Torvilix.ErpLight.Dto;

public record ResourceAbsenceDto(
    long Id,
    string Description,
    DateTimeOffset Start,
    DateTimeOffset End,
    bool AllDay,
    IReadOnlyCollection<long> ResourceIds);

public record PublicHolidayDto(
    long Id,
    string Description,
    DateTimeOffset Start,
    DateTimeOffset End,
    bool AllDay);
