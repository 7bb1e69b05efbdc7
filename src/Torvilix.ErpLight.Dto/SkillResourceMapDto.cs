/*
 * Immutable record linking a skill to a resource, with a priority and both names.
 */
using Newtonsoft.Json;

namespace Torvilix.ErpLight.Dto;

public record SkillResourceMapDto(long Id, long SkillId, long ResourceId, int Priority, string ResourceName, string SkillName);
