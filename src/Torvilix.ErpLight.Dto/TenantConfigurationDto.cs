/*
 * Immutable record of per-tenant import and export settings.
 */
namespace Torvilix.ErpLight.Dto;

public record TenantConfigurationDto(
    string ImportType,
    bool ErpExportEnabled,
    bool CamExportEnabled,
    bool SalesOrderCreationEnabled
)
{
    /// <summary>
    /// Shared instance: null import type, every flag false.
    /// </summary>
    public static readonly TenantConfigurationDto Empty = new(null, false, false, false);
}
