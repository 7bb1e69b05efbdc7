/*
 * Defines FluentValidation rules for a shift plan edit model. Name, times, both dates and at least
 * one weekday are required, and the two dates must be in order. It also exposes a delegate that
 * validates one named property for form fields.
 */
using Torvilix.ErpLight.Client.EditModels;
using FluentValidation;
namespace Torvilix.ErpLight.Client.Validation;

public class ShiftPlanEditModelValidator : AbstractValidator<ShiftPlanEditModel>
{
    public ShiftPlanEditModelValidator()
    {
        RuleFor(s => s.Name)
            .NotEmpty()
            .WithMessage("Name erforderlich");
        RuleFor(s => s.StartTime)
            .NotEmpty()
            .WithMessage("Startzeit erforderlich");

        RuleFor(s => s.EndTime)
            .NotEmpty()
            .WithMessage("Endzeit erforderlich");

        RuleFor(s => s.ValidFrom)
            .NotEmpty()
            .WithMessage("Startdatum erforderlich")
            .Custom((startDate, context) =>
            {
                // Custom still runs after a failed NotEmpty, so the HasValue checks keep a missing
                // date out of the comparison; equal dates pass.
                if (startDate.HasValue)
                {
                    if (context.InstanceToValidate.ValidUntil.HasValue)
                    {
                        if (startDate.Value > context.InstanceToValidate.ValidUntil.Value)
                        {
                            context.AddFailure("Enddatum muss hinter dem Startdatum liegen");
                        }
                    }
                }
            });

        // Mirrors the ValidFrom check, so a reversed range, such as the 10th to the 5th, reports
        // the same message on both fields.
        RuleFor(s => s.ValidUntil)
            .NotEmpty()
            .WithMessage("Enddatum erforderlich")
            .Custom((endDate, context) =>
            {
                if (endDate.HasValue)
                {
                    if (context.InstanceToValidate.ValidFrom.HasValue)
                    {
                        if (endDate.Value < context.InstanceToValidate.ValidFrom.Value)
                        {
                            context.AddFailure("Enddatum muss hinter dem Startdatum liegen");
                        }
                    }
                }
            });

        RuleFor(s => s.SelectedWeekDays)
            .NotEmpty()
            .WithMessage("Mindestens ein Wochentag muss ausgewählt werden");
    }

    /// <summary>
    /// The delegate casts the model object to ShiftPlanEditModel, so any other type throws, and
    /// runs only the rules for the named property.
    /// </summary>
    public Func<object, string, Task<IEnumerable<string>>> ValidateValue
    {
        get
        {
            return async (model, propertyName) =>
            {
            var result = await ValidateAsync(ValidationContext<ShiftPlanEditModel>.CreateWithOptions((ShiftPlanEditModel)model, x => x.IncludeProperties(propertyName)));
            // A valid result maps to an empty array; otherwise the failing messages come back as a
            // lazy sequence.
            if (result.IsValid)
                return Array.Empty<string>();
            return result.Errors.Select(e => e.ErrorMessage);
            };
        }
    }
}
