/*
 * Describes a tenant configuration as a creation time plus one count per entity kind, and supplies
 * an IBrowserFile that has no content. The two types share nothing and do not call each other.
 */
using Torvilix.Common.Blazor;
using Torvilix.ErpLight.Client.Services;
using Torvilix.ErpLight.Dto;
using Torvilix.Connectivity.Common.Api;
using Torvilix.Connectivity.Common.Reactive;
using MudBlazor;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Converters;

namespace Torvilix.ErpLight.Client.Pages.Admin;

public record ConfigurationMetadataDto
{
    public required int TenantId { get; init; }
    public required DateTimeOffset CreatedAt { get; init; }
    public required int PublicHolidays { get; init; }
    public required int ResourceAbsences { get; init; }
    public required int ResourceAbsenceMaps { get; init; }
    public required int Resources { get; init; }
    public required int ResourceShiftMaps { get; init; }
    public required int ShiftPlans { get; init; }
    public required int Skills { get; init; }
    public required int SkillGroups { get; init; }
    public required int SkillResourceMaps { get; init; }
    public required int Stocks { get; init; }
    public required int ResourceGroups { get; init; }
    public required int GroupingCriteriaTemplates { get; init; }
}

public class EmptyBrowserFile: IBrowserFile
{
    /// <summary>
    /// Both arguments are ignored, and every call returns Stream.Null, so readers get zero bytes at
    /// once.
    /// </summary>
    public Stream OpenReadStream(long maxAllowedSize = 512000, CancellationToken cancellationToken = new())
    {
        return Stream.Null;
    }

    public string Name { get; } = "Aktuell";
    /// <summary>
    /// Set once, when the instance is constructed, using the local clock and its offset.
    /// </summary>
    public DateTimeOffset LastModified { get; } = DateTimeOffset.Now;
    /// <summary>
    /// This is never assigned, so it stays 0, which matches the empty stream.
    /// </summary>
    public long Size { get; }
    public string ContentType { get; } = ".json";
}
