/*
 * Writes messages to the Android log under one shared tag at error, warning and info levels; Debug
 * accepts a message and writes nothing.
 */
namespace A1207AndroidApp.Utils
{
    public class LogHelper
    {
        protected static string LogTag = "A1207";

        public static void Debug(string message)
        {
        }

        public static void Error (string message)
        {
            Android.Util.Log.Error(LogTag, message);
        }

        public static void Warn(string message)
        {
            Android.Util.Log.Warn(LogTag, message);
        }

        public static void Info(string message)
        {
            Android.Util.Log.Info(LogTag, message);
        }
    }
}
