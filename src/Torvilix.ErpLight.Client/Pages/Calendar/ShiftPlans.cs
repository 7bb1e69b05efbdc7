/*
 * Blazor page, routed at /calendar/shift-plans and open only to authorized users, that lists shift
 * plans in a MudBlazor data grid with search, sorting, paging, and row buttons to edit or delete.
 * OnInitializedAsync calls LoadData, which fills _shiftPlans from ApiService, and the grid renders
 * straight from that list. Creating or editing puts a ShiftPlanEditModel in _model and opens
 * ShiftPlanDialog; the returned DTO is added or updated through ApiService, and the list is then
 * reloaded. Deleting also reloads the list. GetShifts separately expands one plan into dated
 * start/end pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Torvilix.Connectivity.Common;
using Torvilix.ErpLight.Client.Components.Base;
using Torvilix.ErpLight.Client.Components.Dialogs;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Client.Services.Extensions;
using Torvilix.ErpLight.Client.Validation;
using Torvilix.ErpLight.Dto;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Torvilix.ErpLight.Client.Pages.Calendar
{
    [Route("/calendar/shift-plans")]
    [Authorize]
    public class ShiftPlans : ErpLightComponent
    {
        private List<ShiftPlanDto> _shiftPlans = new();
        private readonly ShiftPlanEditModelValidator _modelValidator = new();
        /// <summary>
        /// The model being edited in the dialog; it is cleared after a successful save and kept
        /// after a failed one.
        /// </summary>
        private ShiftPlanEditModel? _model;
        private IReadOnlyCollection<ShiftPlanDto> _selectedShiftPlans = Array.Empty<ShiftPlanDto>();
        private MudForm? _form;
        private bool _validForm;

        /// <summary>
        /// Assigning a new selection calls StateHasChanged so the page re-renders with it.
        /// </summary>
        private IReadOnlyCollection<ShiftPlanDto> SelectedShiftPlans { get => _selectedShiftPlans;
            set
            {
                _selectedShiftPlans = value;
                StateHasChanged();
            }
        }

        /// <summary>
        /// LoadData resizes this to one flag per loaded shift plan.
        /// </summary>
        private bool[] _included = Array.Empty<bool>();

        protected override async Task OnInitializedAsync()
        {
            // The busy indicator brackets only the first load; later reloads after save or delete
            // run without it.
            BusyProvider.IsBusy();
            await LoadData();
            BusyProvider.IsNotBusy();

            await base.OnInitializedAsync();
        }

        private string _shiftSearchString = string.Empty;
        private List<ShiftPlanDto> _filteredShiftPlanDtos = new();

        /// <summary>
        /// Grid quick filter: a blank or whitespace search shows every row; otherwise a row is kept
        /// only when its Name passes the IsNotNullOrEmptyAndContains check against the search text.
        /// </summary>
        private bool ShiftFilter(ShiftPlanDto shiftPlan)
        {
            return
                string.IsNullOrWhiteSpace(_shiftSearchString) || shiftPlan.Name.IsNotNullOrEmptyAndContains(_shiftSearchString);
        }

        private string GetStartToEndString(ShiftPlanDto shift)
        {
            // ShiftStart and ShiftEnd are formatted with the escaped TimeSpan pattern hh\:mm, so a
            // 6-hour start and a 14-hour end give "06:00 - 14:00".
            return $"{shift.ShiftStart:hh\\:mm} - {shift.ShiftEnd:hh\\:mm}";
        }

        private string GetValidityString(ShiftPlanDto shift)
        {
            // The range is shown as day.month.year for both ends; the grid sorts this column by
            // ValidFrom instead of by this text.
            return $"{shift.ValidFrom:dd.MM.yyyy} - {shift.ValidUntil:dd.MM.yyyy}";
        }

        /// <summary>
        /// Builds the weekday text in Monday-to-Sunday order with German abbreviations, e.g.
        /// Monday, Wednesday and Friday give "Mo, Mi, Fr"; with no day set the result is an empty
        /// string.
        /// </summary>
        private string DisplayDays(ShiftPlanDto shift)
        {
            var list = new List<string>();
            if (shift.Monday) list.Add("Mo");
            if (shift.Tuesday) list.Add("Di");
            if (shift.Wednesday) list.Add("Mi");
            if (shift.Thursday) list.Add("Do");
            if (shift.Friday) list.Add("Fr");
            if (shift.Saturday) list.Add("Sa");
            if (shift.Sunday) list.Add("So");

            return string.Join(", ", list);
        }

        private async Task LoadData()
        {
            // Replaces the whole list each time rather than merging, so a reload after any save or
            // delete shows the server's current state.
            _shiftPlans = await ApiService.GetShiftPlans().ToList();
            _included = new bool[_shiftPlans.Count];

            // InvokeAsync marshals the re-render onto the renderer's context, because LoadData is
            // awaited from init and from event handlers alike.
            await InvokeAsync(StateHasChanged);
        }

        private async Task CreateShiftPlan()
        {
            // A fresh model; the dialog's DTO for it is expected to carry Id -1, which routes it
            // to the add branch below.
            _model = ShiftPlanEditModel.Create();

            await OpenShiftPlanDialog(_model);
        }

        private async Task OpenShiftPlanDialog(ShiftPlanEditModel shiftPlan)
        {
            var options = new DialogOptions
            {
                CloseButton = true, CloseOnEscapeKey = true, BackdropClick = false
            };

            var parameters = new DialogParameters<ShiftPlanDialog>
            {
                { x => x.Model, _model }
            };

            // The first await opens the dialog and the second waits until it closes.
            var result = await (await DialogService.ShowAsync<ShiftPlanDialog>("Schichtplan Editieren", parameters,
                options)).Result;

            // No data means the dialog was closed without saving; the method returns without
            // calling the API or reloading.
            var shiftPlanDto = (ShiftPlanDto?)result?.Data;
            if (shiftPlanDto == null)
                return;

            // Id -1 marks a plan that does not exist on the server yet, so it is added; any other
            // Id is treated as an update.
            if (shiftPlanDto.Id == -1)
            {
                var success = await ApiService.TryAddShiftPlan(shiftPlanDto);
                if (success) _model = null;

                Snackbar.Add(!success ? "Schichtplan konnte nicht hinzugefügt werden." : "Schichtplan hinzugefügt.",
                    !success ? Severity.Error : Severity.Success);
            }
            else
            {
                var success = await ApiService.TryUpdateShiftPlan(shiftPlanDto);
                if (success) _model = null;

                Snackbar.Add(!success ? "Schichtplan konnte nicht geändert werden." : "Schichtplan geändert.",
                    !success ? Severity.Error : Severity.Success);
            }

            // Reloads whether or not the API call succeeded, so the grid never keeps a local
            // change the server did not accept.
            await LoadData();
        }

        private async Task EditShiftPlan(ShiftPlanDto shiftPlan)
        {
            _model = ShiftPlanEditModel.FromDto(shiftPlan);

            await OpenShiftPlanDialog(_model);
        }

        private async Task Delete(ShiftPlanDto shiftPlan)
        {
            var result = await ApiService.TryDeleteShiftPlan(shiftPlan);
            // Any result other than false counts as success and shows the success message.
            Snackbar.Add(result == false ? "Schichtplan konnte nicht gelöscht werden." : "Schichtplan gelöscht.",
                result == false ? Severity.Error : Severity.Success);

            await LoadData();
        }

        /// <summary>
        /// Dropping the model and re-rendering discards any unsaved edit.
        /// </summary>
        private void AbortEdit()
        {
            _model = null;
            StateHasChanged();
        }


        private async Task ScrollToBottom()
        {
            // Waits 200 ms before asking ScrollManager to scroll the "shift-plan-container"
            // element to its bottom.
            await Task.Delay(200);
            await ScrollManager.ScrollToBottomAsync("shift-plan-container");
        }

        record Shift(DateTime Start, DateTime End);

        /// <summary>
        /// Lazily yields one Shift for each day from ValidFrom.Date to ValidUntil.Date, both
        /// inclusive, whose weekday is enabled; if ValidFrom lies after ValidUntil nothing is
        /// yielded.
        /// </summary>
        private static IEnumerable<Shift> GetShifts(ShiftPlanDto shiftPlan)
        {
            // Days that are not enabled become null, so Contains below matches only the enabled
            // weekdays.
            var weekdays = new[]
            {
                shiftPlan.Monday ? DayOfWeek.Monday : (DayOfWeek?)null,
                shiftPlan.Tuesday ? DayOfWeek.Tuesday : (DayOfWeek?)null,
                shiftPlan.Wednesday ? DayOfWeek.Wednesday : (DayOfWeek?)null,
                shiftPlan.Thursday ? DayOfWeek.Thursday : (DayOfWeek?)null,
                shiftPlan.Friday ? DayOfWeek.Friday : (DayOfWeek?)null,
                shiftPlan.Saturday ? DayOfWeek.Saturday : (DayOfWeek?)null,
                shiftPlan.Sunday ? DayOfWeek.Sunday : (DayOfWeek?)null
            };

            // An end at or before the start means the shift crosses midnight; equal times
            // therefore give a 24-hour shift.
            var endsOnNextDay = shiftPlan.ShiftEnd <= shiftPlan.ShiftStart;

            var tempDay = shiftPlan.ValidFrom.Date;
            while (tempDay <= shiftPlan.ValidUntil.Date)
            {
                if (weekdays.Contains(tempDay.DayOfWeek))
                {
                    // Only Hours and Minutes are added, so seconds and any whole-day part of the
                    // TimeSpan are dropped.
                    var start = tempDay.AddHours(shiftPlan.ShiftStart.Hours)
                        .AddMinutes(shiftPlan.ShiftStart.Minutes);

                    var end = tempDay.AddHours(shiftPlan.ShiftEnd.Hours)
                        .AddMinutes(shiftPlan.ShiftEnd.Minutes);

                    // Example: a plan running 22:00 to 06:00 on a Monday yields Monday 22:00 to
                    // Tuesday 06:00.
                    if (endsOnNextDay)
                    {
                        end = end.AddDays(1);
                    }

                    yield return new Shift(start, end);
                }


                tempDay = tempDay.AddDays(1);
            }
        }

        /// <summary>
        /// Sequence numbers are fixed constants so the renderer can match elements between renders;
        /// the toolbar, column and pager builders continue the same numbering in their own ranges.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "MudCalendar");
            builder.AddAttribute(1, "EnableDragItems", "false");
            builder.AddAttribute(2, "Items", "_events");
            builder.CloseElement();

            builder.OpenComponent<MudStack>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<MudButton>(6);
                stackBuilder.AddComponentParameter(7, "Style", "align-self:end");
                stackBuilder.AddComponentParameter(8, "StartIcon", Icons.Material.Filled.Add);
                stackBuilder.AddComponentParameter(9, "Color", Color.Primary);
                stackBuilder.AddComponentParameter(10, "Variant", Variant.Filled);
                stackBuilder.AddComponentParameter(11, "Class", "mb-4");
                // EventCallback.Factory with this as receiver makes the page re-render after the
                // async handler completes.
                stackBuilder.AddComponentParameter(12, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, CreateShiftPlan));
                stackBuilder.AddAttribute(13, "ChildContent",
                    (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(14, "Neue Schicht erstellen")));
                stackBuilder.CloseComponent();

                stackBuilder.OpenComponent<MudDataGrid<ShiftPlanDto>>(16);
                stackBuilder.AddComponentParameter(17, "MultiSelection", false);
                // The grid is given the current list reference, so each LoadData hands it a new
                // list on the next render.
                stackBuilder.AddComponentParameter(18, "Items", _shiftPlans);
                stackBuilder.AddComponentParameter(19, "SortMode", SortMode.Multiple);
                stackBuilder.AddComponentParameter(20, "Filterable", false);
                // Passed as a delegate, so the grid applies ShiftFilter with the current
                // _shiftSearchString each time it filters.
                stackBuilder.AddComponentParameter(21, "QuickFilter", new Func<ShiftPlanDto, bool>(ShiftFilter));
                stackBuilder.AddComponentParameter(22, "Hideable", false);
                stackBuilder.AddComponentParameter(23, "Hover", true);
                stackBuilder.AddComponentParameter(24, "ColumnResizeMode", ResizeMode.Column);
                stackBuilder.AddAttribute(25, "ToolBarContent", (RenderFragment)BuildToolBar);
                stackBuilder.AddAttribute(42, "Columns", (RenderFragment)BuildColumns);
                stackBuilder.AddAttribute(84, "PagerContent", (RenderFragment)BuildPager);
                stackBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(26);
            builder.AddComponentParameter(27, "Typo", Typo.h6);
            builder.AddAttribute(28, "ChildContent",
                (RenderFragment)(textBuilder => textBuilder.AddContent(29, "Geplante Schichten")));
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(31);
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(33);
            builder.AddComponentParameter(34, "Placeholder", "Suche");
            builder.AddComponentParameter(35, "Adornment", Adornment.Start);
            // Immediate pushes every keystroke through ValueChanged, so the quick filter updates
            // while typing instead of on blur.
            builder.AddComponentParameter(36, "Immediate", true);
            builder.AddComponentParameter(37, "AdornmentIcon", Icons.Material.Filled.Search);
            builder.AddComponentParameter(38, "IconSize", Size.Medium);
            builder.AddComponentParameter(39, "Class", "mt-0");
            builder.AddComponentParameter(40, "Value", _shiftSearchString);
            // Setting only the field is enough; the callback created on this triggers the
            // re-render that re-runs the filter.
            builder.AddComponentParameter(41, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => _shiftSearchString = value));
            builder.CloseComponent();
        }

        private void BuildColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PropertyColumn<ShiftPlanDto, string>>(43);
            builder.AddComponentParameter(44, "Property", (Expression<Func<ShiftPlanDto, string>>)(shift => shift.Name));
            builder.AddComponentParameter(45, "Title", "Name");
            builder.AddComponentParameter(46, "Sortable", true);
            builder.AddComponentParameter(47, "Filterable", false);
            builder.AddComponentParameter(48, "CellStyle", "font-weight:bold");
            builder.CloseComponent();

            builder.OpenComponent<PropertyColumn<ShiftPlanDto, string>>(50);
            // The Wochentage column both shows and sorts by the joined abbreviation text, so it
            // sorts alphabetically rather than by weekday.
            builder.AddComponentParameter(51, "Property", (Expression<Func<ShiftPlanDto, string>>)(shift => DisplayDays(shift)));
            builder.AddComponentParameter(52, "Title", "Wochentage");
            builder.AddComponentParameter(53, "Sortable", true);
            builder.AddComponentParameter(54, "Filterable", false);
            builder.CloseComponent();

            builder.OpenComponent<PropertyColumn<ShiftPlanDto, string>>(56);
            builder.AddComponentParameter(57, "Property", (Expression<Func<ShiftPlanDto, string>>)(shift => GetStartToEndString(shift)));
            builder.AddComponentParameter(58, "Title", "Dauer");
            builder.AddComponentParameter(59, "Sortable", true);
            builder.AddComponentParameter(60, "Filterable", false);
            // Sorting on the TimeSpan start rather than the displayed text orders shifts by start
            // time.
            builder.AddComponentParameter(61, "SortBy", new Func<ShiftPlanDto, object>(shift => shift.ShiftStart));
            builder.CloseComponent();

            builder.OpenComponent<PropertyColumn<ShiftPlanDto, string>>(63);
            builder.AddComponentParameter(64, "Property", (Expression<Func<ShiftPlanDto, string>>)(shift => GetValidityString(shift)));
            builder.AddComponentParameter(65, "Title", "Gültigkeitsdauer");
            builder.AddComponentParameter(66, "Sortable", true);
            builder.AddComponentParameter(67, "Filterable", false);
            // Sorting on ValidFrom keeps dates chronological; sorting the dd.MM.yyyy text would
            // order by day of month first.
            builder.AddComponentParameter(68, "SortBy", new Func<ShiftPlanDto, object>(shift => shift.ValidFrom));
            builder.CloseComponent();

            builder.OpenComponent<TemplateColumn<ShiftPlanDto>>(70);
            builder.AddComponentParameter(71, "CellClass", "d-flex justify-end");
            // Each cell's buttons capture context.Item, so Edit and Delete act on that row's plan.
            builder.AddComponentParameter(72, "CellTemplate",
                (RenderFragment<CellContext<ShiftPlanDto>>)(context => cellBuilder =>
                {
                    cellBuilder.OpenComponent<MudStack>(73);
                    cellBuilder.AddComponentParameter(74, "Row", true);
                    cellBuilder.AddAttribute(75, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<MudIconButton>(76);
                        rowBuilder.AddComponentParameter(77, "Icon", Icons.Material.Filled.Edit);
                        rowBuilder.AddComponentParameter(78, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => EditShiftPlan(context.Item)));
                        rowBuilder.CloseComponent();

                        rowBuilder.OpenComponent<MudIconButton>(80);
                        rowBuilder.AddComponentParameter(81, "Icon", Icons.Material.Filled.Delete);
                        rowBuilder.AddComponentParameter(82, "Color", Color.Error);
                        rowBuilder.AddComponentParameter(83, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Item)));
                        rowBuilder.CloseComponent();
                    }));
                    cellBuilder.CloseComponent();
                }));
            builder.CloseComponent();
        }

        private void BuildPager(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDataGridPager<ShiftPlanDto>>(85);
            // int.MaxValue serves as the show-all page size, labelled by AllItemsText.
            builder.AddComponentParameter(86, "PageSizeOptions", new[] { 10, 25, int.MaxValue });
            builder.AddComponentParameter(87, "RowsPerPageString", "Schichten pro Seite:");
            // The pager fills the {first_item}, {last_item} and {all_items} placeholders with the
            // current page's range and the total count.
            builder.AddComponentParameter(88, "InfoFormat", "{first_item}-{last_item} von {all_items}");
            builder.AddComponentParameter(89, "AllItemsText", "Alle");
            builder.CloseComponent();
        }
    }
}
