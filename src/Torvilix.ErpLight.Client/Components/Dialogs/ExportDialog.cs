/*
 * Dialog that exports an assembly to ERP and CAM through ApiService, either both together or each
 * separately. The two button-disabled flags double as success markers: an export that succeeds
 * sets its flag, and a failed one clears it so it can be retried. LastStepEnabled reads both flags
 * against the ErpExportEnabled and CamExportEnabled parameters. Only a fully successful combined
 * export closes the dialog with Ok(true); Cancel closes it without a result.
 */
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.Services.Api;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Components.Dialogs;

public sealed partial class ExportDialog : ErpLightComponent
{
    [CascadingParameter]
    public required MudDialogInstance Dialog { get; set; }

    [Parameter]
    [EditorRequired]
    public required AssemblyDto AssemblyDto { get; set; }

    [Parameter]
    [EditorRequired]
    public required bool ErpExportEnabled { get; set; }

    [Parameter]
    [EditorRequired]
    public required bool CamExportEnabled { get; set; }

    private string _doubleExportState = "Export ausstehend";
    private string _camExportState = "CAM Export ausstehend";
    private string _erpExportState = "ERP Export ausstehend";
    private bool _camButtonDisabled;
    private bool _erpButtonDisabled;
    /// <summary>
    /// True once each export is either switched off or already succeeded. For example, with ERP
    /// enabled, CAM disabled and ERP succeeded, this is true.
    /// </summary>
    private bool LastStepEnabled => (ErpExportEnabled == false || _erpButtonDisabled == true) &&
                                    (CamExportEnabled == false || _camButtonDisabled == true);

    private async Task TriggerDoubleExport()
    {
        // Both flags are set before awaiting, so they read as disabled while the two calls are
        // running.
        _erpButtonDisabled = true;
        _camButtonDisabled = true;

        // The calls run one after the other. The CAM export is attempted even when the ERP export
        // failed.
        var erpResult = await ApiService.TryTriggeringErpExport(AssemblyDto);
        var camResult = await ApiService.TryTriggeringCamExport(AssemblyDto);

        if (erpResult == ExportResult.Succeeded && camResult == ExportResult.Succeeded)
        {
            _doubleExportState = "Export ausgelöst";

            Snackbar.Add($"Baugruppe ins ERP und CAM exportiert.", Severity.Success);

            Dialog.Close(DialogResult.Ok(true));
        }
        else
        {
            // After a partial failure, only the side that succeeded stays disabled. For example,
            // ERP succeeded and CAM failed gives ERP true and CAM false, so only CAM can be
            // retried on its own.
            _erpButtonDisabled = erpResult == ExportResult.Succeeded;
            _camButtonDisabled = camResult == ExportResult.Succeeded;
            _doubleExportState = "Export gescheitert";

            Snackbar.Add($"Baugruppe konnte nicht ins ERP und CAM exportiert werden. Versuchen Sie es einzeln.", Severity.Error);
        }
    }

    private async Task TriggerErpExport()
    {
        var erpResult = await ApiService.TryTriggeringErpExport(AssemblyDto);

        switch (erpResult)
        {
            case ExportResult.Succeeded:
                _erpExportState = "ERP export ausgelöst";
                _erpButtonDisabled = true;
                Snackbar.Add($"Baugruppe ins ERP exportiert.", Severity.Success);
                break;

            // None is handled the same as Failed: the status shows failure and the button is
            // re-enabled.
            case ExportResult.None:
            case ExportResult.Failed:
                _erpExportState = "ERP export gescheitert";
                _erpButtonDisabled = false;
                Snackbar.Add($"Baugruppe konnte nicht ins ERP exportiert werden.", Severity.Error);
                break;

        }

        // Requests a re-render so the updated status text and flag appear after the await.
        StateHasChanged();
    }

    private async Task TriggerCamExport()
    {
        var camResult = await ApiService.TryTriggeringCamExport(AssemblyDto);

        switch (camResult)
        {
            case ExportResult.Succeeded:
                _camExportState = "CAM export ausgelöst";
                _camButtonDisabled = true;
                Snackbar.Add($"Baugruppe ins CAM exportiert.", Severity.Success);
                break;

            case ExportResult.None:
            case ExportResult.Failed:
                _camExportState = "CAM export gescheitert";
                _camButtonDisabled = false;
                Snackbar.Add($"Baugruppe konnte nicht ins CAM exportiert werden.", Severity.Error);
                break;
        }

        StateHasChanged();
    }

    private void Cancel()
    {
        // Closes the dialog as cancelled, unlike the Ok(true) result from a successful combined
        // export.
        Dialog.Cancel();
    }
}
