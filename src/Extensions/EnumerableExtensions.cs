/*
 * Adds small sequence, dictionary and string helpers as extension methods. FullOuterJoin checks
 * its arguments eagerly and then hands off to a private iterator, so argument errors appear at the
 * call rather than on first enumeration. Trim is itself an iterator, so it checks its arguments
 * only when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.BoiteNoire.Extensions
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Runs at once rather than deferred, unlike LINQ operators.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
        {
            if (sequence == null)
                throw new ArgumentNullException(nameof(sequence));
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            foreach (var i in sequence)
                action(i);
        }

        public static IEnumerable<(TOuter outerItem, TInner innerItem)> FullOuterJoin<TOuter, TInner, TKey>(
            this IEnumerable<TOuter> outer, IEnumerable<TInner> inner,
            Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector)
        {
            if (outer == null)
                throw new ArgumentNullException(nameof(outer));
            if (inner == null)
                throw new ArgumentNullException(nameof(inner));
            if (outerKeySelector == null)
                throw new ArgumentNullException(nameof(outerKeySelector));
            if (innerKeySelector == null)
                throw new ArgumentNullException(nameof(innerKeySelector));

            return FullOuterJoinCore(outer, inner, outerKeySelector, innerKeySelector);
        }

        private static IEnumerable<(TOuter outerItem, TInner innerItem)> FullOuterJoinCore<TOuter, TInner, TKey>(
            this IEnumerable<TOuter> outer, IEnumerable<TInner> inner,
            Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector)
        {
            // Inner items are grouped once by key. Each outer item is paired with every inner item
            // of its key, or with default(TInner) when there is none. Inner groups that no outer
            // item matched then follow, paired with default(TOuter). Example: outer keys [1, 2]
            // and inner keys [2, 3] give (1, default), (2, 2), (default, 3).
            var groupedInner = inner.ToLookup(innerKeySelector);
            // Records the keys matched by any outer item, so the second pass does not emit those
            // inner groups again.
            var joinedKeys = new HashSet<TKey>();
            foreach (var outerItem in outer)
            {
                var joinKey = outerKeySelector(outerItem);
                if (groupedInner.Contains(joinKey))
                {
                    joinedKeys.Add(joinKey);
                    foreach (var innerItem in groupedInner[joinKey])
                        yield return (outerItem, innerItem);
                }
                else
                    yield return (outerItem, default(TInner));
            }
            foreach (var innerGroup in groupedInner)
                if (!joinedKeys.Contains(innerGroup.Key))
                    foreach (var innerItem in innerGroup)
                        yield return (default(TOuter), innerItem);
        }

        /// <summary>
        /// Yields exactly one element, even when source is null.
        /// </summary>
        public static IEnumerable<TSource> AsSequence<TSource>(this TSource source)
        {
            yield return source;
        }

        public static TValue GetOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dic, TKey key)
        {
            if (!dic.TryGetValue(key, out var result))
                return default(TValue);
            return result;
        }

        /// <summary>
        /// Yields at most count items and then trailingElement, but only when the source has more
        /// than count items. For [a, b, c] and count 2 the result is a, b, marker; for [a, b] it is
        /// just a, b.
        /// </summary>
        public static IEnumerable<T> Trim<T>(
            this IEnumerable<T> source,
            int count,
            T trailingElement)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count), count, @"Count must be non-negative.");

            foreach (var item in source)
            {
                if (count == 0)
                {
                    yield return trailingElement;
                    break;
                }

                yield return item;

                count--;
            }
        }

        public static string Join(this IEnumerable<string> items, string separator)
        {
            if (separator == null)
                throw new ArgumentNullException(nameof(separator));

            return string.Join(separator, items);
        }
    }
}
