/*
 * Edits a shift plan: times, validity dates and the weekdays it applies to. Each weekday flag also
 * adds or removes its day in SelectedWeekDays, so the two stay consistent. FromDto sets the flags
 * through those setters to rebuild the list. ToDto requires times and dates but not a name.
 */
using Torvilix.Connectivity.Common.Timing;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Client.EditModels;

public class ShiftPlanEditModel
{
    /// <summary>
    /// Stays -1 for plans made by Create and is sent as the Id. FromDto replaces it with the stored
    /// id.
    /// </summary>
    private long Id { get; init; } = -1;

    private bool _mondaySelected;
    private bool _tuesdaySelected;
    private bool _wednesdaySelected;
    private bool _thursdaySelected;
    private bool _fridaySelected;
    private bool _saturdaySelected;
    private bool _sundaySelected;

    /// <summary>
    /// The private constructor leaves only Create and FromDto as ways to build the model.
    /// </summary>
    private ShiftPlanEditModel() {}

    public string? Name { get; set; }
    public TimeSpan? StartTime { get; set; }
    public TimeSpan? EndTime { get; set; }

    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidUntil { get; set; }

    /// <summary>
    /// Days appear in the order they were switched on. For example, Monday on, Friday on, Monday
    /// off leaves {Friday}. Each toggle wraps the previous sequence in another deferred LINQ step
    /// rather than building a new collection.
    /// </summary>
    public IEnumerable<DayOfWeek> SelectedWeekDays { get; private set; } = Array.Empty<DayOfWeek>();

    public bool MondaySelected
    {
        get => _mondaySelected;
        set
        {
            // Distinct stops a day from appearing twice when it is set to true repeatedly. Except
            // is a no-op when the day is not present.
            SelectedWeekDays = value
                ? SelectedWeekDays.Append(DayOfWeek.Monday).Distinct()
                : SelectedWeekDays.Except(new[] { DayOfWeek.Monday });
            _mondaySelected = value;
        }
    }

    public bool TuesdaySelected
    {
        get => _tuesdaySelected;
        set
        {
            SelectedWeekDays = value
                ? SelectedWeekDays.Append(DayOfWeek.Tuesday).Distinct()
                : SelectedWeekDays.Except(new[] { DayOfWeek.Tuesday });
            _tuesdaySelected = value;
        }
    }

    public bool WednesdaySelected
    {
        get => _wednesdaySelected;
        set
        {
            SelectedWeekDays = value
                ? SelectedWeekDays.Append(DayOfWeek.Wednesday).Distinct()
                : SelectedWeekDays.Except(new[] { DayOfWeek.Wednesday });
            _wednesdaySelected = value;
        }
    }

    public bool ThursdaySelected
    {
        get => _thursdaySelected;
        set
        {
            SelectedWeekDays = value
                ? SelectedWeekDays.Append(DayOfWeek.Thursday).Distinct()
                : SelectedWeekDays.Except(new[] { DayOfWeek.Thursday });
            _thursdaySelected = value;
        }
    }

    public bool FridaySelected
    {
        get => _fridaySelected;
        set
        {
            SelectedWeekDays = value
                ? SelectedWeekDays.Append(DayOfWeek.Friday).Distinct()
                : SelectedWeekDays.Except(new[] { DayOfWeek.Friday });
            _fridaySelected = value;
        }
    }

    public bool SaturdaySelected
    {
        get => _saturdaySelected;
        set
        {
            SelectedWeekDays = value
                ? SelectedWeekDays.Append(DayOfWeek.Saturday).Distinct()
                : SelectedWeekDays.Except(new[] { DayOfWeek.Saturday });
            _saturdaySelected = value;
        }
    }

    public bool SundaySelected
    {
        get => _sundaySelected;
        set
        {
            SelectedWeekDays = value
                ? SelectedWeekDays.Append(DayOfWeek.Sunday).Distinct()
                : SelectedWeekDays.Except(new[] { DayOfWeek.Sunday });
            _sundaySelected = value;
        }
    }

    /// <summary>
    /// Returns a plan with no days selected, null times and dates, and Id -1. ToDto throws until
    /// StartTime, EndTime, ValidFrom and ValidUntil are set.
    /// </summary>
    public static ShiftPlanEditModel Create()
    {
        return new ShiftPlanEditModel();
    }

    public ShiftPlanDto ToDto()
    {
        // Name is not checked, so a plan with a null name still produces a DTO.
        if (StartTime == null || EndTime == null || ValidFrom == null || ValidUntil == null)
        {
            throw new Exception("invalid data");
        }

        // The day flags are read from the properties, not from SelectedWeekDays.
        return new ShiftPlanDto(
            Id,
            Name,
            MondaySelected,
            TuesdaySelected,
            WednesdaySelected,
            ThursdaySelected,
            FridaySelected,
            SaturdaySelected,
            SundaySelected,
            StartTime.Value,
            EndTime.Value,
            ValidFrom.Value,
            ValidUntil.Value
        );
    }
    
    /// <summary>
    /// Only the date part of the validity bounds is kept. The day flags go through their setters,
    /// so SelectedWeekDays is rebuilt in Monday-to-Sunday order.
    /// </summary>
    public static ShiftPlanEditModel FromDto(ShiftPlanDto shiftPlan)
    {
        return new ShiftPlanEditModel
        {
            Id = shiftPlan.Id,
            Name = shiftPlan.Name,
            StartTime = shiftPlan.ShiftStart,
            EndTime = shiftPlan.ShiftEnd,
            ValidFrom = shiftPlan.ValidFrom.Date,
            ValidUntil = shiftPlan.ValidUntil.Date,
            MondaySelected = shiftPlan.Monday,
            TuesdaySelected = shiftPlan.Tuesday,
            WednesdaySelected = shiftPlan.Wednesday,
            ThursdaySelected = shiftPlan.Thursday,
            FridaySelected = shiftPlan.Friday,
            SaturdaySelected = shiftPlan.Saturday,
            SundaySelected = shiftPlan.Sunday
        };
    }
}
