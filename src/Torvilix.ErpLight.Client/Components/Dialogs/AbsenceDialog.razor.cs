/*
 * Edits an absence in a MudBlazor dialog. Separate date and time pickers are merged into the
 * model's Start and End, built in local time with that moment's UTC offset. A date change keeps
 * the existing time of day. A time change needs a date to be set first. The form is validated once
 * after the first render, and Save either shows errors or closes the dialog with the edited model,
 * while Cancel dismisses it.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Torvilix.Connectivity.Common.Timing;
using Torvilix.Connectivity.Common;
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Client.Components.Dialogs
{
    public sealed partial class AbsenceDialog : ErpLightComponent
    {
        private readonly string _dateFormat = "dd.MM.yyyy";
        private MudForm? _form;
        private bool _validForm;
        /// <summary>
        /// Set after the first render: true whenever Model.Id is not -1.
        /// </summary>
        private bool _editMode;

        [CascadingParameter]
        public required MudDialogInstance Dialog { get; set; }

        [Parameter]
        [EditorRequired]
        public required AbsenceEditModel Model { get; set; }

        [Parameter]
        [EditorRequired]
        public required List<WorkStationDto> WorkStationDtos { get; set; }

        [Parameter]
        [EditorRequired]
        public required List<WorkerDto> WorkerDtos { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The form reference is assigned only after rendering, so validation runs here to
                // show errors in required fields at once.
                await _form!.Validate();
                _editMode = Model.Id != -1;
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        private void Save()
        {
            // A missing or invalid form re-runs validation to show errors and keeps the dialog
            // open; otherwise the model is returned to the caller.
            if (_form?.IsValid != true)
            {
                _form?.Validate();
                return;
            }
            Dialog.Close(Model);
        }

        private void OnStartDateChanged(DateTime? newDate)
        {
            if (newDate is null) return;
            // Without an existing start, the time of day defaults to midnight; otherwise the
            // current start's local time is kept and only the date changes.
            DateTime time = DateTime.Now.TruncateToDayStart();
            if (Model.Start is not null)
            {
                time = Model.Start.Value.LocalDateTime;
            }
            var newDateTime = new DateTime(newDate.Value.Year, newDate.Value.Month, newDate.Value.Day, time.Hour, time.Minute, time.Second);
            // The offset is taken for the new local moment, so a date across a daylight-saving
            // change gets that date's offset.
            Model.Start = new DateTimeOffset(newDateTime, TimeZoneInfo.Local.GetUtcOffset(newDateTime));
        }

        private void OnStartTimeChanged(TimeSpan? newTime)
        {
            // A time picked before any start date is ignored.
            if (Model.Start is null || newTime is null) return;
            var date = Model.Start.Value.LocalDateTime;
            var newDateTime = new DateTime(date.Year, date.Month, date.Day, newTime.Value.Hours, newTime.Value.Minutes, newTime.Value.Seconds);
            Model.Start = new DateTimeOffset(newDateTime, TimeZoneInfo.Local.GetUtcOffset(newDateTime));
        }

        private void OnEndDateChanged(DateTime? newDate)
        {
            if (newDate is null) return;
            // Default end time is one second before the next midnight, 23:59:59 today, so a new
            // end covers the whole chosen day.
            DateTime time = DateTime.Now.TruncateToDayStart().AddDays(1).AddSeconds(-1);
            if (Model.End is not null)
            {
                time = Model.End.Value.LocalDateTime;
            }
            var newDateTime = new DateTime(newDate.Value.Year, newDate.Value.Month, newDate.Value.Day, time.Hour, time.Minute, time.Second);
            Model.End = new DateTimeOffset(newDateTime, TimeZoneInfo.Local.GetUtcOffset(newDateTime));
        }

        private void OnEndTimeChanged(TimeSpan? newTime)
        {
            if (Model.End is null || newTime is null) return;
            var date = Model.End.Value.LocalDateTime;
            var newDateTime = new DateTime(date.Year, date.Month, date.Day, newTime.Value.Hours, newTime.Value.Minutes, newTime.Value.Seconds);
            Model.End = new DateTimeOffset(newDateTime, TimeZoneInfo.Local.GetUtcOffset(newDateTime));
        }

        private void Cancel()
        {
            Dialog.Cancel();
        }

        /// <summary>
        /// Each id is parsed as long, so a non-numeric id throws. Stations are searched before
        /// workers, so an id found in both shows the station name, and ids found in neither are
        /// dropped.
        /// </summary>
        private string MultiSelectionTextFunc(List<string> resourceIds)
        {
            return string.Join(", ",
                resourceIds
                    .Select(long.Parse)
                    .Select((id) =>
                    {
                        var station = WorkStationDtos.FirstOrDefault(w => w.Id == id);
                        if (station is not null) return station.Name;
                        var worker = WorkerDtos.FirstOrDefault(w => w.Id == id);
                        if (worker is not null) return $"{worker.FirstName} {worker.LastName}";
                        return null;
                    })
                    .WhereNotNull()
            );
        }
    }
}
