/*
 * Shows one list that merges per-resource absences and public holidays, and lets the user filter,
 * create, edit and delete them through a dialog. LoadData fetches both absence kinds plus work
 * stations and workers, and wraps the DTOs in the private Absence record so one list can hold
 * both. Edit and CreateAbsence set _model and open AbsenceDialog. The model the dialog returns
 * goes to SavePublicHoliday or SaveResourceAbsence, chosen by its PublicHoliday flag, and those
 * add or update depending on whether the Id is -1. Resource names are resolved from the cached
 * work station and worker lists, so they only show after LoadData has run.
 */
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.Components.Dialogs;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Client.Services.Extensions;
using Torvilix.ErpLight.Dto;
using Torvilix.Connectivity.Common;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Pages.Calendar;

public partial class Absences : ErpLightComponent
{
    private string _dateFormat = "dd.MM.yyyy";
    private List<Absence> _absences = [];
    private List<WorkStationDto> _workStations = [];
    private List<WorkerDto> _workers = [];
    private string _absenceSearchString = String.Empty;

    private AbsenceEditModel? _model;
    private MudForm _form;
    private MudExpansionPanels _panels;
    private bool _validForm, _editMode;

    protected override async Task OnInitializedAsync()
    {
        await LoadData();

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// A row passes when the search string is blank, or when its description, type or resolved
    /// resource names contain it. The type is matched by its enum name, so "PublicHoliday" matches
    /// but the German label from GetAbsenceType does not.
    /// </summary>
    private bool AbsenceFilter(Absence absence) =>
        string.IsNullOrWhiteSpace(_absenceSearchString) ||
        absence.Description.IsNotNullOrEmptyAndContains(_absenceSearchString) ||
        absence.Type.ToString().IsNotNullOrEmptyAndContains(_absenceSearchString) ||
        GetResourceNames(absence).IsNotNullOrEmptyAndContains(_absenceSearchString);

    /// <summary>
    /// Maps each absence kind to its German display label.
    /// </summary>
    private string GetAbsenceType(Absence absence) => absence.Type switch
    {
        AbsenceType.ResourceAbsence => "Einzelabwesenheit",
        AbsenceType.PublicHoliday => "Feiertag",
    };

    /// <summary>
    /// Times are converted to local time before formatting, and the escaped colon keeps a literal
    /// ":" whatever the culture. For example, 08:00 to 12:30 local shows as "08:00 - 12:30".
    /// </summary>
    private string GetAbsenceTime(Absence absence) =>
        absence.AllDay ? "Ganzer Tag" : $"{absence.Start.ToLocalTime():HH\\:mm} - {absence.End.ToLocalTime():HH\\:mm}";

    /// <summary>
    /// Both ends are compared after local conversion. A single-day absence shows one date, and a
    /// multi-day one shows start and end joined by " - ".
    /// </summary>
    private string GetAbsenceDate(Absence absence) => absence.Start.ToLocalTime().Date ==
                                                      absence.End.ToLocalTime().Date
        ? $"{absence.Start.ToLocalTime():dd.MM.yyyy}"
        : $"{absence.Start.ToLocalTime():dd.MM.yyyy} - {absence.End.ToLocalTime():dd.MM.yyyy}";

    /// <summary>
    /// Resource absences come first in the merged list, followed by public holidays. The work
    /// station and worker lists loaded here are what GetResourceNames and the dialog rely on.
    /// </summary>
    private async Task LoadData()
    {
        var resourceAbsences = await ApiService.GetResourceAbsences().ToList();
        var publicHolidays = await ApiService.GetPublicHolidays().ToList();
        _absences = resourceAbsences.Select(Absence.FromResourceAbsence).Concat(publicHolidays.Select(Absence.FromPublicHoliday))
            .ToList();
        _workStations = await ApiService.GetWorkStations().ToList();
        _workers = await ApiService.GetWorkers().ToList();
    }

    private async Task Edit(Absence absence)
    {
        // The record is converted back to the DTO of its own kind. Each conversion throws for the
        // other kind, so the switch arms must match Type.
        _model = absence.Type switch
        {
            AbsenceType.ResourceAbsence => AbsenceEditModel.FromDto(absence.ToResourceAbsenceDto()),
            AbsenceType.PublicHoliday => AbsenceEditModel.FromDto(absence.ToPublicHolidayDto()),
            _ => null
        };

        if (_model is null)
        {
            return;
        }

        await OpenAbsenceDialog(_model);
    }

    private async Task Save()
    {
        // If start, end or description is missing, this triggers form validation and saves
        // nothing.
        if (!_model.Start.HasValue || !_model.End.HasValue || _model.Description is null)
        {
            _form?.Validate();
            return;
        }

        // The edit model's PublicHoliday flag picks the save path, and the list is reloaded
        // whether or not the save succeeded.
        if (_model.PublicHoliday)
        {
            var dto = _model.ToPublicHolidayDto();
            await SavePublicHoliday(dto);
        }
        else
        {
            var dto = _model.ToResourceAbsenceDto();
            await SaveResourceAbsence(dto);
        }

        await LoadData();
    }

    private async Task SavePublicHoliday(PublicHolidayDto dto)
    {
        // An Id of -1 marks a holiday that is not stored yet, so it is added; any other Id updates
        // the existing entry. Edit state is cleared only on success, while the snackbar reports
        // either outcome.
        if (dto.Id == -1)
        {
            var success = await ApiService.TryAddPublicHoliday(dto);

            if (success)
            {
                _editMode = false;
                _model = null;
            }

            Snackbar.Add(!success ? "Feiertag konnte nicht hinzugefügt werden." : "Feiertag hinzugefügt.",
                !success ? Severity.Error : Severity.Success);
        }
        else
        {
            var success = await ApiService.TryUpdatePublicHoliday(dto);

            if (success)
            {
                _editMode = false;
                _model = null;
            }

            Snackbar.Add(!success ? "Feiertag konnte nicht geändert werden." : "Feiertag geändert.",
                !success ? Severity.Error : Severity.Success);
        }
    }

    private async Task SaveResourceAbsence(ResourceAbsenceDto dto)
    {
        // Uses the same rule as for holidays: an Id of -1 adds, any other Id updates, and only
        // success clears _editMode and _model.
        if (dto.Id == -1)
        {
            var success = await ApiService.TryAddResourceAbsence(dto);

            if (success)
            {
                _editMode = false;
                _model = null;
            }

            Snackbar.Add(!success ? "Abwesenheit konnte nicht hinzugefügt werden." : "Abwesenheit hinzugefügt.",
                !success ? Severity.Error : Severity.Success);
        }
        else
        {
            var success = await ApiService.TryUpdateResourceAbsence(dto);

            if (success)
            {
                _editMode = false;
                _model = null;
            }

            Snackbar.Add(!success ? "Abwesenheit konnte nicht geändert werden." : "Abwesenheit geändert.",
                !success ? Severity.Error : Severity.Success);
        }
    }

    private async Task Delete(Absence absence)
    {
        // Each kind calls its own delete endpoint. The list reloads only after a successful
        // delete, so a failure leaves the shown rows as they were.
        var success = absence.Type switch
        {
            AbsenceType.ResourceAbsence => await ApiService.TryDeleteResourceAbsence(absence.ToResourceAbsenceDto()),
            AbsenceType.PublicHoliday => await ApiService.TryDeletePublicHoliday(absence.ToPublicHolidayDto()),
            _ => false
        };

        Snackbar.Add(!success ? "Abwesenheit konnte nicht gelöscht werden." : "Abwesenheit gelöscht.",
            !success ? Severity.Error : Severity.Success);

        if (success)
        {
            await LoadData();
        }
    }

    /// <summary>
    /// Public holidays apply to everyone and show "alle". For resource absences, each id is looked
    /// up first among work stations and then among workers, so a station wins if both match. Ids
    /// found in neither list are dropped. For example, ids 3 and 9, where only 3 is a station named
    /// A, give "A".
    /// </summary>
    private string GetResourceNames(Absence absence) =>
        absence.Type == AbsenceType.PublicHoliday
            ? "alle"
            : string.Join(", ",
                absence.ResourceIds.Select(id =>
                {
                    var workStation = _workStations.FirstOrDefault(w => w.Id == id);

                    return workStation is not null
                        ? workStation.Name
                        : _workers.FirstOrDefault(w => w.Id == id) is { } worker
                            ? worker.FirstName + " " + worker.LastName
                            : null;
                }).WhereNotNull());

    /// <summary>
    /// Builds a CSS variable reference to the MudBlazor palette color named by the enum's
    /// description string.
    /// </summary>
    private string GetColor(Color color) => $"var(--mud-palette-{color.ToDescriptionString()})";

    private async Task ScrollToBottom()
    {
        // Waits 200 ms before scrolling, so content rendered in the meantime is included when the
        // container scrolls to its bottom.
        await Task.Delay(200);

        await ScrollManager.ScrollToBottomAsync("shift-plan-container");
    }

    private async Task CreateAbsence()
    {
        // Starts from a fresh edit model and then follows the same dialog path as editing.
        _model = AbsenceEditModel.Create();

        await OpenAbsenceDialog(_model);
    }

    private async Task OpenAbsenceDialog(AbsenceEditModel absence)
    {
        // Clicking the backdrop does not close the dialog; only the close button, Escape or the
        // dialog's own result ends it.
        var options = new DialogOptions { CloseButton = true, CloseOnEscapeKey = true, BackdropClick = false };

        // The dialog gets the _model field together with the cached worker and station lists to
        // choose resources from.
        var parameters = new DialogParameters<AbsenceDialog>
            { { x => x.Model, _model }, { x => x.WorkerDtos, _workers }, { x => x.WorkStationDtos, _workStations } };

        var dialog = await DialogService.ShowAsync<AbsenceDialog>("Absenz Editieren", parameters, options);
        var result = await dialog.Result;

        // A cancelled dialog, or any result that is not an edit model, leaves the data unchanged.
        if (result.Data is not AbsenceEditModel model)
        {
            return;
        }

        if (model.PublicHoliday)
        {
            var dto = model.ToPublicHolidayDto();
            await SavePublicHoliday(dto);
        }
        else
        {
            var dto = model.ToResourceAbsenceDto();
            await SaveResourceAbsence(dto);
        }

        await LoadData();
    }

    /// <summary>
    /// Holds both DTO kinds in one shape; public holidays carry an empty ResourceIds collection.
    /// </summary>
    private record Absence(long Id, string Description, DateTimeOffset Start, DateTimeOffset End, bool AllDay, AbsenceType Type,
        IReadOnlyCollection<long> ResourceIds)
    {
        public static Absence FromResourceAbsence(ResourceAbsenceDto dto) =>
            new(dto.Id, dto.Description, dto.Start, dto.End, dto.AllDay, AbsenceType.ResourceAbsence, dto.ResourceIds);

        public static Absence FromPublicHoliday(PublicHolidayDto dto) =>
            new(dto.Id, dto.Description, dto.Start, dto.End, dto.AllDay, AbsenceType.PublicHoliday, []);

        /// <summary>
        /// Converts back only when Type matches, and throws InvalidOperationException otherwise.
        /// </summary>
        public ResourceAbsenceDto ToResourceAbsenceDto() => Type == AbsenceType.ResourceAbsence
            ? new ResourceAbsenceDto(Id, Description, Start, End, AllDay, ResourceIds)
            : throw new InvalidOperationException();

        public PublicHolidayDto ToPublicHolidayDto() => Type == AbsenceType.PublicHoliday
            ? new PublicHolidayDto(Id, Description, Start, End, AllDay)
            : throw new InvalidOperationException();
    }

    /// <summary>
    /// Tells apart the two sources merged into the list; it drives the labels, the conversions and
    /// which API endpoint is called.
    /// </summary>
    private enum AbsenceType
    {
        ResourceAbsence,
        PublicHoliday,
    }
}
