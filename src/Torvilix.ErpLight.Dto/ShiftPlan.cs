/*
 * Carries a shift plan for Newtonsoft.Json: seven weekday flags, a start and end time of day as
 * TimeSpan, and a ValidFrom to ValidUntil range, every value required.
 */
namespace Torvilix.ErpLight.Dto;

using System;
using Newtonsoft.Json;

/// <summary>
/// Each property carries both Required.Always and JsonRequired, so reading throws a
/// JsonSerializationException when any key is missing or null instead of leaving a default. No
/// names are given, so keys match property names, compared case-insensitively when reading.
/// TimeSpan values travel as text such as "08:00:00".
/// </summary>
public record ShiftPlanDto(
    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    long Id,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    string Name,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    bool Monday,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    bool Tuesday,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    bool Wednesday,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    bool Thursday,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    bool Friday,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    bool Saturday,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    bool Sunday,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    TimeSpan ShiftStart,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    TimeSpan ShiftEnd,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    DateTimeOffset ValidFrom,

    [property: JsonProperty(Required = Required.Always)]
    [property: JsonRequired]
    DateTimeOffset ValidUntil);
