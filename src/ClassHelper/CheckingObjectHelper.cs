/*
 * Extension that is true only for a non-null sequence with at least one element.
 */
using System.Collections.Generic;
using System.Linq;

namespace ClassHelper
{
    public static class CheckingObjectHelper
    {
        public static bool HasItem<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }
    }
}
