/*
 * Reads and writes the app's default shared preferences through static calls, each fetching the
 * preferences from the application context. Booleans, ints and floats are stored natively. Numbers
 * kept as text go through MathHelper, and objects are stored as JSON through JsonSerializer.
 * Writes use Apply, which updates the in-memory preferences at once and saves to disk in the
 * background. A key must be read with the same kind of getter it was written with, because Android
 * throws when a stored value has another type.
 */
using Android.Content;
using AndroidX.Preference;
using Xamarin.Essentials;
using A1207AndroidApp;

namespace A1207AndroidApp.Utils
{
    public class SettingsHelper 
    {
        public static bool GetBoolean(string key, bool defaultValue = false)
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            return sp.GetBoolean(key, defaultValue);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            return sp.GetString(key, defaultValue);
        }

        public static int GetStringAsInteger(string key, int defaultValue = 0)
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);

            // For a missing key, the default's own text is passed to MathHelper.NumberFromString
            // together with the default.
            var text = sp.GetString(key, defaultValue.ToString());
            return MathHelper.NumberFromString(text, defaultValue);
        }

        public static double GetStringAsNumber(string key, double defaultValue = 0)
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);

            // The default is formatted fixed-point and any comma becomes a dot. A missing key then
            // hands a dot-decimal string, such as "5920.00", to NumberFromString whatever the
            // culture.
            var text = sp.GetString(key, defaultValue.ToString("F").Replace(",", "."));
            return MathHelper.NumberFromString(text, defaultValue);
        }

        public static T GetStringAs<T> (string key, object defaultValue = null)
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            // For a missing key, the default object goes to JSON and back as T, so the caller gets
            // a fresh object rather than the default instance. A null default becomes "null" and
            // yields default(T).
            var data = sp.GetString(key, JsonSerializer.Serialize(defaultValue));
            return JsonSerializer.Deserialize<T>(data);
        }

        public static int GetInteger (string key, int defaultValue = 0)
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            return sp.GetInt(key, defaultValue);
        }

        public static double GetNumber(string key, double defaultValue = 0)
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            // Values are kept as float, so doubles lose precision: 0.1 reads back as about
            // 0.10000000149.
            return sp.GetFloat(key, (float)defaultValue);
        }

        public static void SetBoolean(string key, bool value)
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            sp.Edit().PutBoolean(key, value).Apply();
        }

        public static void SetString(string key, string value)
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            sp.Edit().PutString(key, value).Apply();
        }

        /// <summary>
        /// This overload stores JSON; read it back with GetStringAs&lt;T&gt;. A string argument
        /// typed as string picks the other overload and is stored as it is.
        /// </summary>
        public static void SetString(string key, object value)
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            sp.Edit().PutString(key, JsonSerializer.Serialize(value)).Apply();
        }

        public static void SetStringFromNumber(string key, double value, int decimals = -1)
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);

            // Formatting, including how decimals is applied, is left to MathHelper.FormatNumber.
            // Read the value back with GetStringAsNumber.
            var result = MathHelper.FormatNumber(value, decimals);
            sp.Edit().PutString(key, result).Apply();
        }

        public static void SetInteger(string key, int value)
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            sp.Edit().PutInt(key, value).Apply();
        }

        public static void SetNumber(string key, double value)
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);

            sp.Edit().PutFloat(key, (float)value).Apply();
        }

        public static void Remove(string key)
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            sp.Edit().Remove(key).Apply();
        }

        public static void Clear()
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            // Removes every key in the default preferences, not only the keys this class wrote.
            sp.Edit().Clear().Apply();
        }

        public static bool Contains(string key)
        {
            var sp = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            return sp.Contains(key);
        }

        public static void InitDefaultValues(int resId, bool readAgain = false)
        {
            // A negative resource id is ignored.
            if (resId < 0)
                return;

            // With readAgain false, Android applies the XML defaults only on the first call;
            // existing values are never overwritten either way.
            PreferenceManager.SetDefaultValues(Android.App.Application.Context, resId, readAgain);
        }
    }
}
