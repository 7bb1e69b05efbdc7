/*
 * Runs a two-step import wizard, with the whole component tree built in code. In step one the user
 * picks a deadline, and can start an ERP sync whose progress a five-second timer polls. Entering
 * step two builds a sales order from the raw import and loads a comparison against existing
 * assemblies; once that step reports Completed, the import runs and the page navigates to the new
 * assembly. PreventStepChangeAsync blocks forward moves until the deadline and comparison are
 * valid. The shared fields _selectedDeadline, _salesOrder, _existingAssemblies and _step2Error
 * carry data between the steps, and Dispose stops the polling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Torvilix.Connectivity.Common.Entities.SimpleUnion;
using Torvilix.Connectivity.Common.Timing;
using Torvilix.ErpLight.Dto;
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudExtensions;
using MudExtensions.Utilities;
using Newtonsoft.Json.Linq;
using static System.String;

namespace Torvilix.ErpLight.Client.Components.Steppers;

public sealed class ZeroAdmin : ErpLightComponent, IDisposable
{
	/// <summary>
	/// Error codes for step-two failures; BuildCheckStep shows its error panel only when
	/// _step2Error carries one of these two codes.
	/// </summary>
	private const int ImportParseError = 1;
	private const int CustomerDoesNotExist = 2;

    private const string CalendarIcon = Icons.Material.Filled.CalendarMonth;
    private const string CheckIcon = Icons.Material.Filled.Check;

    [Parameter]
    [EditorRequired]
    public required string ImportId { get; set; }

    [Parameter]
    [EditorRequired]
    public required StepperLocalizedStrings LocalizedStrings { get; set; }
    
    /// <summary>
    /// Null until a date is picked. GetSalesOrder, ExecuteImport and the "Enddatum" column
    /// dereference it with !, which relies on PreventStepChangeAsync blocking the move out of step
    /// 0 while it has no value.
    /// </summary>
    private DateTime? _selectedDeadline = null;
    private ExistingAssembliesInfoDto? _existingAssemblies;
    private SalesOrderDto? _salesOrder;
    private CustomerDto? _customer;
    /// <summary>
    /// Placeholder instance, replaced by the reference capture in BuildRenderTree once the stepper
    /// renders.
    /// </summary>
    private MudExtensions.MudStepperExtended _stepper = new();
    /// <summary>
    /// Placeholder, replaced by the capture in BuildDeadlineStep so Validate runs on the rendered
    /// form.
    /// </summary>
    private MudForm _deadLineForm = new();

    /// <summary>
    /// Set by LoadComparisonInfo when no sales order could be built; while it is non-null,
    /// PreventStepChangeAsync blocks moving forward from step 1.
    /// </summary>
    private Error? _step2Error = null;
    /// <summary>
    /// Starts at -1 so the first step-change notification, even for index 0, is never skipped by
    /// the same-index guard.
    /// </summary>
    private int _lastStep = -1;

    protected override async Task OnInitializedAsync()
    {
	    // Zero due time makes the first poll immediate, then one every five seconds; InvokeAsync
	    // runs PollSyncState in the component's dispatcher so its StateHasChanged call is
	    // permitted. The tick count is ignored.
	    _salesOrderPollingSubscription = Observable.Timer(TimeSpan.Zero, TimeSpan.FromSeconds(5))
	                                     .Subscribe(x => InvokeAsync(() => PollSyncState(x)));
	    
	    await base.OnInitializedAsync();
    }

    private IDisposable? _salesOrderPollingSubscription;
    /// <summary>
    /// MinValue makes any reported finish time count as new, so the first poll that sees one
    /// records it and hides the spinner.
    /// </summary>
    private DateTimeOffset _lastSyncFinish = DateTimeOffset.MinValue;
    
    public void Dispose()
    {
	    // Ends the timer; without this, polling and re-rendering would continue after the
	    // component is removed.
	    _salesOrderPollingSubscription?.Dispose();
    }

    private async Task PollSyncState(long _)
    {
	    _syncUpdate = await ApiService.GetSalesOrderSyncState();

	    // A changed finish time means a sync completed since the last poll. Example: the spinner
	    // is shown and LastFinish moves from 10:00 to 10:05, so the spinner is hidden; an
	    // unchanged time leaves it showing.
	    if (_syncUpdate?.LastFinish != null && _syncUpdate.LastFinish != _lastSyncFinish)
	    {
		    _lastSyncFinish = _syncUpdate.LastFinish.Value;
		    _showSpinner = false;
	    }
	    
	    // Re-renders on every tick so the sync bar shows the latest finish time.
	    StateHasChanged();
    }

    private async Task SyncSalesOrders()
    {
	    await ApiService.SyncSalesOrders();
	    // Set only after the request returns; only PollSyncState clears it again, after seeing a
	    // new finish time.
	    _showSpinner = true;
    }
    private SyncUpdateDto? _syncUpdate;
    private bool _showSpinner;

    private string GetCustomerName()
    {
	    return _customer?.Name ?? string.Empty;
    }
    
    /// <summary>
    /// Builds an unsaved sales order from the raw import JSON. Missing offer fields fall back to
    /// "unbekannt", "draft" or "offer". It sets _customer as a side effect, and returns an Error
    /// for a non-numeric ImportId or an unknown customer number.
    /// </summary>
    private async Task<Result<SalesOrderDto>> GetSalesOrder()
    {
	    // Example: ImportId "abc" fails to parse and yields an error with code ImportParseError
	    // before any API call.
	    if(!long.TryParse(ImportId, out var importIdLong))
		    return new Error<SalesOrderDto>($"Die ImportId [{ImportId}] konnte nicht übersetzt werden (keine natürliche Zahl)", ImportParseError);

	    var content = await ApiService.GetRawImportById(importIdLong);
	    var customerNumber = content.SelectToken("customerNumber")?.Value<string>();
	    var offerNumber = content.SelectToken("offerNumber")?.Value<string>() ?? "unbekannt";
	    var offerName = content.SelectToken("offerName")?.Value<string>() ?? "unbekannt";
	    var offerState = content.SelectToken("offerState")?.Value<string>() ?? "draft";
	    var offerType = content.SelectToken("offerType")?.Value<string>() ?? "offer";

	    var customers = await ApiService.GetCustomers();
	    // A missing customerNumber token leaves it null, so only a customer whose Number is also
	    // null would match.
	    _customer = customers.FirstOrDefault(customer => customer.Number == customerNumber);

	    if (_customer == null)
		    return new Error<SalesOrderDto>($"Der im Import angegebene Kunde mit Nummer [{customerNumber}] existiert nicht", CustomerDoesNotExist);

	    // The deadline is converted to UTC; the ! depends on step 0 having required a date.
	    return new Success<SalesOrderDto>(new(-1, 
		    _customer.CustomerId, 
		    offerNumber,
		    offerType,
		    false,
		    offerName,
		    null, 
		    _selectedDeadline!.Value.ToUtc().ToDateTimeOffset(),
		    null, 
		    offerState));
    }

    /// <summary>
    /// Called by the stepper on every active-step change. A repeated index is ignored, and entering
    /// index 1 (the check step) loads the comparison data. The busy flag is always cleared in
    /// finally, even if loading throws.
    /// </summary>
    private async Task OnActiveStepChanged(int newStepIndex)
    {
	    if(_lastStep == newStepIndex)
		    return;

	    BusyProvider.IsBusy();
	    try
	    {
		    if (newStepIndex == 1)
			    await LoadComparisonInfo();
		    // Updated only after a successful load, so a failed load is retried on the next
		    // notification for the same step.
		    _lastStep = newStepIndex;

		    await _stepper.ActiveStepChanged.InvokeAsync();
	    }
	    finally
	    {
		    BusyProvider.IsNotBusy();
	    }
    }

    /// <summary>
    /// Only the Completed status runs the import, and it never overwrites; other statuses do
    /// nothing.
    /// </summary>
    private async Task ExistingInfoStepChanged(StepStatus status)
    {
	    if (status != StepStatus.Completed)
		    return;
	    
	    await ExecuteImport(false);
    }

    /// <summary>
    /// Returns true to block the change. Backward moves are never blocked. Step 0 needs a valid
    /// form, a set date and a date not before today, compared by day start. Example: today is the
    /// 15th, so a deadline of the 14th at 23:00 is blocked with a snackbar, while the 15th at any
    /// time passes.
    /// </summary>
    private async Task<bool> PreventStepChangeAsync(StepChangeDirection direction, int step)
    {
	    if (direction == StepChangeDirection.Backward)
		    return false;

	    switch (_stepper.GetActiveIndex())
	    {
		    case 0:
			    await _deadLineForm.Validate();

			    if (!_deadLineForm.IsValid || !_selectedDeadline.HasValue)
				    return true;
			    
			    if (_selectedDeadline.Value.TruncateToDayStart() < DateTime.Now.TruncateToDayStart())
			    {
				    Snackbar.Add("Enddatum liegt in der Vergangenheit", Severity.Error);
				    return true;
			    }
			    
			    return false;
		    case 1:
			    // Step 1 stays blocked while a comparison error is present.
			    return _step2Error != null;
		    default:
			    return false;
	    }
    }

    private async Task LoadComparisonInfo()
    {
	    // Success stores the order and fetches the existing-assembly comparison. Error clears both
	    // and keeps the message and code for BuildCheckStep and PreventStepChangeAsync.
	    switch (await GetSalesOrder())
	    {
		    case Success<SalesOrderDto> success:
		    {
				_salesOrder = success.Data;
				var request = new ExistingAssembliesRequest(long.Parse(ImportId), 
					_salesOrder, 
					OrderStatus.Import.ToString(), 
					_salesOrder.CustomerId, 
					_selectedDeadline ?? DateTimeOffset.Now);

				_existingAssemblies = await ApiService.GetExistingAssemblyInfo(request);
				_step2Error = null;

				break;
		    }
		    case Error<SalesOrderDto> e:
				_salesOrder = null;
				_existingAssemblies = null;
				_step2Error = new Error(e.Message, e.ErrorCode);
				break;
	    }
    }

    /// <summary>
    /// Sends the import; a null id means it failed and the returned messages are shown. Otherwise
    /// the page navigates to the new assembly's edit route. The busy flag is cleared in finally.
    /// </summary>
    private async Task ExecuteImport(bool overwrite)
    {
	    BusyProvider.IsBusy();

	    try
	    {
		    var (id, messages) = await ApiService.ExecuteImport(long.Parse(ImportId), 
			    _salesOrder!, 
			    OrderStatus.Import, 
			    _selectedDeadline!.Value.ToUniversalTime(),
			    overwrite);

		    if (id == null)
		    {
			    foreach (var apiErrorMessage in messages)
			    {
				    // Case-sensitive mapping: "Warning" becomes Severity.Warning, while "warning"
				    // or any unknown text falls back to Severity.Normal.
				    var severity = apiErrorMessage.Severity switch
				    {
					    "Info" => Severity.Info,
					    "Warning" => Severity.Warning,
					    "Error" => Severity.Error,
					    _ => Severity.Normal
				    };
				    Snackbar.Add(apiErrorMessage.Message, severity);
			    }
			    return;
		    }
		    
		    NavigationManager.NavigateTo(Routes.AssemblyEditWithDirtyFlag(id.Value));
	    }
	    finally
	    {
		    BusyProvider.IsNotBusy();    
	    }
    }

    /// <summary>
    /// Sequence numbers are fixed literals for each builder scope so the diffing stays stable
    /// across renders; nested fragments restart at 0 in their own builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
	    builder.OpenComponent<MudStepperExtended>(0);
	    builder.AddComponentParameter(1, "Color", Color.Primary);
	    builder.AddComponentParameter(2, "Variant", Variant.Filled);
	    builder.AddComponentParameter(3, "PreventStepChangeAsync", new Func<StepChangeDirection, int, Task<bool>>(PreventStepChangeAsync));
	    builder.AddComponentParameter(4, "LocalizedStrings", LocalizedStrings);
	    builder.AddComponentParameter(5, "HeaderBadgeView", HeaderBadgeView.GreyOutIncomplete);
	    builder.AddComponentParameter(6, "HeaderSize", Size.Large);
	    builder.AddComponentParameter(7, "HeaderTextView", HeaderTextView.OnlyActiveText);
	    builder.AddComponentParameter(8, "ActiveStepChanged", EventCallback.Factory.Create<int>(this, OnActiveStepChanged));
	    builder.AddComponentParameter(9, "ShowStepResultIndicator", true);
	    builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(steps =>
	    {
		    steps.OpenComponent<MudStepExtended>(0);
		    steps.AddComponentParameter(1, "Title", "Datum auswählen");
		    steps.AddComponentParameter(2, "Number", 1);
		    steps.AddComponentParameter(3, "Icon", CalendarIcon);
		    steps.AddComponentParameter(4, "ChildContent", (RenderFragment)BuildDeadlineStep);
		    steps.CloseComponent();

		    steps.OpenComponent<MudStepExtended>(5);
		    steps.AddComponentParameter(6, "Title", "Prüfen");
		    steps.AddComponentParameter(7, "Number", 2);
		    steps.AddComponentParameter(8, "Icon", CheckIcon);
		    steps.AddComponentParameter(9, "StatusChanged", EventCallback.Factory.Create<StepStatus>(this, ExistingInfoStepChanged));
		    steps.AddComponentParameter(10, "ChildContent", (RenderFragment)BuildCheckStep);
		    steps.CloseComponent();
	    }));
	    // Replaces the placeholder stepper so GetActiveIndex in PreventStepChangeAsync reads the
	    // rendered instance.
	    builder.AddComponentReferenceCapture(11, value => _stepper = (MudStepperExtended)value);
	    builder.CloseComponent();
    }

    private void BuildDeadlineStep(RenderTreeBuilder builder)
    {
	    builder.OpenComponent<MudStack>(0);
	    builder.AddComponentParameter(1, "Row", true);
	    builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
	    builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildSyncBar);
	    builder.CloseComponent();

	    builder.OpenComponent<MudForm>(4);
	    builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(form =>
	    {
		    form.OpenComponent<MudDatePicker>(0);
		    form.AddComponentParameter(1, "Label", "Enddatum");
		    form.AddComponentParameter(2, "Required", true);
		    form.AddComponentParameter(3, "Date", _selectedDeadline);
		    // Manual two-way binding: the callback writes the field and, because it is bound to
		    // this component, triggers a re-render.
		    form.AddComponentParameter(4, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _selectedDeadline = value));
		    form.CloseComponent();
	    }));
	    builder.AddComponentReferenceCapture(6, value => _deadLineForm = (MudForm)value);
	    builder.CloseComponent();
    }

    private void BuildSyncBar(RenderTreeBuilder builder)
    {
	    builder.OpenComponent<MudText>(0);
	    builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Letzter ERP-Abgleich: ")));
	    builder.CloseComponent();

	    builder.OpenComponent<MudText>(2);
	    builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(text =>
		    text.AddContent(0, _syncUpdate?.LastFinish?.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"))));
	    builder.CloseComponent();

	    builder.OpenComponent<MudSpacer>(4);
	    builder.CloseComponent();

	    // The spinner button has no OnClick handler, so no second sync can start while one is
	    // shown as running.
	    if (_showSpinner)
	    {
		    builder.OpenComponent<MudButton>(5);
		    builder.AddComponentParameter(6, "Variant", Variant.Outlined);
		    builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(button =>
		    {
			    button.AddMarkupContent(0, "Datenabgleich mit ERP läuft  ");
			    button.OpenComponent<MudProgressCircular>(1);
			    button.AddComponentParameter(2, "Color", Color.Primary);
			    button.AddComponentParameter(3, "Indeterminate", true);
			    button.AddComponentParameter(4, "Size", Size.Small);
			    button.CloseComponent();
		    }));
		    builder.CloseComponent();
	    }
	    else
	    {
		    builder.OpenComponent<MudButton>(8);
		    builder.AddComponentParameter(9, "Variant", Variant.Outlined);
		    builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SyncSalesOrders));
		    builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(button =>
			    button.AddMarkupContent(0, "Kunden und Verkaufsaufträge mit ERP Synchronisieren")));
		    builder.CloseComponent();
	    }
    }

    private void BuildCheckStep(RenderTreeBuilder builder)
    {
	    // Both known error codes show only the message panel; the return skips the grid and the
	    // CheckStep.
	    if (_step2Error?.ErrorCode is ImportParseError or CustomerDoesNotExist)
	    {
		    builder.OpenComponent<MudStack>(0);
		    builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(stack =>
		    {
			    stack.OpenComponent<MudText>(0);
			    stack.AddComponentParameter(1, "Typo", Typo.h5);
			    stack.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, "Fehler während des Imports:")));
			    stack.CloseComponent();

			    stack.OpenComponent<MudText>(3);
			    stack.AddComponentParameter(4, "Typo", Typo.h6);
			    stack.AddComponentParameter(5, "Color", Color.Error);
			    stack.AddComponentParameter(6, "ChildContent", (RenderFragment)(text => text.AddContent(0, _step2Error?.Message)));
			    stack.CloseComponent();
		    }));
		    builder.CloseComponent();
		    return;
	    }

	    builder.OpenComponent<MudStack>(2);
	    builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(stack =>
	    {
		    stack.OpenComponent<MudText>(0);
		    stack.AddComponentParameter(1, "Typo", Typo.h6);
		    stack.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Zusammenfassung Import:")));
		    stack.CloseComponent();

		    stack.OpenComponent<MudDataGrid<AssemblyDto>>(3);
		    stack.AddComponentParameter(4, "MultiSelection", false);
		    // An empty array keeps the grid renderable before the comparison is loaded or after it
		    // failed.
		    stack.AddComponentParameter(5, "Items", _existingAssemblies?.TempImport ?? Array.Empty<AssemblyDto>());
		    stack.AddComponentParameter(6, "SortMode", SortMode.Multiple);
		    stack.AddComponentParameter(7, "Filterable", false);
		    stack.AddComponentParameter(8, "Hideable", false);
		    stack.AddComponentParameter(9, "Hover", true);
		    stack.AddComponentParameter(10, "Columns", (RenderFragment)(columns =>
		    {
			    AddColumn(columns, 0, assembly => assembly.ProjectName, "Projekt");
			    // Every row shows the same name, because _customer is the single customer resolved
			    // from the import.
			    AddColumn(columns, 1, _ => GetCustomerName(), "Kunde");
			    AddColumn(columns, 2, assembly => assembly.ExtSalesOrderId ?? "Neuer Auftrag", "Verkaufsauftrag");
			    AddColumn(columns, 3, assembly => assembly.ExtPartId, "Artikelnummer");
			    AddColumn(columns, 4, assembly => assembly.ImportTime.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"), "Importzeit");
			    // Every row shows the selected deadline, not a value from the assembly.
			    AddColumn(columns, 5, assembly => _selectedDeadline!.Value.ToString("dd.MM.yyyy"), "Enddatum");
			    AddColumn(columns, 6, assembly => assembly.DrawingNumber, "Zeichnungsnummer");
			    AddColumn(columns, 7, assembly => assembly.RevisionNumber, "Revision");
		    }));
		    stack.CloseComponent();

		    stack.OpenComponent<MudSpacer>(11);
		    stack.CloseComponent();
		    stack.OpenComponent<MudSpacer>(12);
		    stack.CloseComponent();

		    stack.OpenComponent<MudDivider>(13);
		    stack.AddComponentParameter(14, "Class", "mb-4");
		    stack.CloseComponent();

		    stack.OpenComponent<CheckStep>(15);
		    stack.AddComponentParameter(16, "ExistingAssemblies", _existingAssemblies);
		    stack.CloseComponent();
	    }));
	    builder.CloseComponent();
    }

    /// <summary>
    /// The region gives each column its own sequence space: the inner numbers 0-4 repeat across
    /// calls without clashing, while the outer sequence tells the columns apart.
    /// </summary>
    private static void AddColumn(RenderTreeBuilder builder, int sequence, Expression<Func<AssemblyDto, string>> property, string title)
    {
	    builder.OpenRegion(sequence);
	    builder.OpenComponent<PropertyColumn<AssemblyDto, string>>(0);
	    builder.AddComponentParameter(1, "Property", property);
	    builder.AddComponentParameter(2, "Title", title);
	    builder.AddComponentParameter(3, "Sortable", false);
	    builder.AddComponentParameter(4, "Filterable", false);
	    builder.CloseComponent();
	    builder.CloseRegion();
    }
}
