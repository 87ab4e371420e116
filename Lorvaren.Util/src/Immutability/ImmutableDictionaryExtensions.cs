using System.Collections.Immutable;

namespace Lorvaren.Util.Immutability
{
    public static class ImmutableDictionaryExtensions
    {
        public static IImmutableDictionary<TKey, IImmutableSet<TValue>> AddToValueSet<TKey, TValue>(
            this IImmutableDictionary<TKey, IImmutableSet<TValue>> dictionary, TKey key, TValue value)
        {
            var set = dictionary.TryGetValue(key, out var existingSet) ? existingSet : ImmutableHashSet<TValue>.Empty;
            return dictionary.SetItem(key, set.Add(value));
        }

        /// <summary>
        /// Removes the value from the key's set and drops the key when its set becomes empty.
        /// </summary>
        public static IImmutableDictionary<TKey, IImmutableSet<TValue>> RemoveFromValueSet<TKey, TValue>(
            this IImmutableDictionary<TKey, IImmutableSet<TValue>> dictionary, TKey key, TValue value)
        {
            if (!dictionary.TryGetValue(key, out var set))
                return dictionary;

            var newSet = set.Remove(value);
            return newSet.Count == 0 ? dictionary.Remove(key) : dictionary.SetItem(key, newSet);
        }
    }
}
