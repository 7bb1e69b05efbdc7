/*
 * Immutable positional record carrying an assembly export's type, state, version, message and
 * update time.
 */
using System;

namespace Torvilix.ErpLight.Dto;

public record ExportStateDto(
    long AssemblyId,
    string Type,
    string State,
    int Version,
    string Message,
    DateTimeOffset LastUpdate,
    string ProjectName
);
