// Stand-in for Unity.VisualScripting.LinqUtility (Visual Scripting package): DistinctBy, which netstandard2.1 lacks.
using System;
using System.Collections.Generic;

namespace Unity.VisualScripting
{
    public static class LinqUtility
    {
        // Keeps the first element for each key; a null key counts as one key.
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in source)
                if (seen.Add(keySelector(item))) yield return item;
        }
    }
}
