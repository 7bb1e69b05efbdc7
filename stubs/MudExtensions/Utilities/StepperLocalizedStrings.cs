// Stand-in for CodeBeam.MudBlazor.Extensions' stepper: the button texts.
namespace MudExtensions.Utilities;

public class StepperLocalizedStrings
{
    public string Previous { get; set; } = "Previous";
    public string Next { get; set; } = "Next";
    public string Finish { get; set; } = "Finish";
}
