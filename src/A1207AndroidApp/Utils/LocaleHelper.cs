/*
 * Applies the app's chosen language. The code is kept in settings under pref_app_language, parsed
 * into a Java Locale, made the default Locale and applied to a context. From API 24 a new
 * configured context is returned and must be used instead of the old one. Below API 24 the
 * existing resources are updated in place and the same context is returned.
 */
using Android.Annotation;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Java.Util;
using System;

namespace A1207AndroidApp.Utils
{
    public class LocaleHelper
    {
        public static string Language
        {
            get
            {
                return SettingsHelper.GetString("pref_app_language", "en");//defValue: "en" - default
            }

            set
            {
                SettingsHelper.SetString("pref_app_language", value);
            }
        }

        public static Context OnAttach(Context context)
        {
            return ApplyLocale(context);
        }

        public static Context ApplyLocale(Context context)
        {
            return SetLocale(context, Language);
        }

        public static Context SetLocale(Context context, string language)
        {
            // Persisted first, so ApplyLocale, which passes the stored value, only writes it back
            // unchanged.
            Language = language;

            // "pt_BR" gives language pt with country BR, while "en" gives a language only; parts
            // after the second are ignored.
            var langArr = language.Split('_');
            var locale = (langArr.Length > 1) ? new Java.Util.Locale(langArr[0], langArr[1]) : new Java.Util.Locale(langArr[0]);

            Java.Util.Locale.Default = locale;

            if (!BuildHelper.IsAtLeastAPI24())
                return UpdateResourcesLegacy(context, locale);

            return UpdateResources(context, locale);
        }

        //Используется с API 24
        [TargetApi(Value = 24)]
        static Context UpdateResources(Context context, Locale locale)
        {
            // The Configuration taken from Resources is modified directly before it is handed to
            // CreateConfigurationContext.
            Configuration configuration = context.Resources.Configuration;
            configuration.SetLocale(locale);
            configuration.SetLayoutDirection(locale);

            return context.CreateConfigurationContext(configuration);
        }

        static Context UpdateResourcesLegacy(Context context, Locale locale)
        {
            Resources resources = context.Resources;
            Configuration configuration = resources.Configuration;

            configuration.Locale = locale;
            configuration.SetLayoutDirection(locale);
            resources.UpdateConfiguration(configuration, resources.DisplayMetrics);
            return context;
        }
    }
}
