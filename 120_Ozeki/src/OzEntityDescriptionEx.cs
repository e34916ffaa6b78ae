/*
 * Provides a DistinctBy extension that lazily streams a sequence and yields only the first element
 * seen for each key.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public static class OzEntityDescriptionEx
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                // HashSet.Add returns false for a key already seen, so later elements with a
                // repeated key are dropped.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
