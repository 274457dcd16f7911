/*
 * Tells whether the running Android SDK level is at least a fixed API number; each method casts
 * the SdkInt enum to int and compares it with its own threshold.
 */
using Android.OS;

namespace A1207AndroidApp.Utils
{
    public class BuildHelper
    {
        public static bool IsAtLeastAPI31()
        {
            // True on the named level and every later one, so a device on API 30 passes
            // IsAtLeastAPI30 and all lower checks but fails this one.
            return (int)Build.VERSION.SdkInt >= 31;
        }
        public static bool IsAtLeastAPI30()
        {
            return (int)Build.VERSION.SdkInt >= 30;
        }
        public static bool IsAtLeastAPI29()
        {
            return (int)Build.VERSION.SdkInt >= 29;
        }
        public static bool IsAtLeastAPI28()
        {
            return (int)Build.VERSION.SdkInt >= 28;
        }

        public static bool IsAtLeastAPI26()
        {
            return (int)Build.VERSION.SdkInt >= 26;
        }
        public static bool IsAtLeastAPI25()
        {
            return (int)Build.VERSION.SdkInt >= 25;
        }
        public static bool IsAtLeastAPI24()
        {
            return (int)Build.VERSION.SdkInt >= 24;
        }
        public static bool IsAtLeastAPI23()
        {
            return (int)Build.VERSION.SdkInt >= 23;
        }
    }
}
