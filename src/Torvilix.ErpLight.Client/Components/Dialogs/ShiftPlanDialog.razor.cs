/*
 * Code-behind for a dialog that edits a shift plan model and hands the result back to the caller.
 * Each weekday property writes straight to the matching flag on the model and re-runs form
 * validation, so rules that depend on the selected days are rechecked whenever a box changes. The
 * form is validated once after the first render, before the user edits anything. Save returns a
 * DTO through the dialog only when the times, the validity dates and at least one weekday are set.
 * Cancel closes the dialog with no result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Client.Validation;
using Torvilix.ErpLight.Dto;
using Torvilix.ErpLight.Client.Components.Base;

namespace Torvilix.ErpLight.Client.Components.Dialogs
{
    public sealed partial class ShiftPlanDialog : ErpLightComponent
    {
        private readonly string _dateFormat = "dd.MM.yyyy";
        private bool _validForm;
        private MudForm _form = null!;
        private readonly ShiftPlanEditModelValidator _modelValidator = new();

        [CascadingParameter] public required MudDialogInstance Dialog { get; set; }
        [Parameter][EditorRequired] public required ShiftPlanEditModel Model { get; set; }

        /// <summary>
        /// Writing this property updates the model flag first, so the validation that follows sees
        /// the new selection; for example, clearing the last checked day should bring back the
        /// missing-weekday error at once.
        /// </summary>
        private bool Monday 
        { 
            get => Model.MondaySelected; 
            set 
            { 
                Model.MondaySelected = value; 
                _form.Validate(); 
            } 
        }

        private bool Tuesday 
        { 
            get => Model.TuesdaySelected; 
            set 
            { 
                Model.TuesdaySelected = value; 
                _form.Validate(); 
            } 
        }

        private bool Wednesday 
        { 
            get => Model.WednesdaySelected; 
            set 
            { 
                Model.WednesdaySelected = value; 
                _form.Validate(); 
            } 
        }

        private bool Thursday 
        { 
            get => Model.ThursdaySelected; 
            set 
            { 
                Model.ThursdaySelected = value; 
                _form.Validate(); 
            } 
        }

        private bool Friday 
        { 
            get => Model.FridaySelected; 
            set 
            { 
                Model.FridaySelected = value; 
                _form.Validate(); 
            } 
        }

        private bool Saturday 
        { 
            get => Model.SaturdaySelected; 
            set 
            { 
                Model.SaturdaySelected = value; 
                _form.Validate(); 
            } 
        }

        private bool Sunday 
        { 
            get => Model.SundaySelected; 
            set 
            { 
                Model.SundaySelected = value; 
                _form.Validate(); 
            } 
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Validating on the first render only shows the errors for an empty or incomplete
            // model as soon as the dialog opens; later renders skip this.
            if (firstRender)
            {
                await _form.Validate();
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        private void Save()
        {
            // If any of the four nullable values is missing or no weekday is chosen, the form is
            // validated to show the errors and the dialog stays open.
            if (!Model.StartTime.HasValue || !Model.EndTime.HasValue 
                || !Model.ValidFrom.HasValue || !Model.ValidUntil.HasValue
                || Model.SelectedWeekDays.Any() == false)
            {
                _form?.Validate();
                return;
            }

            // The model is converted to the DTO only after the guard passes, and that DTO becomes
            // the dialog's result.
            ShiftPlanDto dto = Model.ToDto();
            Dialog.Close(dto);
        }

        private void Cancel() => Dialog.Cancel();
    }
}
