// Stand-in for CodeBeam.MudBlazor.Extensions' stepper: the stepper's enums.
namespace MudExtensions;

public enum StepStatus { Continued, Completed }

public enum StepChangeDirection { Forward, Backward }

public enum HeaderBadgeView { All, GreyOutIncomplete }

public enum HeaderTextView { NewLine, OnlyActiveText }
