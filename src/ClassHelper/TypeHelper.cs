/*
 * Gives the underlying type of a nullable type, so int? becomes int; other types come back
 * unchanged.
 */
using System;

namespace ClassHelper
{
    public static class TypeHelper
    {
        public static Type GetTypeNotNullable(this Type type)
        {
            return Nullable.GetUnderlyingType(type) ?? type;
        }
    }
}
