using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Lorvaren.Util.Collections
{
    public static class CollectionExtensions
    {
        public static bool In<T>(this T item, params T[] items) => items.Contains(item);

        public static bool In<T>(this T item, IEnumerable<T> items) => items.Contains(item);

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> items) where T : class => items.Where(i => i != null);

        public static Maybe<TValue> TryGetValue<TKey, TValue>(this IImmutableDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? Maybe.Create(value) : Maybe<TValue>.Nothing;
        }
    }
}
