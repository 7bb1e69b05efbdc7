/*
 * Outcome of an add: Value on success, an Error message on failure; a null Error means success.
 */
namespace Torvilix.ErpLight.Client.Services.Api;

public record AddingResult<T>(T? Value, string? Error)
{
    public static AddingResult<T> Failed(string error) => new(default, error);

    public static AddingResult<T> Succeeded(T value) => new(value, null);
}
