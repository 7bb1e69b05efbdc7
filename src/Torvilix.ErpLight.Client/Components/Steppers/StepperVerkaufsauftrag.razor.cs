/*
 * A Blazor stepper component that walks the user through picking a customer, then either an
 * existing draft sales order or a deadline for a new one, and then runs a calculation import
 * against that choice. On initialization it loads the tenant configuration, draft sales orders and
 * customers, and starts a five-second poll of the sales-order sync state that reloads the lists
 * when a new sync finish time appears. Picking a customer resets later choices and refilters
 * orders by customer and by the order type derived from Status. Entering step index 2 fetches
 * existing assembly info, and completing that step runs the import, which navigates to the new
 * assembly or shows the returned errors.
 */
using Torvilix.ErpLight.Dto;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.Connectivity.Common;
using Microsoft.AspNetCore.Components;
using Torvilix.ErpLight.Client.Services;
using MudBlazor;
using Torvilix.ErpLight.Client.Services.Extensions;
using Torvilix.Connectivity.Common.Timing;
using Microsoft.Extensions.DependencyInjection;
using MudExtensions;
using MudExtensions.Utilities;
using System;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using UUIDNext;

namespace Torvilix.ErpLight.Client.Components.Steppers;

public sealed partial class StepperVerkaufsauftrag : ErpLightComponent, IDisposable
{

    /// <summary>
    /// Title of the second step while an existing order is chosen; the NewOrder setter switches
    /// between this and the deadline title.
    /// </summary>
    private const string SecondStepTitleDefault = "Verkaufsauftrag auswählen";

    /// <summary>
    /// The id of the import to use. 
    /// </summary>
    [Parameter, EditorRequired]
    public required string ImportId { get; set; }

    /// <summary>
    /// The order status to use. It controls if an order or an offer can be created, should they not exist yet.
    /// </summary>
    [Parameter, EditorRequired]
    public required OrderStatus Status { get; set; }
    
    /// <summary>
    /// Defines the strings used in the Stepper component.
    /// </summary>
    [Parameter, EditorRequired]
    public required StepperLocalizedStrings LocalizedStrings { get; set; }
    /// <summary>
    /// Filled with the name of the matching pending import, or empty if none matches; it becomes
    /// the PurchaseOrderNumber of a newly created order.
    /// </summary>
    private string _orderNumber = "";
    /// <summary>
    /// Defaults to the local time at component creation; it is checked against the deadline in step
    /// 1 and sent as OrderDate only for Auftrag status.
    /// </summary>
    private DateTime? _selectedOrderDate = DateTime.Now;

    private string _secondStepTitle = SecondStepTitleDefault;

    private TenantConfigurationDto? _tenantConfiguration;
    private CustomerDto? _selectedCustomer;
    private bool _newOrder;
    private DateTime? _selectedDeadline;
    private SalesOrderWithCustomer? _selectedSalesOrder;
    private ExistingAssembliesInfoDto? _existingAssemblies;
    /// <summary>
    /// Null is treated as false when the import runs.
    /// </summary>
    private bool? _overwrite;
    /// <summary>
    /// Step index last handled by OnActiveStepChanged, so repeated notifications for the same step
    /// do no work.
    /// </summary>
    private int _lastStep;
    private IDisposable? _salesOrderPollingSubscription;
    private SyncUpdateDto? _syncUpdate;
    /// <summary>
    /// Set after a sync is requested and cleared by the poll once a new sync finish time is seen.
    /// </summary>
    private bool _showSpinner;

    /// <summary>
    /// All customers.
    /// </summary>
    private List<CustomerDto> _customers = [];

    /// <summary>
    /// All sales orders of the tenant..
    /// </summary>
    private List<SalesOrderWithCustomer> _salesOrdersWithCustomer = [];

    /// <summary>
    /// All sales orders of the tenant filtered by the selected customer.
    /// </summary>
    private List<SalesOrderWithCustomer> _filteredSalesOrders = [];

    private MudStepperExtended _stepper = new();

    private string _customerSearchString = "";
    private string _salesOrderSearchString = "";

    /// <summary>
    /// Starting at MinValue means the first poll that returns any LastFinish counts as new and
    /// reloads the lists, even though OnInitializedAsync has just loaded them.
    /// </summary>
    private DateTimeOffset _lastSyncFinish = DateTimeOffset.MinValue;
    private CustomerDto? SelectedCustomer
    {
        get => _selectedCustomer;
        // Clearing the later-step choices before filtering keeps a sales order of the previous
        // customer from staying selected.
        set
        {
            _selectedCustomer = value;
            ResetView();

            FilterSalesOrderByCustomerAndOrderStatus();
        }
    }

    /// <summary>
    /// Defines what should be imported from the statement.
    /// </summary>
    private bool NewOrder
    {
        get => _newOrder;
        // New order and existing order are alternatives, so switching mode drops any selected
        // sales order.
        set
        {
            _newOrder = value;
            _secondStepTitle = value ? "Enddatum bestimmen" : SecondStepTitleDefault;
            _selectedSalesOrder = null;
        }
    }

    protected override async Task OnInitializedAsync()
    {
        _tenantConfiguration = await ApiService.GetTenantConfiguration();

        await LoadSalesOrdersAndCustomers();

        // The timer fires at once and then every 5 seconds on a timer thread; InvokeAsync moves
        // each poll onto the component's render context.
        _salesOrderPollingSubscription = Observable.Timer(TimeSpan.Zero, TimeSpan.FromSeconds(5))
            .Subscribe(x => InvokeAsync(() => PollSyncState(x)));

        await base.OnInitializedAsync();
    }

    private async Task LoadSalesOrdersAndCustomers()
    {
        // If ImportId is not numeric, TryParse leaves this at 0 and the lookup below searches for
        // id 0.
        long parsedImportId;
        
        // Load all draft sales orders of the tenant
        List<SalesOrderDto> salesOrders = (await ApiService.GetSalesOrders())
            .Where(salesOrder => salesOrder.Status == "draft")
            .ToList();

        var customers = await ApiService.GetCustomers();
        _customers = customers.OrderBy(x => x.Name).ToList();

        // Get name of import
        long.TryParse(ImportId, out parsedImportId);
        JobCalculationImportInfoDto? import = (await ApiService.GetPendingImports()).FirstOrDefault(x => x.Id == parsedImportId);
        _orderNumber = import?.Name ?? string.Empty;

        // Keeps only orders present in the customer ERP and pairs each with its customer; an order
        // whose CustomerId is missing from the loaded customer list is dropped.
        _salesOrdersWithCustomer = salesOrders
            .Where(salesOrder => salesOrder.ExistsInCustomerErp)
            .Select(salesOrder => (salesOrder, Customer: _customers.FirstOrDefault(c => c.CustomerId == salesOrder.CustomerId)))
            .Where(pair => pair.Customer != null)
            .Select(pair => new SalesOrderWithCustomer(pair.salesOrder, pair.Customer!))
            .ToList();

        // Refiltering makes the displayed orders for the current customer reflect the freshly
        // loaded data.
        FilterSalesOrderByCustomerAndOrderStatus();
    }

    private async Task PollSyncState(long _)
    {
        _syncUpdate = await ApiService.GetSalesOrderSyncState();

        // Reloads only when the finish time differs from the last seen one; e.g. the same
        // LastFinish on ten polls triggers a single reload.
        if (_syncUpdate?.LastFinish is not null && _syncUpdate.LastFinish != _lastSyncFinish)
        {
            await LoadSalesOrdersAndCustomers();
            _lastSyncFinish = _syncUpdate.LastFinish.Value;
            _showSpinner = false;
        }

        // Re-renders on every tick so the latest sync state is shown even when nothing was
        // reloaded.
        StateHasChanged();
    }

    private async Task SyncSalesOrders()
    {
        await ApiService.SyncSalesOrders();
        // The spinner is set only after the sync request returns, and stays until a poll sees a
        // changed finish time.
        _showSpinner = true;
    }

    private void CustomerRowClickEvent(DataGridRowClickEventArgs<CustomerDto> eventArgs)
    {
        SelectedCustomer = eventArgs.Item;
    }

    private void SalesOrderRowClickEvent(DataGridRowClickEventArgs<SalesOrderWithCustomer> eventArgs)
    {
        _selectedSalesOrder = eventArgs.Item;
    }

    private void OnCustomerSelectedItemChanged(CustomerDto customer) => SelectedCustomer = customer;
    private void OnSalesOrderSelectedItemChanged(SalesOrderWithCustomer salesOrder) => _selectedSalesOrder = salesOrder;

    /// <summary>
    /// Both grids use the same theme-dependent highlight class for the selected row and an empty
    /// class for every other row.
    /// </summary>
    private string CustomerCellClassFunc(CustomerDto customer)
        => _selectedCustomer == customer ? (ThemeService.IsDarkMode ? "highlight-customer-dark" : "highlight-customer-light") : string.Empty;

    private string SalesOrderCellClassFunc(SalesOrderWithCustomer salesOrder)
        => _selectedSalesOrder == salesOrder ? (ThemeService.IsDarkMode ? "highlight-customer-dark" : "highlight-customer-light") : string.Empty;


    /// <summary>
    /// Existing assembly info must be loaded before the stepper is notified of step 2, so that step
    /// can display it.
    /// </summary>
    private async Task OnActiveStepChanged(int newStepIndex)
    {
        if (_lastStep == newStepIndex)
        {
            return;
        }

        // The finally block resets the busy state even if loading the info or the stepper callback
        // throws.
        BusyProvider.IsBusy();
        try
        {
            if (newStepIndex == 2)
            {
                await LoadExistingInfo();
            }

            _lastStep = newStepIndex;

            await _stepper.ActiveStepChanged.InvokeAsync();
        }
        finally
        {
            BusyProvider.IsNotBusy();
        }
    }

    private void ResetView()
    {
        _selectedDeadline = null;
        _selectedSalesOrder = null;
        // Going through the setter also restores the default second-step title.
        NewOrder = default;
    }

    /// <summary>
    /// Reads the SelectedCustomer property rather than the field; with no customer the list is
    /// empty.
    /// </summary>
    private void FilterSalesOrderByCustomerAndOrderStatus()
    {
        if (SelectedCustomer == null)
        {
            _filteredSalesOrders = [];
            return;
        }

        // If Status is neither Offerte nor Auftrag, the expected type is an empty string, so only
        // orders with an empty type pass.
        _filteredSalesOrders = _salesOrdersWithCustomer
            .Where(salesOrder => salesOrder.SalesOrder.Type == GetSalesOrderType(Status))
            .Where(salesOrder => salesOrder.Customer.CustomerId == SelectedCustomer.CustomerId)
            .Where(salesOrder => salesOrder.SalesOrder.ExistsInCustomerErp)
            .ToList();
    }

    /// <summary>
    /// A blank search keeps every row; otherwise a row is kept if any of the four fields passes the
    /// extension's contains check with the search text.
    /// </summary>
    private bool SalesOrderFilter(SalesOrderWithCustomer salesOrder)
    {
        if (string.IsNullOrWhiteSpace(_salesOrderSearchString))
            return true;
        if (salesOrder.SalesOrder.ExtSalesOrderId.IsNotNullOrEmptyAndContains(_salesOrderSearchString))
            return true;
        if (salesOrder.Customer.Name.IsNotNullOrEmptyAndContains(_salesOrderSearchString))
            return true;
        if (salesOrder.Customer.Number.IsNotNullOrEmptyAndContains(_salesOrderSearchString))
            return true;
        if (salesOrder.SalesOrder.PurchaseOrderNumber.IsNotNullOrEmptyAndContains(_salesOrderSearchString))
            return true;

        return false;
    }

    /// <summary>
    /// Same scheme as SalesOrderFilter, checking six customer fields.
    /// </summary>
    private bool CustomerFilter(CustomerDto customer)
    {
        if (string.IsNullOrWhiteSpace(_customerSearchString))
            return true;
        if (customer.Name.IsNotNullOrEmptyAndContains(_customerSearchString))
            return true;
        if (customer.Number.IsNotNullOrEmptyAndContains(_customerSearchString))
            return true;
        if (customer.Country.IsNotNullOrEmptyAndContains(_customerSearchString))
            return true;
        if (customer.City.IsNotNullOrEmptyAndContains(_customerSearchString))
            return true;
        if (customer.Address.IsNotNullOrEmptyAndContains(_customerSearchString))
            return true;
        if (customer.AdditionalInfo.IsNotNullOrEmptyAndContains(_customerSearchString))
            return true;

        return false;
    }

    /// <summary>
    /// Only a Completed status on the existing-info step starts the import.
    /// </summary>
    private async Task ExistingInfoStepChanged(MudExtensions.StepStatus status)
    {
        if (status != MudExtensions.StepStatus.Completed)
        {
            return;
        }

        await ExecuteImport(_overwrite ?? false);
    }

    /// <summary>
    /// Returning true blocks the step change; moving backward is never blocked, and the check uses
    /// the stepper's active index rather than the step argument.
    /// </summary>
    private async Task<bool> PreventStepChangeAsync(StepChangeDirection direction, int step)
    {
        if (direction is StepChangeDirection.Backward)
            return false;

        int stepIndex = _stepper.GetActiveIndex();

        switch (stepIndex)
        {
            case 0:
                if (_selectedCustomer == null)
                {
                    Snackbar.Add("Kein Kunde ausgewählt", Severity.Error);
                    return true;
                }
                break;

            case 1:
                bool hasError = false;

                if (_newOrder)
                {
                    if (!_selectedDeadline.HasValue)
                    {
                        hasError = true;
                        Snackbar.Add("Enddatum Auftrag fehlt", Severity.Error);
                    }
                    else if (_selectedOrderDate.HasValue &&
                             _selectedDeadline.Value.TruncateToDayStart() < _selectedOrderDate.Value.TruncateToDayStart())
                    {
                        hasError = true;
                        Snackbar.Add("Enddatum liegt vor Auftragsdatum", Severity.Error);
                    }
                    else if (_selectedDeadline.Value.TruncateToDayStart() < DateTime.Now.TruncateToDayStart())
                    {
                        hasError = true;
                        Snackbar.Add("Enddatum liegt in der Vergangenheit", Severity.Error);
                    }
                }
                else
                {
                    if (_selectedSalesOrder == null)
                    {
                        hasError = true;
                        Snackbar.Add("Kein Verkaufsauftrag ausgewählt", Severity.Error);
                    }
                }

                return hasError;
        }

        // Steps other than 0 and 1 have no forward checks here.
        return false;
    }

    /// <summary>
    /// In new-order mode the deadline is assumed set, as step 1 validation requires; without a
    /// selected order the current time is used.
    /// </summary>
    private DateTimeOffset GetDeadline()
    {
        if (NewOrder)
            return _selectedDeadline!.Value;
        return _selectedSalesOrder?.SalesOrder.Deadline ?? DateTimeOffset.Now;
    }

    private async Task LoadExistingInfo()
    {
        // long.Parse throws FormatException for a non-numeric ImportId, unlike the TryParse used
        // when loading.
        ExistingAssembliesRequest request = new ExistingAssembliesRequest(
            long.Parse(ImportId),
            _selectedSalesOrder?.SalesOrder,
            Status.ToString(),
            SelectedCustomer!.CustomerId,
            GetDeadline());

        _existingAssemblies = await ApiService.GetExistingAssemblyInfo(request);
    }

    private async Task ExecuteImport(bool overwrite)
    {
        try
        {
            BusyProvider.IsBusy();

            SalesOrderDto? salesOrder = _selectedSalesOrder?.SalesOrder;
            // Stops with an error when the chosen mode gives no deadline, before any order is
            // built.
            DateTimeOffset? deadLine = NewOrder ? _selectedDeadline : salesOrder?.Deadline;

            if (deadLine is null)
            {
                Snackbar.Add("Invalides Enddatum", Severity.Error);
                return;
            }

            if (NewOrder)
            {
                // A new order is built locally with Id -1, a random UUID as external id and
                // ExistsInCustomerErp false; for new orders the deadline passed to the import is
                // the local deadline converted to UTC using the local offset on that date.
                salesOrder = new SalesOrderDto(
                    Id: -1,
                    CustomerId: _selectedCustomer!.CustomerId,
                    ExtSalesOrderId: Uuid.NewRandom().ToString(),
                    Type: GetSalesOrderType(Status),
                    ExistsInCustomerErp: false,
                    PurchaseOrderNumber: _orderNumber,
                    Notes: null,
                    Deadline: _selectedDeadline!.Value.ToUtc().ToDateTimeOffset(null),
                    OrderDate: Status == OrderStatus.Auftrag ? _selectedOrderDate!.Value.ToUtc().ToDateTimeOffset(null) : null,
                    Status: "draft"
                );
            }

            (long? assemblyId, List<ApiErrorMessage> errors) = await ApiService.ExecuteImport(
                long.Parse(ImportId),
                salesOrder!,
                Status,
                NewOrder ? new DateTimeOffset(_selectedDeadline!.Value, TimeZoneInfo.Local.GetUtcOffset(_selectedDeadline.Value)).ToUniversalTime() : salesOrder!.Deadline,
                overwrite
            );

            // A null assembly id means the import failed; each error's severity string maps to a
            // snackbar severity, with unknown values shown as Normal.
            if (assemblyId == null)
            {
                foreach (var error in errors)
                {
                    var severity = error.Severity switch
                    {
                        "Info" => Severity.Info,
                        "Warning" => Severity.Warning,
                        "Error" => Severity.Error,
                        _ => Severity.Normal
                    };
                    Snackbar.Add(error.Message, severity);
                }

                return;
            }

            // On success the user moves to the new assembly's edit page in the browser history,
            // without a full reload.
            NavigationManager.NavigateTo(Routes.AssemblyEditWithDirtyFlag(assemblyId.Value), replace: false, forceLoad: false);
        }
        finally
        {
            BusyProvider.IsNotBusy();
        }
    }

    /// <summary>
    /// Counts orders for one customer with the same criteria as
    /// FilterSalesOrderByCustomerAndOrderStatus; a null customer gives 0.
    /// </summary>
    private int GetSalesOrderCount(CustomerDto customer)
    {
        if (customer == null)
        {
            return 0;
        }

        return _salesOrdersWithCustomer
            .Where(salesOrder => salesOrder.SalesOrder.ExistsInCustomerErp)
            .Where(salesOrder => salesOrder.Customer.CustomerId == (customer?.CustomerId ?? -1))
            .Where(salesOrder => salesOrder.SalesOrder.Type == GetSalesOrderType(Status))
            .Count();
    }

    /// <summary>
    /// Maps the order status to the type string stored on sales orders.
    /// </summary>
    private static string GetSalesOrderType(OrderStatus orderStatus)
        => orderStatus switch
        {
            OrderStatus.Offerte => "offer",
            OrderStatus.Auftrag => "order",
            _ => string.Empty
        };

    /// <summary>
    /// Pairs a sales order with its resolved customer so the grid can filter and display customer
    /// fields.
    /// </summary>
    private record SalesOrderWithCustomer(
        SalesOrderDto SalesOrder,
        CustomerDto Customer
    );

    /// <summary>
    /// Stops the polling timer so no further polls run after the component is removed.
    /// </summary>
    public void Dispose()
    {
        _salesOrderPollingSubscription?.Dispose();
    }
}
