/*
 * Carries a skill group for Newtonsoft.Json, holding its flags and a list of grouping-criteria
 * template ids, with every property required on read.
 */
namespace Torvilix.ErpLight.Dto;

using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Required.Always rejects a missing or null GroupingCriteriaTemplateIds, but an empty array []
/// passes and yields an empty list.
/// </summary>
public record SkillGroupDto(
    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    long Id,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    string Name,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    string ExtTypeName,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    bool Default,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    bool DisabledByDefault,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    List<string> GroupingCriteriaTemplateIds,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    bool IsGroupable);
