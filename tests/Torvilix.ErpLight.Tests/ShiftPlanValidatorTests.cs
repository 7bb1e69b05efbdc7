/*
 * Tests ShiftPlanEditModelValidator by starting from a model that passes and breaking one field at
 * a time through the Breaks table. Each case compares the exact list of error messages, in order.
 * A further test checks that ValidateValue reports only the errors of the property it is asked
 * about.
 */
using Torvilix.ErpLight.Client.EditModels;
using Torvilix.ErpLight.Client.Validation;

namespace Torvilix.ErpLight.Tests;

public class ShiftPlanValidatorTests
{
    private const string Order = "Enddatum muss hinter dem Startdatum liegen";

    /// <summary>
    /// Keys are the case names used in the InlineData rows, and each action changes exactly one
    /// field of a valid model.
    /// </summary>
    private static readonly Dictionary<string, Action<ShiftPlanEditModel>> Breaks = new()
    {
        ["ohne Name"] = m => m.Name = " ",
        ["ohne Beginn"] = m => m.StartTime = null,
        ["ohne Ende"] = m => m.EndTime = null,
        ["ohne Gültig ab"] = m => m.ValidFrom = null,
        ["ohne Gültig bis"] = m => m.ValidUntil = null,
        ["Gültig bis vor Gültig ab"] = m => m.ValidUntil = m.ValidFrom!.Value.AddDays(-1),
        ["ohne Wochentag"] = m => m.MondaySelected = false,
    };

    private static ShiftPlanEditModel Valid()
    {
        var model = ShiftPlanEditModel.Create();
        model.Name = "Früh";
        model.StartTime = TimeSpan.FromHours(6);
        model.EndTime = TimeSpan.FromHours(14);
        model.ValidFrom = new DateTime(2024, 1, 1);
        // ValidFrom and ValidUntil fall on the same day, so the passing case expects equal dates
        // to be accepted; the reversed case moves ValidUntil one day before ValidFrom.
        model.ValidUntil = new DateTime(2024, 1, 1);
        model.MondaySelected = true;
        return model;
    }

    [Fact]
    public void CompletePlanIsValid() => Assert.True(new ShiftPlanEditModelValidator().Validate(Valid()).IsValid);

    [Theory]
    [InlineData("ohne Name", "Name erforderlich")]
    [InlineData("ohne Beginn", "Startzeit erforderlich")]
    [InlineData("ohne Ende", "Endzeit erforderlich")]
    [InlineData("ohne Gültig ab", "Startdatum erforderlich")]
    [InlineData("ohne Gültig bis", "Enddatum erforderlich")]
    [InlineData("Gültig bis vor Gültig ab", Order, Order)]
    [InlineData("ohne Wochentag", "Mindestens ein Wochentag muss ausgewählt werden")]
    public void BrokenPlanIsRefused(string broken, params string[] errors)
    {
        var model = Valid();
        Breaks[broken](model);
        Assert.Equal(errors, new ShiftPlanEditModelValidator().Validate(model).Errors.Select(e => e.ErrorMessage));
    }

    [Fact]
    public async Task ValidateValueChecksOnlyTheAskedProperty()
    {
        var model = Valid();
        model.Name = "";
        model.StartTime = null;
        // Name is also empty, yet only the StartTime message is expected, which shows the other
        // property's rules are not run.
        Assert.Equal(["Startzeit erforderlich"], await new ShiftPlanEditModelValidator().ValidateValue(model, nameof(model.StartTime)));
        Assert.Empty(await new ShiftPlanEditModelValidator().ValidateValue(model, nameof(model.EndTime)));
    }
}
