/*
 * Sequence helpers: two await a Task of a sequence before listing or projecting it, and two filter
 * out nulls or items that match a predicate.
 */
namespace Torvilix.Connectivity.Common
{
    public static class EnumerableExtensions
    {
        public static async Task<List<T>> ToList<T>(this Task<IEnumerable<T>> source) => (await source).ToList();

        public static async Task<IEnumerable<TResult>> Select<T, TResult>(this Task<IEnumerable<T>> source, Func<T, TResult> selector) =>
            (await source).Select(selector);

        /// <summary>
        /// The ! only silences the nullable warning; the Where has already removed the nulls.
        /// </summary>
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> source) where T : class =>
            source.Where(x => x is not null)!;

        public static IEnumerable<T> WhereNot<T>(this IEnumerable<T> source, Func<T, bool> predicate) =>
            source.Where(x => !predicate(x));
    }
}
