/*
 * Extension helpers that join display texts and turn human and machine skills into skill maps.
 * Other helpers filter and sort those maps. Each skill-map helper takes and returns a lazy
 * IEnumerable, so they chain: ToResourceSkillMaps, then FilterByExtType, WhereAnyResourceAssigned
 * and OrderByDefaultAndName.
 */
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Client.Services.Extensions;

public static class Extensions
{
    /// <summary>
    /// Texts are sorted after the transform, so ids 3 and 1 that map to "Saw" and "Drill" give
    /// "Drill, Saw".
    /// </summary>
    public static string MultiSelectionTextFunc(this IEnumerable<long> ids, Func<long, string> transform)
    {
        return string.Join(", ", ids.Select(transform).OrderBy(x => x));
    }

    public static IEnumerable<ResourceSkillMapDto> ToResourceSkillMaps(
        this IEnumerable<HumanSkillDto> skills,
        IReadOnlyCollection<SkillGroupDto> skillGroups)
    {
        return skills.Select(skill =>
        {
            // A skill whose group id matches no entry in skillGroups maps to null and is dropped
            // by the Where below, so the output can be shorter than the input.
            SkillGroupDto? skillGroup = skillGroups.FirstOrDefault(group => group.Id == skill.SkillGroupId);
            if (skillGroup == null)
            {
                return null;
            }

            return new ResourceSkillMapDto(skill.Id, skill.Name, skillGroup.ExtTypeName ?? string.Empty, skillGroup.Default);
        }).Where(map => map != null).Select(map => map!);
    }
    
    /// <summary>
    /// Does the same lookup and dropping as the human-skill overload, for machine skills.
    /// </summary>
    public static IEnumerable<ResourceSkillMapDto> ToResourceSkillMaps(
        this IEnumerable<MachineSkillDto> skills,
        IReadOnlyCollection<SkillGroupDto> skillGroups)
    {
        return skills.Select(skill =>
            {
                SkillGroupDto? skillGroup = skillGroups.FirstOrDefault(group => group.Id == skill.SkillGroupId);
                if (skillGroup == null)
                {
                    return null;
                }

                return new ResourceSkillMapDto(skill.Id, skill.Name, skillGroup.ExtTypeName ?? string.Empty,
                    skillGroup.Default);
            })
            .Where(map => map != null)
            .Select(map => map!);
    }

    public static IEnumerable<ResourceSkillMapDto> FilterByExtType(
        this IEnumerable<ResourceSkillMapDto> resourceSkillMaps, string extType)
    {
        // Default maps pass whatever extType is.
        return resourceSkillMaps.Where(skillMap => skillMap.ContainsExtType(extType) || skillMap.Default);
    }

    public static IEnumerable<ResourceSkillMapDto> WhereAnyResourceAssigned(
        this IEnumerable<ResourceSkillMapDto> resourceSkillMaps, IReadOnlyCollection<WorkerDto> workers,
        IReadOnlyCollection<WorkStationDto> workStations)
    {
        // The combined id sequence is lazy, so it is enumerated again for each map checked below.
        IEnumerable<long> resourceSkillIds = workers.SelectMany(w => w.SkillIds)
            .Concat(workStations.SelectMany(ws => ws.SkillIds));

        return resourceSkillMaps.Where(skillMap => resourceSkillIds.Contains(skillMap.SkillId));
    }

    public static IEnumerable<ResourceSkillMapDto> OrderByDefaultAndName(
        this IEnumerable<ResourceSkillMapDto> resourceSkillMaps)
    {
        // OrderBy on a bool puts false first, so non-default maps come before default ones, and
        // each group is sorted by name.
        return resourceSkillMaps.OrderBy(x => x.Default).ThenBy(x => x.SkillName);
    }

    /// <summary>
    /// An empty source is treated like null, so the fallback is returned, and that fallback may
    /// itself be null.
    /// </summary>
    public static string? Or(this string? source, string? fallback)
    {
        if (!string.IsNullOrEmpty(source))
        {
            return source;
        }

        return fallback;
    }

    public static bool IsNotNullOrEmptyAndContains(this string? property, string searchString)
    {
        return !string.IsNullOrEmpty(property) &&
               property.Contains(searchString, StringComparison.OrdinalIgnoreCase);
    }

    private static bool ContainsExtType(this ResourceSkillMapDto skillMap, string extType)
    {
        // ExtType holds semicolon-separated names that must match whole and case-insensitively:
        // "Drill;Mill" matches "mill" but not "Dri".
        return skillMap.ExtType.Split(";").Contains(extType, StringComparer.InvariantCultureIgnoreCase);
    }
}
