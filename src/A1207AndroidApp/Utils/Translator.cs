/*
 * Looks up a string resource by name at runtime and returns its localized text, or returns the
 * name itself when no such resource exists.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using AndroidX.AppCompat.Widget;
using Java.IO;

namespace A1207AndroidApp.Utils
{
    public class Translator
    {
        public static string Translate(Context context, string value)
        {
            var id = context.Resources.GetIdentifier(value, "string", context.PackageName);
            // GetIdentifier returns 0 for an unknown name, which sends the input back unchanged.
            if (id > 0)
                return context.GetString(id);
            return value;
        }

        public static string TranslateMaterial(Context context, string value)
        {
            // Same lookup with a "Material." prefix on the name; on a miss the unprefixed value is
            // returned.
            var id = context.Resources.GetIdentifier("Material." + value, "string", context.PackageName);
            if (id > 0)
                return context.GetString(id);
            return value;
        }
    }
}
