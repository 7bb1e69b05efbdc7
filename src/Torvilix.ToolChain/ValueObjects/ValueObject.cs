/*
 * Base for value-equality types: subclasses define equality and hashing, and Equals, == and !=
 * route to them.
 */
namespace Torvilix.ToolChain.ValueObjects;

public abstract class ValueObject<T> where T : ValueObject<T>
{
    protected abstract bool EqualsCore(T? other);

    protected abstract int GetHashCodeCore();

    public override bool Equals(object? obj) => obj is T other && EqualsCore(other);

    public override int GetHashCode() => GetHashCodeCore();

    /// <summary>
    /// Two nulls are equal; a null on the left against a non-null value is false.
    /// </summary>
    public static bool operator ==(ValueObject<T>? a, ValueObject<T>? b) => a is null ? b is null : a.Equals(b);

    public static bool operator !=(ValueObject<T>? a, ValueObject<T>? b) => !(a == b);
}
