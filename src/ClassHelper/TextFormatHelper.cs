/*
 * String helpers that join a sequence's elements with a separator and format a nullable date,
 * giving null when the date has no value.
 */
using System;
using System.Collections.Generic;

namespace ClassHelper
{
    public static class TextFormatHelper
    {
        public static string StringJoin<T>(this IEnumerable<T> source, string separator)
        {
            return string.Join(separator, source);
        }

        public static string FormatDateTime(this DateTime? value, string format)
        {
            return value?.ToString(format);
        }
    }
}
