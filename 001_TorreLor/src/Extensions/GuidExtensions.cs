/*
 * Emptiness checks for Guid and nullable Guid; a null Guid? counts as empty just like Guid.Empty,
 * so IsNotEmpty needs a non-null, non-zero value.
 */
using System;

namespace TorreLor.Extensions
{
    public static class GuidExtensions
    {
        public static bool IsEmpty(this Guid value)
        {
            return value == Guid.Empty;
        }

        public static bool IsNotEmpty(this Guid value)
        {
            return !value.IsEmpty();
        }

        public static bool IsEmpty(this Guid? value)
        {
            return value.HasValue == false || value.Value == Guid.Empty;
        }

        public static bool IsNotEmpty(this Guid? value)
        {
            return !value.IsEmpty();
        }
    }
}
