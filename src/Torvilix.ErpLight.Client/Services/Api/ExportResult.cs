/*
 * Export outcome with a separate None case besides success and failure.
 */
namespace Torvilix.ErpLight.Client.Services.Api;

public enum ExportResult
{
    Succeeded,
    None,
    Failed
}
