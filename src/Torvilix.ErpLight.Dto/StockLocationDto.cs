/*
 * Immutable record describing a stock location by name, location, zone, type and external ID.
 */
using Newtonsoft.Json;
using System;

namespace Torvilix.ErpLight.Dto;

public record StockLocationDto(long Id, string Name, string Location, string Zone, string Type, string ExternalId);
