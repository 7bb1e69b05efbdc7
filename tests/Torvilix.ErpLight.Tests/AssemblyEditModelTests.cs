/*
 * Builds an AssemblyEditModel from a fixed assembly, two orders (one of them virtual), one task
 * and lookup lists taken from TaskEditModelTests. It then checks dirty tracking at assembly, order
 * and task level, that ToUpdateDto returns the assembly unchanged and drops virtual orders, and
 * that unknown priority and status texts fall back to defaults. The class sits in the xUnit
 * collection named TaskEditModel, so it does not run in parallel with other classes in that
 * collection.
 */
using Newtonsoft.Json;
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Dto;
using static Torvilix.ErpLight.Tests.TaskEditModelTests;

namespace Torvilix.ErpLight.Tests;

[Collection(nameof(TaskEditModel))]
public class AssemblyEditModelTests
{
    private static readonly DateTimeOffset Deadline = DateTimeOffset.Parse("2024-06-30T10:00:00Z");

    /// <summary>
    /// The .123 milliseconds let the JSON comparison in the update test also catch lost sub-second
    /// precision.
    /// </summary>
    internal static readonly AssemblyDto Assembly = new(1, 5, "VA-5", "BG-1", "Baugruppe", "Projekt", "P-1", "Z-1", "A", 2,
        "High", "Ready", Deadline, "notiz", false, DateTimeOffset.Parse("2024-05-01T08:00:00.123Z"), 1, true, "corr", "Offen");

    internal static OrderDto Order(long id, bool isVirtual) =>
        new(id, 5, 1, null, "BG-1", $"O-{id}", null, $"O-{id}", "Teil", 2, 1.5, "10x10", "P-3", null, null, "Z-3", "B",
            Deadline, 0, "auftragsnotiz", "S235", null, false, isVirtual, 1);

    /// <summary>
    /// Task skill 10 and the record linking VA-5 to customer 7 are the values the tests below
    /// change or read back.
    /// </summary>
    private static AssemblyEditModel Model(AssemblyDto assembly) =>
        AssemblyEditModel.FromDto(assembly, [Order(3, false), Order(4, true)], [], [], [NewTask(3, new TaskSkillDto(10, "human", "full", 0))],
            HumanSkills, MachineSkills, Groups, Workers, Stations,
            [new(5, 7, "VA-5", "order", true, "PO-5", "", Deadline, null, "draft")], [new(7, "K-7", "Kunde AG", "", "", "CH", "8000", "Zürich")]);

    [Theory]
    [InlineData("Baugruppe")]
    [InlineData("Auftrag")]
    [InlineData("Arbeitsschritt")]
    public void ChangeMakesDirty(string changed)
    {
        using var model = Model(Assembly);
        model.SubscribeDirty();
        Assert.False(model.Dirty);
        if (changed == "Baugruppe") model.Priority = Priority.Highest;
        if (changed == "Auftrag") model.Orders[0].Notes = "neu";
        // Moves the only task's human skill from 10 to 12, so a change two levels down must reach
        // the assembly's Dirty.
        if (changed == "Arbeitsschritt") model.Orders[0].Tasks[0].HumanSkillId = 12;
        Assert.True(model.Dirty);
    }

    [Fact]
    public void ResetDirtyAndSameValueIsNoChange()
    {
        using var model = Model(Assembly);
        model.SubscribeDirty();
        model.Notes = "neu";
        model.ResetDirty();
        Assert.False(model.Dirty);
        model.Notes = "neu";
        // 10 is already the task's skill, so neither assignment counts as a change.
        model.Orders[0].Tasks[0].HumanSkillId = 10;
        Assert.False(model.Dirty);
    }

    [Fact]
    public void UpdateDtoKeepsAssemblyAndLeavesOutVirtualOrders()
    {
        using var model = Model(Assembly);
        var update = model.ToUpdateDto();
        Assert.Equal("Kunde AG", model.CustomerName);
        Assert.Equal(JsonConvert.SerializeObject(Assembly), JsonConvert.SerializeObject(update.Assembly));
        // Order 4 was built as virtual, so only order 3 may remain.
        Assert.Equal(JsonConvert.SerializeObject(new[] { Order(3, false) }), JsonConvert.SerializeObject(update.Orders));
        Assert.Equal(3, Assert.Single(update.Tasks).OrderId);
    }

    [Fact]
    public void UnknownPriorityAndStatusFallBack()
    {
        using var model = Model(Assembly with { Priority = "Dringend", OrderStatus = "Unbekannt" });
        Assert.Equal((Priority.Default, OrderStatus.NotStarted), (model.Priority, model.OrderStatus));
    }
}
