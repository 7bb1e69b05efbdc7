using Torvilix.Connectivity.Common;
using Torvilix.Connectivity.Common.Reactive;
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.Services;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using AssemblyDto = Torvilix.ErpLight.Dto.AssemblyDto;
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Torvilix.Connectivity.Common.Entities;
using Torvilix.ErpLight.Client.Services.Extensions;
using Torvilix.ErpLight.Dto.WebSockets;


namespace Torvilix.ErpLight.Client.Pages.Assembly
{
    [Route("/")]
    [Route("/assemblies")]
    [Authorize(Roles = "editor")]
    public sealed partial class Home : ErpLightComponent, IDisposable
    {
        private IDisposable? _reloadTriggerSubscription;

        private List<JobCalculationImportInfoDto> _imports = new();

        private string _importedSearchText = string.Empty;

        private string _archivedSearchText = string.Empty;

        private List<AssemblyDto> FullStoredAssemblies { get; set; } = new();

        private List<AssemblyDto> FullStoredAssembliesFiltered { get; set; } = new();

        private List<JobCalculationArchive> ArchivedImports { get; set; } = new();

        private List<JobCalculationArchive> ArchivedImportsFiltered { get; set; } = new();

        private List<ConfigEvaluationResultDto> ConfigEvaluationResults { get; set; } = new();

        private List<JobCalculationImportInfoDto> PendingImports =>
            _imports.Where(x => ArchivedImports.All(a => a.ImportDto.CorrelationId != x.CorrelationId))
                .OrderByDescending(x => x.InsertTime)
                .ToList();

        protected override async Task OnInitializedAsync()
        {
            await LoadData();

            _reloadTriggerSubscription = WebSocket.MessageStream
                .OfType<NewImportDataMessage>()
                .DoAsync(async _ =>
                {
                    await LoadData();
                    await InvokeAsync(StateHasChanged);
                })
                .Subscribe();

            await base.OnInitializedAsync();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _reloadTriggerSubscription?.Dispose();
        }

        private async Task LoadData()
        {
            BusyProvider.IsBusy();
            ConfigEvaluationResults =
                await ApiService.GetConfigTestResults().ToList();

            var storedAssemblies = await ApiService.GetImportedAssemblies();
            FullStoredAssemblies = storedAssemblies.OrderByDescending(x => x.ImportTime).ToList();
            _imports = await ApiService.GetPendingImports().ToList();
            ArchivedImports = await ApiService.GetArchivedImports().Select(archive => new JobCalculationArchive(archive, GetArchiveStatus(archive))).ToList();
            FilterImported(string.Empty);
            FilterArchived(string.Empty);
            BusyProvider.IsNotBusy();
        }

        private async Task DeleteAssembly(AssemblyDto assembly)
        {
            var deleted = await ApiService.TryDeleteAssembly(assembly.Id);
            var snackText = deleted
                ? "Baugruppe gelöscht"
                : "Baugruppe konnte nicht gelöscht werden";
            var snackSeverity = deleted ? Severity.Success : Severity.Error;
            Snackbar.Add(snackText, snackSeverity);
            await LoadData();
        }

        private async Task ArchiveImport(JobCalculationImportInfoDto import)
        {
            var archived = await ApiService.ArchiveImport(import);
            var snackText = archived
                ? "Import archiviert"
                : "Import konnte nicht archiviert werden";
            var snackSeverity = archived ? Severity.Success : Severity.Error;
            Snackbar.Add(snackText, snackSeverity);
            await LoadData();
        }

        private async Task DeleteArchive(JobCalculationArchive archive)
        {
            var deleted = await ApiService.DeleteArchive(archive.ImportDto);
            var snackText = deleted
                ? "Import Archiv wurde gelöscht"
                : "Import Archiv konnte nicht gelöscht werden";
            var snackSeverity = deleted ? Severity.Success : Severity.Error;
            Snackbar.Add(snackText, snackSeverity);
            await LoadData();
        }

        private async Task ReimportArchive(JobCalculationArchive archive)
        {
            var reimported = await ApiService.ReimportArchive(archive.ImportDto);
            var snackText = reimported
                ? "Import Archiv wurde verschoben"
                : "Import Archiv konnte nicht verschoben werden";
            var snackSeverity = reimported
                ? Severity.Success
                : Severity.Error;
            Snackbar.Add(snackText, snackSeverity);
            await LoadData();
        }

        private ArchiveStatus GetArchiveStatus(JobCalculationImportInfoDto infoDto)
        {
            if (FullStoredAssemblies.Any(a => a.ImportCorrelationId == infoDto.CorrelationId))
            {
                return ArchiveStatus.Imported;
            }

            return _imports.Any(i => i.CorrelationId == infoDto.CorrelationId)
                ? ArchiveStatus.Deleted
                : ArchiveStatus.Unknown;
        }

        private void FilterImported(string newVal)
        {
            _importedSearchText = newVal;

            if (string.IsNullOrWhiteSpace(_importedSearchText))
            {
                FullStoredAssembliesFiltered = FullStoredAssemblies;
                return;
            }

            FullStoredAssembliesFiltered = FullStoredAssemblies.Where(a =>
                    a.ProjectName?.Contains(_importedSearchText, StringComparison.OrdinalIgnoreCase) is true
                    || a.Notes?.Contains(_importedSearchText, StringComparison.OrdinalIgnoreCase) is true
                    || a.ExtSalesOrderId?.Contains(_importedSearchText, StringComparison.OrdinalIgnoreCase) is true)
                .ToList();
        }

        private void FilterArchived(string newVal)
        {
            _archivedSearchText = newVal;

            if (string.IsNullOrWhiteSpace(_archivedSearchText))
            {
                ArchivedImportsFiltered = ArchivedImports;
                return;
            }

            ArchivedImportsFiltered =
                ArchivedImports
                    .Where(a => a.ImportDto.Name.Contains(_archivedSearchText, StringComparison.OrdinalIgnoreCase))
                    .ToList();
        }

        private void ExecuteImport(JobCalculationImportInfoDto infoDto)
        {
            if (infoDto.Type == "ZeroAdmin")
            {
                NavigationManager.NavigateTo(Routes.ImportWithoutSalesOrder(infoDto.Id));
                return;
            }

            NavigationManager.NavigateTo(Routes.Import(infoDto.Id));
        }

        private void EditAssembly(AssemblyDto assembly)
        {
            NavigationManager.NavigateTo(Routes.AssemblyEdit(assembly.Id));
        }

        private enum ArchiveStatus
        {
            Imported,
            Deleted,
            Unknown
        }

        private record JobCalculationArchive(JobCalculationImportInfoDto ImportDto, ArchiveStatus Status)
        {
            public string StatusString => Status switch
            {
                ArchiveStatus.Imported => "Importiert",
                ArchiveStatus.Deleted => "Gelöscht",
                ArchiveStatus.Unknown => "Unbekannt",
                _ => string.Empty
            };
        }
    }
}
