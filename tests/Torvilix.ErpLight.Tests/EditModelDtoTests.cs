/*
 * Table-driven checks of the simpler edit models. Each RoundTrips entry pairs the DTO expected
 * back with a function that loads a DTO into its edit model and converts it back; each Incomplete
 * entry leaves out one required value and must make the conversion throw. The dictionary keys
 * become the theory case names through the TheoryData members. Two further tests keep absence and
 * holiday conversions apart and check that shift-plan weekdays follow the day flags.
 */
using Newtonsoft.Json;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Tests;

public class EditModelDtoTests
{
    private static readonly HumanSkillDto Human = new(3, "Schweissen", 2, false, "H-3");
    private static readonly MachineSkillDto Machine = new(4, "Laser", 2, false, "M-4", "semiautomated");
    private static readonly WorkerDto Worker = new(7, "Anna", "Muster", [3, 12], [5], 2, 45.5, true, false, 1, "W-7", "kc-7");
    private static readonly WorkStationDto Station = new(8, "Laser 1", [4], [5, 6], 2, false, true, 2.5, "A-8");
    /// <summary>
    /// The seven day flags run Monday to Sunday, with Monday, Wednesday and Saturday set, as
    /// ShiftPlanWeekdaysFollowTheFlags expects.
    /// </summary>
    private static readonly ShiftPlanDto Shift = new(9, "Früh", true, false, true, false, false, true, false,
        TimeSpan.FromHours(6), TimeSpan.FromHours(14), new DateTimeOffset(new DateTime(2024, 1, 1)), new DateTimeOffset(new DateTime(2024, 12, 31)));
    private static readonly ResourceAbsenceDto Absence = new(10, "Ferien", DateTimeOffset.Parse("2024-07-01T00:00:00Z"), DateTimeOffset.Parse("2024-07-14T00:00:00Z"), true, [7, 8]);
    private static readonly PublicHolidayDto Holiday = new(11, "Neujahr", DateTimeOffset.Parse("2025-01-01T00:00:00Z"), DateTimeOffset.Parse("2025-01-02T00:00:00Z"), true);
    private static readonly SkillGroupDto Group = new(2, "Fertigung", "Laser;Biegen", false, true, ["1", "4"], true);
    private static readonly GroupingCriteriaTemplateDto Template = new() { Id = 1, Name = "Material", Source = "order", ObjectType = "MaterialId", ProcessType = "Laser", Weight = "hard" };

    private static readonly Dictionary<string, (object Dto, Func<object> Trip)> RoundTrips = new()
    {
        ["Mitarbeiter"] = (Worker, () => WorkerEditModel.FromDto(Worker).ToDto()),
        ["Arbeitsplatz"] = (Station, () => WorkStationEditModel.FromDto(Station).ToDto()),
        ["externer Arbeitsplatz"] = (Station with { External = true, Capacity = -1 }, () => WorkStationEditModel.FromDto(Station with { External = true }).ToDto()),
        ["Schichtplan"] = (Shift, () => ShiftPlanEditModel.FromDto(Shift).ToDto()),
        ["Abwesenheit"] = (Absence, () => AbsenceEditModel.FromDto(Absence).ToResourceAbsenceDto()),
        ["Feiertag"] = (Holiday, () => AbsenceEditModel.FromDto(Holiday).ToPublicHolidayDto()),
        ["Fähigkeitsgruppe"] = (Group, () => SkillGroupEditModel.FromDto(Group).ToDto()),
        ["Gruppierung"] = (Template, () => GroupingCriteriaTemplateEditModel.FromDto(Template).ToDto()),
    };

    private static readonly Dictionary<string, Func<object>> Incomplete = new()
    {
        ["Fähigkeit ohne Name"] = () => HumanSkillEditModel.FromDto(Human with { Name = null! }).ToDto(),
        ["Fähigkeit auf Default ohne Gruppe"] = () => { var m = HumanSkillEditModel.FromDto(Human); m.SetDefault(true); return m.ToDto(); },
        ["Maschinenfähigkeit ohne Gruppe"] = () => MachineSkillEditModel.FromDto(Machine with { SkillGroupId = -1 }).ToDto(),
        ["Mitarbeiter ohne Vorname"] = () => WorkerEditModel.FromDto(Worker with { FirstName = "" }).ToDto(),
        ["Mitarbeiter ohne Fähigkeit"] = () => WorkerEditModel.FromDto(Worker with { SkillIds = [] }).ToDto(),
        ["Mitarbeiter ohne Schichtplan"] = () => WorkerEditModel.FromDto(Worker with { ShiftPlanIds = [] }).ToDto(),
        ["Arbeitsplatz ohne Name"] = () => WorkStationEditModel.FromDto(Station with { Name = "" }).ToDto(),
        ["Arbeitsplatz auf Default ohne Fähigkeit"] = () => { var m = WorkStationEditModel.FromDto(Station); m.SetDefault(true); return m.ToDto(); },
        ["Arbeitsplatz ohne Schichtplan"] = () => WorkStationEditModel.FromDto(Station with { ShiftPlanIds = [] }).ToDto(),
        ["Schichtplan ohne Beginn"] = () => { var m = ShiftPlanEditModel.FromDto(Shift); m.StartTime = null; return m.ToDto(); },
        ["Schichtplan ohne Gültig bis"] = () => { var m = ShiftPlanEditModel.FromDto(Shift); m.ValidUntil = null; return m.ToDto(); },
        ["Abwesenheit ohne Ende"] = () => { var m = AbsenceEditModel.FromDto(Absence); m.End = null; return m.ToResourceAbsenceDto(); },
        ["Feiertag ohne Beschreibung"] = () => { var m = AbsenceEditModel.FromDto(Holiday); m.Description = null; return m.ToPublicHolidayDto(); },
        ["Fähigkeitsgruppe ohne Name"] = () => SkillGroupEditModel.FromDto(Group with { Name = "" }).ToDto(),
        ["Gruppierung ohne Quelle"] = () => GroupingCriteriaTemplateEditModel.FromDto(Template with { Source = null! }).ToDto(),
        ["Ressourcengruppe ohne Name"] = () => ResourceGroupEditModel.FromDto(new ResourceGroupDto(1, "")).ToDto(),
        ["Lagerort ohne Zone"] = () => StockLocationEditModel.FromDto(new StockLocationDto(1, "Regal 1", "Halle", "", "shelf", "L-1")).ToDto(),
    };

    public static TheoryData<string> RoundTripNames => [.. RoundTrips.Keys];
    public static TheoryData<string> IncompleteNames => [.. Incomplete.Keys];

    [Theory, MemberData(nameof(RoundTripNames))]
    public void DtoSurvivesRoundTrip(string name)
    {
        var (dto, trip) = RoundTrips[name];
        // JSON is compared because records holding arrays, as several of these DTOs do, compare
        // those arrays by reference.
        Assert.Equal(JsonConvert.SerializeObject(dto), JsonConvert.SerializeObject(trip()));
    }

    [Theory, MemberData(nameof(IncompleteNames))]
    public void IncompleteModelIsRefused(string name)
    {
        // Assert.Throws checks the exact type, so each case must throw a plain Exception with
        // message invalid data, not a subclass.
        Assert.Equal("invalid data", Assert.Throws<Exception>(Incomplete[name]).Message);
    }

    [Fact]
    public void AbsenceAndHolidayDoNotMix()
    {
        // A mismatched conversion throws InvalidOperationException, distinct from the invalid-data
        // refusal above.
        Assert.Throws<InvalidOperationException>(() => AbsenceEditModel.FromDto(Holiday).ToResourceAbsenceDto());
        Assert.Throws<InvalidOperationException>(() => AbsenceEditModel.FromDto(Absence).ToPublicHolidayDto());
    }

    [Fact]
    public void ShiftPlanWeekdaysFollowTheFlags()
    {
        var model = ShiftPlanEditModel.FromDto(Shift);
        // Order() keeps the check independent of the order in which SelectedWeekDays yields days.
        Assert.Equal([DayOfWeek.Monday, DayOfWeek.Wednesday, DayOfWeek.Saturday], model.SelectedWeekDays.Order());
        model.MondaySelected = false;
        model.SaturdaySelected = true;
        // Clearing Monday and setting the already set Saturday leaves Wednesday and Saturday.
        Assert.Equal([DayOfWeek.Wednesday, DayOfWeek.Saturday], model.SelectedWeekDays.Order());
    }
}
