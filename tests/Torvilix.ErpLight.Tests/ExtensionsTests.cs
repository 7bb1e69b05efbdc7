/*
 * Checks the client's helpers on skill maps and strings: building maps from human and machine
 * skills, filtering by ext type, keeping assigned skills with defaults last, joining selection
 * texts, and the Or and contains helpers.
 */
using Torvilix.ErpLight.Client.Services.Extensions;
using Torvilix.ErpLight.Dto;

namespace Torvilix.ErpLight.Tests;

public class ExtensionsTests
{
    private static readonly List<SkillGroupDto> Groups =
    [
        new(1, "Laser", "Laser;Stanzen", false, false, [], false),
        new(2, "Allgemein", null!, true, false, [], false),
    ];

    [Fact]
    public void SkillMapsTakeTheirGroupAndDropSkillsWithout()
    {
        ResourceSkillMapDto[] expected = [new(10, "Laser Profi", "Laser;Stanzen", false), new(12, "Helfer", "", true)];
        // Skill 11 points at group 9, which is not in Groups, so it is dropped; skill 12 takes
        // group 2's null ext type as an empty string.
        Assert.Equal(expected, new HumanSkillDto[] { new(10, "Laser Profi", 1, false, ""), new(11, "Waise", 9, false, ""), new(12, "Helfer", 2, true, "") }.ToResourceSkillMaps(Groups));
        Assert.Equal(expected, new MachineSkillDto[] { new(10, "Laser Profi", 1, false, "", "manual"), new(11, "Waise", 9, false, "", "manual"), new(12, "Helfer", 2, true, "", "manual") }.ToResourceSkillMaps(Groups));
    }

    [Theory]
    [InlineData("stanzen", true)]
    [InlineData("Laser", true)]
    [InlineData("Las", false)]
    [InlineData("Laser;Stanzen", false)]
    public void ExtTypeFilterMatchesWholeListEntriesOrDefault(string extType, bool matches)
    {
        ResourceSkillMapDto specific = new(1, "Laser Profi", "Laser;Stanzen", false), general = new(2, "Helfer", "", true);
        // Matching ignores case and needs a whole ;-separated entry, and the default map is kept
        // in every case here.
        Assert.Equal(matches ? [specific, general] : [general], new[] { specific, general }.FilterByExtType(extType));
    }

    [Fact]
    public void AssignedSkillsOnlyAndDefaultsLast()
    {
        ResourceSkillMapDto[] maps = [new(1, "Zange", "", true), new(2, "Bohren", "", false), new(3, "Anreissen", "", false), new(4, "Biegen", "", false)];
        WorkerDto worker = new(1, "Anna", "Muster", [1, 2], [], 1, 0, false, false, 1, null, "");
        WorkStationDto station = new(2, "Laser", [3], [], 1, false, false, 1, null);
        // Skill 4 is on no resource and drops out; non-defaults sort by name, Anreissen (3) before
        // Bohren (2), then default Zange (1).
        Assert.Equal([3L, 2L, 1L], maps.WhereAnyResourceAssigned([worker], [station]).OrderByDefaultAndName().Select(m => m.SkillId));
    }

    [Fact]
    public void MultiSelectionTextIsSortedAndJoined() =>
        Assert.Equal("Biegen, Laser, Schweissen", new long[] { 3, 1, 2 }.MultiSelectionTextFunc(id => id switch { 1 => "Schweissen", 2 => "Biegen", _ => "Laser" }));

    [Fact]
    public void OrAndContains()
    {
        Assert.Equal(("a", "b", "b"), ("a".Or("b"), "".Or("b"), ((string?)null).Or("b")));
        Assert.True("Kunde AG".IsNotNullOrEmptyAndContains("kunde"));
        // Null or empty input gives false even for an empty search text.
        Assert.False(((string?)null).IsNotNullOrEmptyAndContains("") || "".IsNotNullOrEmptyAndContains(""));
    }
}
