/*
 * Inclusive range checks, so both bounds count as inside. For nullable dates, a null value or
 * bound makes the lifted comparison false.
 */
using System;

namespace ClassHelper
{
    public static class CompareHelper
    {
        public static bool IsBetween(this decimal value, decimal from, decimal to)
        {
            return value >= from && value <= to;
        }

        public static bool IsBetween(this DateTime? value, DateTime? from, DateTime? to)
        {
            return value >= from && value <= to;
        }
    }
}
