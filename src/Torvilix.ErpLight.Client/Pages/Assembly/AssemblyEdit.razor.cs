/*
 * Loads one assembly by its route id, together with its orders, tasks, price scales, images and
 * lookup lists, and builds an editable model from them. It then offers an operation filter over
 * the tasks of non-virtual orders. EditModel owns the model's lifetime: it disposes the old model
 * and subscribes dirty tracking on the new one, and Dispose releases it when the page goes away.
 * Save sends the update and reports the outcome; on success it may show an export dialog before
 * returning to the start page. The notes dialogs and time and currency formatters serve the task
 * grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torvilix.Common.Blazor;
using Torvilix.Connectivity.Common;
using Torvilix.ErpLight.Client.Components;
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.Components.Dialogs;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Client.Services.Configuration;
using Torvilix.ErpLight.Client.Services.Extensions;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Pages.Assembly
{
    [Authorize(Roles = "editor")]
    public sealed partial class AssemblyEdit : ErpLightComponent, IDisposable
    {
        /// <summary>
        /// Label shared by the counting and filtering methods for tasks without an operation, so
        /// that all three treat those tasks as one group.
        /// </summary>
        private const string UnknownOperation = "Unbekannt";
        /// <summary>
        /// Filter entry that matches every task; it is always first in _operationsWithAll, so it is
        /// also the initial selection.
        /// </summary>
        private const string AllOperations = "Alle";

        private const string EmptyNotesIcon = Icons.Material.Outlined.Note;

        private const string NotesIcon = Icons.Material.Filled.Note;

        /// <summary>
        /// Inline SVG markup used as icon content.
        /// </summary>
        private const string AddAuxWorkerIcon =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M19 17V19H7V17S7 13 13 13 19 17 19 17M16 8A3 3 0 1 0 13 11A3 3 0 0 0 16 8M19.2 13.06A5.6 5.6 0 0 1 21 17V19H24V17S24 13.55 19.2 13.06M18 5A2.91 2.91 0 0 0 17.11 5.14A5 5 0 0 1 17.11 10.86A2.91 2.91 0 0 0 18 11A3 3 0 0 0 18 5M8 10H5V7H3V10H0V12H3V15H5V12H8Z\" /></svg>";

        private const string RemoveAuxWorkerIcon =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M19 17V19H7V17S7 13 13 13 19 17 19 17M16 8A3 3 0 1 0 13 11A3 3 0 0 0 16 8M19.2 13.06A5.6 5.6 0 0 1 21 17V19H24V17S24 13.55 19.2 13.06M18 5A2.91 2.91 0 0 0 17.11 5.14A5 5 0 0 1 17.11 10.86A2.91 2.91 0 0 0 18 11A3 3 0 0 0 18 5M8 10H0V12H8Z\" /></svg>";

        private List<WorkerDto> _workers = new List<WorkerDto>();
        private List<WorkStationDto> _workStations = new List<WorkStationDto>();
        private List<HumanSkillDto> _humanSkills = new List<HumanSkillDto>();
        private List<MachineSkillDto> _machineSkills = new List<MachineSkillDto>();
        /// <summary>
        /// Built once after the model loads, so operations added later by editing do not appear in
        /// the filter list.
        /// </summary>
        private List<string> _operationsWithAll = new List<string>();
        private bool _validForm;
        private bool _showOrderMetadata = true;
        private TenantConfigurationDto? _tenantConfiguration;
        private MudForm _form;
        private string _selectedOperation = string.Empty;
        private AssemblyEditModel? _editModel;

        [Parameter]
        public required string AssemblyId { get; set; }

        [SupplyParameterFromQuery(Name = "forceDirtyOnLoad")]
        public bool? ForceDirtyOnLoad { get; set; }

        /// <summary>
        /// Taken from the first order flagged IsAssembly; yields an empty sequence when there is no
        /// model or no such order.
        /// </summary>
        private IEnumerable<OrderImageDto> Images =>
            EditModel?.Orders.FirstOrDefault(o => o.IsAssembly)?.Images ?? [];

        private IEnumerable<string> AvailableOperations
        {
            get
            {
                if (EditModel == null)
                {
                    return new List<string>();
                }

                // Tasks with a null operation or a null operation name fall into UnknownOperation;
                // virtual orders are left out, as in every filter here.
                return EditModel.Orders
                    .Where(order => !order.IsVirtual)
                    .SelectMany(order => order.Tasks)
                    .Select(task => task.Operation?.Name ?? UnknownOperation)
                    .Distinct()
                    .Order();
            }
        }
        private AssemblyEditModel? EditModel
        {
            get => _editModel;
            set
            {
                // Skipping same-reference assignment keeps the current model from being disposed
                // and then used again.
                if (ReferenceEquals(_editModel, value))
                {
                    return;
                }

                // The outgoing model is disposed before the new one subscribes, so only the
                // current model tracks dirty state.
                _editModel?.Dispose();
                _editModel = value;
                _editModel?.SubscribeDirty();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // A non-numeric id or a missing assembly sends the user to the start page before
            // anything else loads.
            if (!long.TryParse(AssemblyId, out var assemblyId))
            {
                NavigationManager.NavigateTo("/");
                return;
            }

            var assembly = await ApiService.GetAssemblyById(assemblyId);

            if (assembly == null)
            {
                NavigationManager.NavigateTo("/");
                return;
            }

            var salesOrders = await ApiService.GetSalesOrders().ToList();
            var customers = await ApiService.GetCustomers().ToList();
            // These lookup lists are kept in fields because they feed AssemblyEditModel.FromDto
            // below and stay available to the page.
            _workers = await ApiService.GetWorkers().ToList();
            _workStations = await ApiService.GetWorkStations().ToList();
            _humanSkills = await ApiService.GetHumanSkills().ToList();
            _machineSkills = await ApiService.GetMachineSkills().ToList();
            _tenantConfiguration = await ApiService.GetTenantConfiguration();

            var orders = await ApiService.GetOrdersByAssemblyId(assemblyId).ToList();
            var tasks = await ApiService.GetTasksByAssemblyId(assemblyId).ToList();
            var priceScales = await ApiService.GetPriceScalesByAssemblyId(assemblyId).ToList();
            var images = await ApiService.GetImagesByAssemblyId(assemblyId).ToList();
            var skillGroups = await ApiService.GetSkillGroups().ToList();

            // When the query flag is absent it counts as false, so the model starts clean unless
            // the caller asks for it to start dirty.
            EditModel = AssemblyEditModel.FromDto(
                assembly, orders, priceScales, images, tasks, _humanSkills, _machineSkills, skillGroups, _workers,
                _workStations,
                salesOrders, customers,
                ForceDirtyOnLoad ?? false);

            // AllOperations is prepended, so the list is never empty and the fallback to an empty
            // string is not reached.
            _operationsWithAll = [AllOperations, .. AvailableOperations];
            _selectedOperation = _operationsWithAll.FirstOrDefault() ?? string.Empty;

            await base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // On every render after the first, the form is validated again while it is still
            // invalid, so error messages stay current after edits.
            if (!firstRender && !_validForm)
            {
                if (_form != null)
                {
                    await _form.Validate();
                }
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        public void Dispose() => EditModel?.Dispose();

        private int GetTaskCount(string operation)
        {
            if (EditModel == null)
            {
                return 0;
            }

            if (operation == AllOperations)
            {
                // Example: non-virtual tasks with operations A, A and none give 3 here.
                return EditModel.Orders.Where(order => !order.IsVirtual).SelectMany(order => order.Tasks).Count();
            }

            // Same mapping as AvailableOperations, so the same tasks give 2 for "A" and 1 for
            // UnknownOperation.
            return EditModel.Orders.Where(order => !order.IsVirtual)
                .SelectMany(order => order.Tasks.Select(task => task.Operation?.Name ?? UnknownOperation))
                .Count(name => name == operation);
        }

        private List<OrderEditModel> GetFilteredOrders()
        {
            if (EditModel == null)
            {
                return new List<OrderEditModel>();
            }

            // Returns the non-virtual orders that have at least one task matching the selected
            // operation. The UnknownOperation case matches only tasks whose Operation itself is
            // null.
            var filteredOrders = _selectedOperation switch
            {
                AllOperations =>
                    EditModel.Orders.Where(order => !order.IsVirtual).ToList(),

                UnknownOperation =>
                    EditModel.Orders.Where(order => !order.IsVirtual)
                        .Where(order => order.Tasks.Any(task => task.Operation == null)).ToList(),

                _ =>
                    EditModel.Orders.Where(order => !order.IsVirtual)
                        .Where(order => order.Tasks.Any(task => task.Operation?.Name == _selectedOperation))
                        .ToList(),
            };

            return filteredOrders;
        }

        private List<TaskEditModel> FilterOrderTasks(OrderEditModel order)
        {
            if (order.Tasks.Count == 0)
            {
                return new List<TaskEditModel>();
            }

            // With AllOperations the order's Tasks collection is returned as it is; the other
            // cases build a new list of the matching tasks.
            var filteredTasks = _selectedOperation switch
            {
                AllOperations =>
                    order.Tasks,

                UnknownOperation =>
                    order.Tasks.Where(task => task.Operation == null).ToList(),

                _ =>
                    order.Tasks.Where(task => task.Operation?.Name == _selectedOperation).ToList(),
            };

            return filteredTasks;
        }

        private async Task Save()
        {
            if (EditModel == null)
            {
                return;
            }

            // The DTO is kept, because its Assembly part is also handed to the export dialog.
            var updateDto = EditModel.ToUpdateDto();
            var result = await ApiService.TryUpdateAssembly(updateDto);

            Snackbar.Add(
                result ? "Baugruppe gespeichert." : "Baugruppe konnte nicht gespeichert werden.",
                result ? Severity.Success : Severity.Error);

            // On failure the page stays open and the edits remain in the model, so the user can
            // try again.
            if (result)
            {
                // The dirty flag is cleared first, so leaving the page afterwards is not treated
                // as abandoning unsaved changes.
                EditModel.ResetDirty();
                // The export dialog is offered only for Ready or Released orders, and only when at
                // least one export kind is enabled for the tenant.
                if (EditModel.OrderStatus is OrderStatus.Ready or OrderStatus.Released &&
                    (_tenantConfiguration?.ErpExportEnabled == true || _tenantConfiguration?.CamExportEnabled == true))
                {
                    await ShowExportDialog(updateDto.Assembly);
                }

                NavigationManager.NavigateTo("/");
            }
        }

        private async Task ShowExportDialog(AssemblyDto assemblyDto)
        {
            // With backdrop clicks disabled, the dialog closes only through its close button, the
            // Escape key or its own actions.
            var options = new DialogOptions { CloseButton = true, CloseOnEscapeKey = true, BackdropClick = false };
            var parameters = new DialogParameters<ExportDialog>
            {
                { x => x.AssemblyDto, assemblyDto },
                { x => x.ErpExportEnabled, _tenantConfiguration?.ErpExportEnabled == true },
                { x => x.CamExportEnabled, _tenantConfiguration?.CamExportEnabled == true },
            };

            var dialog =
                await DialogService.ShowAsync<ExportDialog>(assemblyDto.ProjectName ?? "", parameters, options);
            // The result is discarded; awaiting it makes Save navigate away only after the dialog
            // has closed.
            _ = await dialog.Result;
        }

        private void Abort()
        {
            NavigationManager.NavigateTo("/");
        }

        private async Task OpenTaskNotes(TaskEditModel task)
        {
            var parameters = new DialogParameters<EditDialog<string>>
            {
                { x => x.Value, task.Notes },
            };

            var options = new DialogOptions
            {
                Position = DialogPosition.Center, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true,
            };
            var dialog = await DialogService.ShowAsync<EditDialog<string>>("Notizen", parameters, options);
            var result = await dialog.Result;

            // A cancelled dialog leaves the notes unchanged; otherwise the returned data replaces
            // them.
            if (!result.Canceled)
            {
                task.Notes = (string)result.Data;
            }
        }

        private async Task OpenOrderNotes(OrderEditModel order)
        {
            var parameters = new DialogParameters<EditDialog<string>>
            {
                { x => x.Value, order.Notes },
            };

            var options = new DialogOptions
            {
                Position = DialogPosition.Center, MaxWidth = MaxWidth.ExtraLarge, FullWidth = true,
            };
            var dialog = await DialogService.ShowAsync<EditDialog<string>>("Notizen", parameters, options);
            var result = await dialog.Result;

            if (!result.Canceled)
            {
                order.Notes = (string)result.Data;
            }
        }

        /// <summary>
        /// Example: 12.5 becomes "12.50 CHF"; null becomes an empty string.
        /// </summary>
        private static string FormatCurrency(double? amount)
            => amount == null ? string.Empty : $"{amount:0.00} CHF";

        private static string GetSetupTime(TaskEditModel task)
        {
            // The "h" format shows only the hours part of the day, so a setup time of 3725 s gives
            // "1:02:05", while 25 hours would show as 1.
            var span = TimeSpan.FromSeconds(task.SetupTime.TotalSeconds);
            return span.ToString(@"h\:mm\:ss");
        }

        private static string GetRunTime(TaskEditModel task, int count)
        {
            // Run time is multiplied by the piece count, and TotalHours lets the hours go beyond
            // 24: 90 s times 100 pieces is 9000 s, giving "2:30:00".
            var span = TimeSpan.FromSeconds(task.RunTime.TotalSeconds * count);
            return $@"{(int)span.TotalHours}:{span:mm\:ss}";
        }

        /// <summary>
        /// Builds a link into the external optimizer's order-details view for the given order id,
        /// using the base URL from SettingsProvider.
        /// </summary>
        private static string GetDetailsLink(string orderId) =>
            $"{SettingsProvider.OptimizerUrl}/#/orders-rough/order-details/{orderId}/ROUGH";
    }
}
