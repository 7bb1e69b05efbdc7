/*
 * Immutable positional record holding a severity, page and message, compared by value.
 */
namespace Torvilix.ErpLight.Dto;

public record ConfigEvaluationResultDto(string Severity, string Page, string Message);
