/*
 * Steps an enum value to the next or previous value in Enum.GetValues order, wrapping around at
 * either end.
 */
using System;

namespace A1207AndroidApp.Utils
{
    public static class EnumHelper
    {
        public static T NextValue<T>(this T src) where T : struct
        {
            if (!typeof(T).IsEnum) throw new ArgumentException(string.Format("Argumnent {0} is not an Enum", typeof(T).FullName));

            T[] values = (T[])Enum.GetValues(src.GetType());
            // An undefined value makes IndexOf return -1, so NextValue returns the first value;
            // duplicate numeric values resolve to their first match.
            int index = Array.IndexOf<T>(values, src) + 1;
            if (index < values.Length)
                return values[index];
            return values[0];
        }

        public static T PrevValue<T>(this T src) where T : struct
        {
            if (!typeof(T).IsEnum) throw new ArgumentException(string.Format("Argumnent {0} is not an Enum", typeof(T).FullName));

            T[] values = (T[])Enum.GetValues(src.GetType());
            // For an undefined value the index becomes -2, so PrevValue returns the last value.
            int index = Array.IndexOf<T>(values, src) - 1;
            if (index >= 0)
                return values[index];
            return values[values.Length - 1];
        }
    }
}
