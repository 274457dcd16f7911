/*
 * Small array utilities: filled-array factories, linear min and max scans that return index and
 * value through out parameters, and extension methods that copy or overwrite an inclusive range or
 * rotate by one position.
 */
using System;
using System.Linq;

namespace A1207AndroidApp.Utils
{
    public static class ArrayHelper
    {
        public static T[] InitArray<T>(int length, T value)
        {
            var arr = new T[length];
            for (var i = 0; i < length; i++)
            {
                arr[i] = value;
            }
            return arr;
        }

        /// <summary>
        /// Convert.ChangeType turns the int literal into T, so T must be a type that 0 converts to,
        /// otherwise the call throws.
        /// </summary>
        public static T[] InitZerosArray<T>(int length)
        {
            return InitArray(length, (T)Convert.ChangeType(0, typeof(T)));
        }

        public static T[] InitOnesArray<T>(int length)
        {
            return InitArray(length, (T)Convert.ChangeType(1, typeof(T)));
        }

        /// <summary>
        /// The strict comparison keeps the first index on ties, and an empty array leaves index 0
        /// with double.MaxValue.
        /// </summary>
        public static void Min(double[] array, out int minIndex, out double minValue)
        {
            minIndex = 0;
            minValue = double.MaxValue;

            var N = array.Length;
            for (var i = 0; i < N; i++)
            {
                if (array[i] < minValue)
                {
                    minIndex = i;
                    minValue = array[i];
                }
            }
        }

        /// <summary>
        /// Same scan for shorts; empty input yields index 0 with short.MaxValue.
        /// </summary>
        public static void Min(short[] array, out int index, out int value)
        {
            index = 0;
            value = short.MaxValue;

            var N = array.Length;
            for (var i = 0; i < N; i++)
            {
                if (array[i] < value)
                {
                    index = i;
                    value = array[i];
                }
            }
        }

        /// <summary>
        /// Mirror of Min: the first maximum wins on ties, and empty input yields index 0 with
        /// short.MinValue.
        /// </summary>
        public static void Max(short[] array, out int index, out int value)
        {
            index = 0;
            value = short.MinValue;

            var N = array.Length;
            for (var i = 0; i < N; i++)
            {
                if (array[i] > value)
                {
                    index = i;
                    value = array[i];
                }
            }
        }

        /// <summary>
        /// Throws on an empty array. On ties the first index wins; each sample is widened to int
        /// before Math.Abs, so short.MinValue does not overflow.
        /// </summary>
        public static void MaxAbs(short[] data, out int index, out int value)
        {
            index = 0;
            value = Math.Abs((int)data[0]);

            var N = data.Length;
            for (var i = 1; i < N; i++)
            {
                var magnitude = Math.Abs((int)data[i]);
                if (magnitude > value)
                {
                    value = magnitude;
                    index = i;
                }
            }
        }

        /// <summary>
        /// Both bounds are inclusive, so from 2 to 5 copies 4 elements; Array.Copy throws if the
        /// range leaves the array.
        /// </summary>
        public static T[] GetSubArray<T>(this T[] array, int from, int to)
        {
            int length = to - from + 1;
            T[] result = new T[length];
            Array.Copy(array, from, result, 0, length);
            return result;
        }

        /// <summary>
        /// Inclusive on both ends like GetSubArray, and indexes outside the array throw.
        /// </summary>
        public static void ChangeValues<T>(this T[] array, T value, int from, int to)
        {
            for (int i = from; i <= to; i++)
                array[i] = value;
        }

        /// <summary>
        /// Rotates right by one into a new array, so [1,2,3] becomes [3,1,2]; an empty array makes
        /// the copy length -1, and Array.Copy throws.
        /// </summary>
        public static T[] ShiftRight<T>(this T[] array)
        {
            var length = array.Length;
            var result = new T[length];
            Array.Copy(array, 0, result, 1, length - 1);
            result[0] = array[length - 1];
            return result;
        }

        /// <summary>
        /// Rotates left by one into a new array, so [1,2,3] becomes [2,3,1].
        /// </summary>
        public static T[] ShiftLeft<T>(this T[] array)
        {
            var length = array.Length;
            var result = new T[length];
            Array.Copy(array, 1, result, 0, length - 1);
            result[length - 1] = array[0];
            return result;
        }
    }
}
