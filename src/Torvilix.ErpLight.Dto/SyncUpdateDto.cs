/*
 * Record reporting one sync object's state with its last update, start and finish times.
 */
using Newtonsoft.Json;
using System;

namespace Torvilix.ErpLight.Dto;

public record SyncUpdateDto
{
    public required string SyncObject { get; init; }
    public required DateTimeOffset LastUpdate { get; init; }
    /// <summary>
    /// Required but nullable, so every initializer must assign it, even if only to null.
    /// </summary>
    public required DateTimeOffset? LastStart { get; init; }
    public required DateTimeOffset? LastFinish { get; init; }
    public required string State { get; init; }
}
