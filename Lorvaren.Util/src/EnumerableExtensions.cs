using System.Collections.Generic;
using System.Linq;

namespace Lorvaren.Util
{
    public static class EnumerableExtensions
    {
        public static bool EqualsByItems<T>(this IEnumerable<T> items, IEnumerable<T> otherItems)
        {
            if (ReferenceEquals(items, otherItems))
                return true;

            if (items == null || otherItems == null)
                return false;

            return items.SequenceEqual(otherItems);
        }

        public static int GetHashCodeOfItems<T>(this IEnumerable<T> items)
        {
            if (items == null)
                return 0;

            unchecked
            {
                var hashCode = 17;
                foreach (var item in items)
                    hashCode = hashCode * 23 + (item?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public static int GetHashCodeOfOrderedItems<T>(this IEnumerable<T> items, IComparer<T> comparer = null)
        {
            return items?.OrderBy(i => i, comparer ?? Comparer<T>.Default).GetHashCodeOfItems() ?? 0;
        }

        /// <summary>
        /// True if both collections hold the same distinct items in any order. A null collection equals only null.
        /// </summary>
        public static bool SetEquals<T>(this IEnumerable<T> items, IEnumerable<T> otherItems)
        {
            if (ReferenceEquals(items, otherItems))
                return true;

            if (items == null || otherItems == null)
                return false;

            return new HashSet<T>(items).SetEquals(otherItems);
        }
    }
}
