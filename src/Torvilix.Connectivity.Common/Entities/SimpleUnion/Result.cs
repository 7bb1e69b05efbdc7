/*
 * Result<T> holds either Success data or an Error message and code; the non-generic Error does not
 * derive from Result<T>.
 */
namespace Torvilix.Connectivity.Common.Entities.SimpleUnion
{
    public abstract record Result<T>;

    public record Success<T>(T Data) : Result<T>;

    public record Error<T>(string Message, int ErrorCode) : Result<T>;

    public record Error(string Message, int ErrorCode);
}
