/*
 * Static helpers for an ultrasonic measuring app: they format readings as strings for display,
 * parse user text back into numbers, and convert between millimetres and inches, sound-path
 * samples and distance, raw amplitudes and percent, and decibels and gain ratio. The formatting
 * methods rely on the converters, for example FormatThicknessAuto rounds with RoundThickness and
 * then converts with MmToInch. The rest are stateless numeric utilities (clamping, sign,
 * power-of-two tricks, median, divisors, pixel packing) with no shared state, so any call order
 * works.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace A1207AndroidApp.Utils
{
    public static class MathHelper
    {
        /// <summary>
        /// float.Epsilon is the smallest positive float, so Equal treats two doubles as equal only
        /// when they are practically identical.
        /// </summary>
        public const double TOLERANCE = float.Epsilon;
        public const double RAD_TO_DEG = 180.0 / Math.PI;
        public const double DEG_TO_RAD = Math.PI / 180.0;
        public const double GAIN_COEFFICIENT = 0.05;

        public const int FLOAT_SIZE = sizeof(float);
        public const int INT_SIZE = sizeof(int);
        
        public static string FormatCounter(this double val, MeasureUnit unit = MeasureUnit.Mm)
        {
            /*
             * Кому-то может показаться странным, но функция маскирует возможность использования настройки в дюймах.
             * На режим Режим "Встроенный дщетчик" это не распространяется, т.к. в этом необходимости нет =)
             */

            if (val >= 99.95) // мм
            {
                return val.ToString("000.0").Replace(",", ".");
            }

            if (unit == MeasureUnit.Inch && val < 9.9995) // дюйм
            {
                return val.ToString("0.000").Replace(",", ".");
            }

            return val.ToString("00.00").Replace(",", ".");
        }

        /// <summary>
        /// A negative decimals value selects the general format, so 2.50 prints as "2.5"; decimals
        /// 2 gives "2.50".
        /// </summary>
        public static string FormatNumber(double val, int decimals = -1)
        {
            // Форматирует цифру под общий шаблон. Может задать, сколько знако брать для округления
            return val.ToString(decimals >= 0 ? ("F" + decimals) : "", CultureInfo.InvariantCulture).Replace(",", ".");
        }

        public static double NumberFromString(string text, double defaultValue = 0.0)
        {
            // Commas are turned into points first, so "3,5" parses as 3.5. NumberStyles.Float does
            // not accept thousands separators, so "1,000" becomes "1.000", which parses as 1.
            if (!double.TryParse(text.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
            {
                return defaultValue;
            }

            return val;
        }

        public static int NumberFromString(string text, int defaultValue = 0)
        {
            // Unlike the double overload, a comma is not replaced here, so "3,5" returns
            // defaultValue.
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int val))
            {
                return defaultValue;
            }

            return val;
        }

        public static string FormatMeasureValue(double value, MeasureUnit unit = MeasureUnit.Mm) //форматирует число и округляет 
        {
            // Assumes value is already in the target unit and only picks the precision;
            // FormatMeasureValueAuto converts millimetres first, turning 25.4 into "1.00".
            return unit != MeasureUnit.Inch ? FormatNumber(value, 1) : FormatNumber(value, 2);
        }

        public static string FormatMeasureValueAuto(double value, MeasureUnit unit = MeasureUnit.Mm) //форматирует число и округляет 
        {
            return unit != MeasureUnit.Inch ? FormatNumber(value, 1) : FormatNumber(MmToInch(value), 2);
        }

        public static string FormatThicknessAuto(this double value, MeasureUnit unit = MeasureUnit.Mm) //форматирует число и округляет 
        {
            // Rounding happens in millimetres before any unit conversion, so inch output reflects
            // the rounded thickness.
            double val = RoundThickness(value);

            if (unit == MeasureUnit.Inch)
            {
                val = MmToInch(val);
            }

            return FormatNumber(val, 2);
        }

        public static string FormatSpeedAuto(this double value, MeasureUnit unit)
        {
            // Metric speed is divided by 25400 and shown with four decimals: 5920 becomes
            // "0.2331".
            return unit != MeasureUnit.Inch ? FormatNumber(value, 0) : FormatNumber(VelocityMetricToAmerican(value), 4);
        }

        public static bool Equal(double a1, double a2)
        {
            return Math.Abs(a1 - a2) < TOLERANCE;
        }

        public static double DegreesToRadians(double degrees)
        {
            return degrees * DEG_TO_RAD;
        }

        public static double RadiansToDegrees(double radians)
        {
            return radians * RAD_TO_DEG;
        }

        public static float DegreesToRadians(float degrees)
        {
            return (float)(degrees * DEG_TO_RAD);
        }

        public static float RadiansToDegrees(float radians)
        {
            return (float)(radians * RAD_TO_DEG);
        }

        public static double Fix(double value)
        {
            // Truncates toward zero: 2.7 gives 2 and -2.7 gives -2.
            return value >= 0.0 ? Math.Floor(value) : Math.Ceiling(value);
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T tmp = a;
            a = b;
            b = tmp;
        }

        public static int Sign(float number)
        {
            // Zero counts as positive and returns 1.
            return number < 0 ? -1 : 1;
        }

        public static int Sign(double number)
        {
            return number < 0 ? -1 : 1;
        }

        public static float Clamp(float x, float minval, float maxval)
        {
            // Max is applied before Min, so if minval exceeds maxval the result is maxval.
            return Math.Min(Math.Max(x, minval), maxval);
        }

        public static double Clamp(double x, double minval, double maxval)
        {
            return Math.Min(Math.Max(x, minval), maxval);
        }

        public static int Clamp(int x, int minval, int maxval)
        {
            return Math.Min(Math.Max(x, minval), maxval);
        }

        public static uint Clamp(uint x, uint minval, uint maxval)
        {
            return Math.Min(Math.Max(x, minval), maxval);
        }

        public static bool IsPowerOf2(uint number)
        {
            // Clearing the lowest set bit leaves zero only for a single set bit; zero itself is
            // excluded explicitly.
            return (number != 0) && ((number & (number - 1)) == 0);
        }

        public static uint PrevPower2(uint number)
        {
            // Copies the highest set bit into every lower bit, so 100 (0b1100100) becomes 127 and
            // the return keeps only the top bit, 64. Zero returns 0.
            number |= number >> 1;
            number |= number >> 2;
            number |= number >> 4;
            number |= number >> 8;
            number |= number >> 16;
            return number - (number >> 1);
        }

        public static uint NextPower2(uint number)
        {
            uint val = number;
            // Decrementing first keeps exact powers unchanged (64 stays 64, 100 becomes 128). Zero
            // wraps to uint.MaxValue and back to 0, and any input above 2^31 also returns 0.
            val--;
            val |= val >> 1;
            val |= val >> 2;
            val |= val >> 4;
            val |= val >> 8;
            val |= val >> 16;
            val++;
            return val;
        }

        public static double Median(double[] data)
        {
            int count = data.Length;
            var arr = ArrayHelper.GetSubArray(data, 0, count - 1);
            //Сортировка по возврастанию пузырьком
            for (int i = 0; i < count; i++)
            {
                // Exchange sort in ascending order; after pass i, arr[i] holds the i-th smallest
                // value.
                for (int j = i + 1; j < count; j++)
                {
                    if (arr[i] > arr[j])
                    {
                        (arr[j], arr[i]) = (arr[i], arr[j]);
                    }
                }
            }

            // For count 4, index is 1 and the result is the mean of arr[1] and arr[2]; for count
            // 5, index is 1 and arr[2] is returned.
            int index = (int)Math.Floor(count / 2.0) - 1;
            double result;
            if (count % 2 == 0)
            {
                result = (arr[index + 1] + arr[index]) / 2.0;
            }
            else
            {
                result = arr[index + 1];
            }

            return result;
        }

        public static List<int> FindNumberDividers(int number)
        {
            List<int> result = new List<int>();
            // Trial division over every value up to number, so 12 gives 1, 2, 3, 4, 6, 12, and
            // number 0 or below gives an empty list.
            for (int i = 1; i <= number; i++)
            {
                if (number % i == 0)
                {
                    result.Add(i);
                }
            }
            return result;
        }

        public static double MmToInch(double value) // For Metric - Imperial(American)
        {
            return value / 25.4;
        }

        public static double InchToMm(this double value)
        {
            return value * 25.4;
        }

        public static double VelocityMetricToAmerican(double value)
        {
            return value / 25400.0;
        }

        public static double VelocityAmericanToMetric(this double value)
        {
            return value * 25400.0;
        }

        public static double VelocityAmericanToMetric(this float value) => VelocityAmericanToMetric((double)value);

        public static double ToMeasureValue(this double value, MeasureUnit mu = MeasureUnit.Mm)
        {
            return mu != MeasureUnit.Inch ? value : MmToInch(value);
        }

        public static double ToMeasureValueRevert(this double value, MeasureUnit mu = MeasureUnit.Mm)
        {
            return mu != MeasureUnit.Inch ? value : InchToMm(value);
        }

        public static double MmToM(double value)
        {
            return value / 1000.0;
        }

        public static double MmToSample(this double value, double velocity)
        {
            var meters = value / 1000.0;
            // The distance is doubled for the round trip and divided by velocity, giving the echo
            // time, which times the sampling frequency is the sample count. Math.Round rounds
            // midpoints to even.
            return Math.Round((meters * Consts.SAMPLING_FREQUENCY * 2.0) / velocity);
        }

        public static double SampleToMm(this double sample, double velocity)
        {
            // Equals sample * velocity / 100000: 100 samples at 5920 give 5.92 mm.
            double val = sample * velocity;
            double meters = val / 100000000.0;

            return meters * 1000.0;
        }

        public static double SampleToMm(this int sample, double velocity) => SampleToMm((double)sample, velocity);

        public static double SampleToInch(double sample, double velocity)
        {
            return MmToInch(SampleToMm(sample, velocity));
        }

        public static double SampleValueToPercent(this double value)
        {
            // 512 is treated as 100 percent, so 256 gives 50.
            return value / 512.0 * 100;
        }

        public static double SampleValueToPercent(this short value) => SampleValueToPercent((double)value);

        public static double PercentToSampleValue(double value)
        {
            return value / 100.0 * 512;
        }

        public static double GetCalculatedGain(double gainInDb)
        {
            // Raising 10 to dB * 0.05 is 10^(dB/20), an amplitude ratio: 20 dB gives 10 and 6 dB
            // gives about 1.995.
            return Math.Pow(10.0, gainInDb * GAIN_COEFFICIENT);
        }

        public static byte[] DataToPixels(ushort[] data)
        {
            var count = data.Length;
            var pixels = new byte[count * 4];

            // Each index writes only its own four bytes, so parallel iterations never touch the
            // same slot. 0x1234 yields B 0, G 0x12, R 0x34, A 0.
            Parallel.For(0, count, (i) =>
            {
                var color = data[i];

                pixels[4 * i + 0] = 0;                // B
                pixels[4 * i + 1] = (byte)((color >> 8) & 0xFF);       // G
                pixels[4 * i + 2] = (byte)(color & 0xFF);              // R
                pixels[4 * i + 3] = 0;              // A
            });

            return pixels;
        }

        //для новых толщиномеров
        public static double RoundThickness(this double value)
        {
            // Below 10, two decimal digits are dropped to keep hundredths; from 10 up, three are
            // dropped to keep tenths.
            double scaled = value * 10000;

            int digitsToDrop;
            int powOfTen;

            if (value < 10)
            {
                digitsToDrop = 2;
                powOfTen = 100;
            }
            else
            {
                digitsToDrop = 3;
                powOfTen = 10;
            }

            for (int i = 0; i < digitsToDrop; i++)
            {
                // Adding 5 before truncating rounds half up one digit per pass: 3.456 becomes
                // 34560, then 3456, then 346, and finally 3.46. Each pass rounds the previous
                // result, so 3.4449 ends as 3.45.
                scaled += 5;
                scaled /= 10;
                scaled = Fix(scaled);
            }

            // From 10 up, an even tenths count gets 0.01 added, so 12.2 becomes 12.21 while 12.3
            // stays 12.3. After Fix, scaled is a whole number, so this is an exact evenness test.
            if (Math.Abs(scaled % 2) < TOLERANCE && value >= 10)
            {
                scaled = scaled / powOfTen + 0.01;
            }
            else
            {
                scaled /= powOfTen;
            }

            return scaled;
        }
    }
}
