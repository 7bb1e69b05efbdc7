/*
 * Drives a stepper that imports without a sales order. The first step collects a deadline, and
 * PreventStepChangeAsync blocks moving forward until the form is valid and the date is not before
 * today. Completing the deadline step loads existing-assembly info for the import. Completing the
 * next step runs the import and either navigates to the new assembly or shows the returned
 * messages. ExecuteImport relies on that gate having set _selectedDeadline.
 */
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Torvilix.ErpLight.Client.Services;
using Torvilix.Connectivity.Common.Timing;
using MudBlazor.Extensions;
using MudExtensions;
using MudExtensions.Utilities;

namespace Torvilix.ErpLight.Client.Components.Steppers
{
    public sealed partial class NoSalesOrder : ErpLightComponent
    {
        /// <summary>
        /// Used only to read the active step index when deciding whether to block a forward move.
        /// </summary>
        private MudStepperExtended _stepper = new();
        private MudForm _deadLineForm = new();

        /// <summary>
        /// Stays null until the user picks a date; the first step cannot be left forward while it
        /// is null.
        /// </summary>
        private DateTime? _selectedDeadline;
        /// <summary>
        /// Filled by LoadExistingInfo once the deadline step completes.
        /// </summary>
        private ExistingAssembliesInfoDto _existingAssemblies;
        
        /// <summary>
        /// Parsed with long.Parse in both API calls, so non-numeric text throws there.
        /// </summary>
        [Parameter, EditorRequired]
        public required string ImportId { get; set; }

        [Parameter, EditorRequired] public required StepperLocalizedStrings LocalizedStrings { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        private async Task DeadlineStepChanged(StepStatus status)
        {
            // Any status other than Completed is ignored, so the info is fetched only once the
            // step is finished.
            if (status != StepStatus.Completed)
                return;
            await LoadExistingInfo();
        }
        
        private async Task ExistingInfoStepChanged(StepStatus status)
        {
            if (status != StepStatus.Completed)
                return;
            // Runs the import with overwrite set to false.
            await ExecuteImport(false);
        }

        /// <summary>
        /// Preventing progress if:
        /// The deadline form is not validated
        /// or the deadline lies in the past
        /// End users can still use the back button
        /// </summary>
        private async Task<bool> PreventStepChangeAsync(StepChangeDirection direction, int step)
        {
            // Returning true blocks the move, so going back is never blocked.
            if (direction == StepChangeDirection.Backward)
                return false;
            // Only step 0 is checked; every later step passes.
            if (_stepper.GetActiveIndex() == 0)
            {
                await _deadLineForm.Validate();
                if (!_deadLineForm.IsValid || _selectedDeadline == null)
                    return true;
                
                // Both sides are truncated before comparing, so a date earlier today still passes
                // and only a previous day is rejected.
                if(_selectedDeadline.Value.TruncateToDayStart() < DateTime.Now.TruncateToDayStart())
                {
                    Snackbar.Add("Enddatum liegt in der Vergangenheit", Severity.Error);
                    return true;
                }
                return false;
            }

            return false;
        }

        private async Task LoadExistingInfo()
        {
            // The finally block clears the busy state even when parsing or the request throws.
            BusyProvider.IsBusy();
            try
            {
                var request = new ExistingAssembliesRequest(
                    long.Parse(ImportId),
                    null,
                    OrderStatus.Import.ToString(), 
                    -1,
                    _selectedDeadline ?? DateTimeOffset.Now);
                _existingAssemblies = await ApiService.GetExistingAssemblyInfo(request);
            }
            finally
            {
                BusyProvider.IsNotBusy();
            }
        }

        private async Task ExecuteImport(bool overwrite)
        {
            BusyProvider.IsBusy();
            try
            {
                var result = await ApiService.ExecuteImport(
                    long.Parse(ImportId),
                    null,
                    OrderStatus.Import,
                    _selectedDeadline!.Value.ToUniversalTime(),
                    overwrite
                );
                // A null assemblyId means no assembly was created, so each message is shown with
                // its mapped severity and unknown severity strings fall back to Normal.
                if (result.assemblyId == null)
                {
                    foreach (ApiErrorMessage message in result.messages)
                    {
                        var severity = message.Severity switch
                        {
                            "Info" => Severity.Info,
                            "Warning" => Severity.Warning,
                            "Error" => Severity.Error,
                            _ => Severity.Normal
                        };
                        Snackbar.Add(message.Message, severity);
                    }
                    return;
                }
                // On success the user is taken to the edit page for the new assembly.
                NavigationManager.NavigateTo(Routes.AssemblyEditWithDirtyFlag(result.assemblyId.Value));
            }
            finally
            {
                BusyProvider.IsNotBusy();
            }
        }
    }
}
