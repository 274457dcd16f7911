using System;

namespace A1207AndroidApp.Utils
{
    public static class EnumHelper
    {
        /// <summary>
        /// Cycles through declaration order and wraps to the first value. A value that is not
        /// defined gives index -1, which yields the first value.
        /// </summary>
        public static T NextValue<T>(this T src) where T : struct
        {
            if (!typeof(T).IsEnum) throw new ArgumentException(string.Format("Argumnent {0} is not an Enum", typeof(T).FullName));

            T[] Arr = (T[])Enum.GetValues(src.GetType());
            int j = Array.IndexOf<T>(Arr, src) + 1;
            if (j < Arr.Length)
                return Arr[j];
            return Arr[0];
        }

        /// <summary>
        /// Wraps to the last value. A value that is not defined gives index -2, which also yields
        /// the last value.
        /// </summary>
        public static T PrevValue<T>(this T src) where T : struct
        {
            if (!typeof(T).IsEnum) throw new ArgumentException(string.Format("Argumnent {0} is not an Enum", typeof(T).FullName));

            T[] Arr = (T[])Enum.GetValues(src.GetType());
            int j = Array.IndexOf<T>(Arr, src) - 1;
            if (j >= 0)
                return Arr[j];
            return Arr[Arr.Length - 1];
        }
    }
}
