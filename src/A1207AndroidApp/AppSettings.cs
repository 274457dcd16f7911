/*
 * Gives the rest of the app typed static access to its stored settings, each property reading or
 * writing one string key through SettingsHelper with a default used when nothing is stored. Enum
 * values for list preferences are stored as integer text, and doubles as number text. Init is
 * meant to run once per activity start. On first launch it clears storage, loads the XML defaults
 * and picks an app language matching the phone locale. On every call it then forces landscape,
 * applies the locale and keeps the screen on. CheckAllPermissions asks for Bluetooth and location
 * first, then storage.
 */
using System;
using System.Text;
using Android.App;
using Java.Lang;
using A1207AndroidApp.Utils;
using A1207AndroidApp.Measures;
using static Android.Resource;
using System.Net.NetworkInformation;
using Android.Media;

namespace A1207AndroidApp
{
    public class AppSettings
    {
        /// <summary>
        /// Init reads this key with a default of true, so a missing key means first launch; Init
        /// sets it to false only after the defaults are loaded.
        /// </summary>
        public const string SET_FIRST_LAUNCH = "set_first_launch";
        public const string SET_PREFERENCES_INIT = "set_preferences_init";
        public const string SET_DEFAULT_DEVICE = "set_default_device";
        public const string SET_CONNECTED_DEVICE = "set_connected_device";

        /// <summary>
        /// Common settings section
        /// </summary>
        public const string PREF_SECTION_COMMON = "pref_section_common";
        public const string PREF_VELOCITY = "pref_velocity";
        public const string PREF_MEASURE_UNIT = "pref_measure_unit";
        public const string PREF_APP_LANGUAGE = "pref_app_language";
        public const string PREF_VERSION = "pref_version";
        public const string PREF_MATERIAL = "pref_material";
        public const string SET_MATERIALS = "set_materials";

        public static Material Material
        {
            // The stored string is converted back into a Material by SettingsHelper, and
            // Material.DefaultMaterial is returned when the key is absent.
            get => SettingsHelper.GetStringAs<Material>(PREF_MATERIAL, Material.DefaultMaterial);
            set => SettingsHelper.SetString(PREF_MATERIAL, value);
        }

        public static MeasureUnit Unit
        {
            // List-backed preferences keep their value as a string, so enum settings are stored as
            // the integer text and parsed back; Mm is the value used when nothing is stored.
            get => (MeasureUnit)SettingsHelper.GetStringAsInteger(PREF_MEASURE_UNIT, (int)MeasureUnit.Mm);
            set => SettingsHelper.SetString(PREF_MEASURE_UNIT, ((int) value).ToString());
        }

        public static bool IsDeveloperPreferencesVisible
        {
            // The key constant is declared in the developer section further down; C# constants can
            // be used before their declaration.
            get => SettingsHelper.GetBoolean(SET_DEVELOPER_PREFERENCES_VISIBLE, false);
            set => SettingsHelper.SetBoolean(SET_DEVELOPER_PREFERENCES_VISIBLE, value);
        }

        /// <summary>
        /// A-scan settings section
        /// </summary>
        public const string PREF_SECTION_ASCAN = "pref_section_ascan";
        public const string PREF_GAIN = "pref_gain";
        public const string PREF_ASCAN_TYPE = "pref_ascan_type";
        public const string PREF_TACT_MODE = "pref_tact_mode";
        public const string PREF_ASCAN_RECTIFIED = "pref_ascan_rectified";
        public const string PREF_ASCAN_LENGTH = "pref_ascan_length";

        public const string PREF_ASCAN_SIZE_X = "pref_ascan_size_x";
        public const string PREF_ASCAN_SIZE_Y = "pref_ascan_size_y";

        public const string PREF_ASCAN_MIN = "pref_ascan_min";
        public const string PREF_ASCAN_MAX = "pref_ascan_max";

        public const string SET_STROBE1_MIN = "set_strobe1_min";
        public const string SET_STROBE1_MAX = "set_strobe1_max";
        public const string SET_STROBE1_AMPLITUDE = "set_strobe1_amplitude";

        public const string SET_STROBE2_MIN = "set_strobe2_min";
        public const string SET_STROBE2_MAX = "set_strobe2_max";
        public const string SET_STROBE2_AMPLITUDE = "set_strobe2_amplitude";

        public const string SET_ALGORITHM_TYPE = "set_algorithm_type";
        public const string SET_MEASURE_ENABLED = "set_measure_enabled";
        public const string SET_CELL_EDIT_MODE = "set_cell_edit_mode";


        public static PlotType AscanType
        {
            // Stored as integer text, like Unit; the default is Empty here, while BscanType
            // defaults to Filled.
            get => (PlotType)SettingsHelper.GetStringAsInteger(PREF_ASCAN_TYPE, (int)PlotType.Empty);
            set => SettingsHelper.SetString(PREF_ASCAN_TYPE, ((int)value).ToString());
        }


        /// <summary>
        /// Only a getter is provided, so this value changes only when the PREF_DEBUG_ENABLED key
        /// itself is written.
        /// </summary>
        public static bool IsDebugEnabled { get => SettingsHelper.GetBoolean(PREF_DEBUG_ENABLED, false);}

        public static TactMode Mode
        {
            get => (TactMode)SettingsHelper.GetStringAsInteger(PREF_TACT_MODE, (int)TactMode.Auto);
            set => SettingsHelper.SetString(PREF_TACT_MODE, ((int)value).ToString());
        }

        public static AlgorithmType Algorithm
        {
            // Unlike Unit, AscanType and Mode, this is stored as a real integer rather than
            // integer text, so the key must always be read and written with the integer accessors;
            // the default is OnePeak.
            get => (AlgorithmType)SettingsHelper.GetInteger(SET_ALGORITHM_TYPE, (int)AlgorithmType.OnePeak);
            set => SettingsHelper.SetInteger(SET_ALGORITHM_TYPE, (int)value);
        }

     
       

        public static double ShownAscanLength
        {
            // Number settings are stored as text and parsed on read. The last argument to
            // SetStringFromNumber is 1 for the display ranges and strobes and 0 for Gain and
            // Velocity.
            get => SettingsHelper.GetStringAsNumber(PREF_ASCAN_LENGTH, 10);
            set => SettingsHelper.SetStringFromNumber(PREF_ASCAN_LENGTH, value, 1);
        }

        public static double VisualAscanMin
        {
            // The A-scan display range defaults to 0..200; nothing here checks that Min stays
            // below Max.
            get => SettingsHelper.GetStringAsNumber(PREF_ASCAN_MIN, 0);
            set => SettingsHelper.SetStringFromNumber(PREF_ASCAN_MIN, value, 1);
        }

        public static double VisualAscanMax
        {
            get => SettingsHelper.GetStringAsNumber(PREF_ASCAN_MAX, 200);
            set => SettingsHelper.SetStringFromNumber(PREF_ASCAN_MAX, value, 1);
        }

        public static double VisualBscanMinX
        {
            // B-scan display defaults are 0..100 on X and 0..10 on Y.
            get => SettingsHelper.GetStringAsNumber(PREF_BSCAN_MIN_X, 0);
            set => SettingsHelper.SetStringFromNumber(PREF_BSCAN_MIN_X, value, 1);
        }

        public static double VisualBscanMaxX
        {
            get => SettingsHelper.GetStringAsNumber(PREF_BSCAN_MAX_X, 100);
            set => SettingsHelper.SetStringFromNumber(PREF_BSCAN_MAX_X, value, 1);
        }

        public static double VisualBscanMinY
        {
            get => SettingsHelper.GetStringAsNumber(PREF_BSCAN_MIN_Y, 0);
            set => SettingsHelper.SetStringFromNumber(PREF_BSCAN_MIN_Y, value, 1);
        }

        public static double VisualBscanMaxY
        {
            get => SettingsHelper.GetStringAsNumber(PREF_BSCAN_MAX_Y, 10);
            set => SettingsHelper.SetStringFromNumber(PREF_BSCAN_MAX_Y, value, 1);
        }

        public static int BscanSpeed
        {
            // The default speed is 4, and reads are not clamped, so a value written directly to
            // the key outside 1..10 comes back unchanged.
            get => SettingsHelper.GetStringAsInteger(PREF_BSCAN_SPEED, 4);
            set
            {
                // Writes are clamped to 1..10. For example, 15 is stored as 10, and 0 or -3 is
                // stored as 1.
                var speed = value; 
                if (speed > 10) 
                    speed = 10; 
                else if (speed < 1) 
                    speed = 1;
                SettingsHelper.SetString(PREF_BSCAN_SPEED, speed);
            }
        }


        public static int AscanImageSizeX 
        {
            // Image sizes are stored as plain integers, not integer text, and default to 300 for
            // both axes of both plots.
            get => SettingsHelper.GetInteger(PREF_ASCAN_SIZE_X, 300);
            set => SettingsHelper.SetInteger(PREF_ASCAN_SIZE_X, value);
        }

        public static int AscanImageSizeY
        {
            get => SettingsHelper.GetInteger(PREF_ASCAN_SIZE_Y, 300);
            set => SettingsHelper.SetInteger(PREF_ASCAN_SIZE_Y, value);
        }

        public static int BscanImageSizeX
        {
            get => SettingsHelper.GetInteger(PREF_BSCAN_SIZE_X, 300);
            set => SettingsHelper.SetInteger(PREF_BSCAN_SIZE_X, value);
        }

        public static int BscanImageSizeY
        {
            get => SettingsHelper.GetInteger(PREF_BSCAN_SIZE_Y, 300);
            set => SettingsHelper.SetInteger(PREF_BSCAN_SIZE_Y, value);
        }
            
        public static double AscanStrobe1Amplitude
        {
            // Both strobes share the same defaults: amplitude 50 and a range from 0 to 5.
            get => SettingsHelper.GetStringAsNumber(SET_STROBE1_AMPLITUDE, 50);
            set => SettingsHelper.SetStringFromNumber(SET_STROBE1_AMPLITUDE, value, 1);
        }

        public static double AscanStrobe1Min
        {
            get => SettingsHelper.GetStringAsNumber(SET_STROBE1_MIN, 0);
            set => SettingsHelper.SetStringFromNumber(SET_STROBE1_MIN, value, 1);
        }

        public static double AscanStrobe1Max
        {
            get => SettingsHelper.GetStringAsNumber(SET_STROBE1_MAX, 5);
            set => SettingsHelper.SetStringFromNumber(SET_STROBE1_MAX, value, 1);
        }

        public static double AscanStrobe2Amplitude
        {
            get => SettingsHelper.GetStringAsNumber(SET_STROBE2_AMPLITUDE, 50);
            set => SettingsHelper.SetStringFromNumber(SET_STROBE2_AMPLITUDE, value, 1);
        }

        public static double AscanStrobe2Min
        {
            get => SettingsHelper.GetStringAsNumber(SET_STROBE2_MIN, 0);
            set => SettingsHelper.SetStringFromNumber(SET_STROBE2_MIN, value, 1);
        }

        public static double AscanStrobe2Max
        {
            get => SettingsHelper.GetStringAsNumber(SET_STROBE2_MAX, 5);
            set => SettingsHelper.SetStringFromNumber(SET_STROBE2_MAX, value, 1);
        }

        public static bool AscanRectified
        {
            get => SettingsHelper.GetBoolean(PREF_ASCAN_RECTIFIED, false);
            set => SettingsHelper.SetBoolean(PREF_ASCAN_RECTIFIED, value);
        }

        public static double Gain
        {
            // Gain defaults to 0 and is written with 0 as the last argument, as Velocity is.
            get => SettingsHelper.GetStringAsNumber(PREF_GAIN, 0);
            set => SettingsHelper.SetStringFromNumber(PREF_GAIN, value, 0);
        }

        /// <summary>
        /// B-scan settings section
        /// </summary>
        public const string PREF_SECTION_BSCAN = "pref_section_bscan";
        public const string PREF_BSCAN_TYPE = "pref_bscan_type";
        public const string PREF_BSCAN_SPEED = "pref_bscan_speed";

        public const string PREF_BSCAN_SIZE_X = "pref_bscan_size_x";
        public const string PREF_BSCAN_SIZE_Y = "pref_bscan_size_y";

        public const string PREF_BSCAN_MIN_X = "pref_bscan_min_x";
        public const string PREF_BSCAN_MAX_X = "pref_bscan_max_x";

        public const string PREF_BSCAN_MIN_Y = "pref_bscan_min_y";
        public const string PREF_BSCAN_MAX_Y = "pref_bscan_max_y";
        public const string SET_SCAN_ENABLED = "set_scan_enabled";

        public static PlotType BscanType
        {
            // Stored as integer text, in the same way as AscanType.
            get => (PlotType)SettingsHelper.GetStringAsInteger(PREF_BSCAN_TYPE, (int)PlotType.Filled);
            set => SettingsHelper.SetString(PREF_BSCAN_TYPE, ((int)value).ToString());
        }

        /// <summary>
        /// Developer settings section
        /// </summary>
        public const string PREF_SECTION_DEVELOPER = "pref_section_developer";
        public const string SET_DEVELOPER_PREFERENCES_VISIBLE = "set_developer_options_visible";
        public const string PREF_DEVELOPER_ENABLED = "pref_developer_enabled";
        public const string PREF_SHOW_DEVICE_RESULT = "pref_show_device_result";
        public const string PREF_DEBUG_ENABLED = "pref_debug_enabled";
        public const string PREF_DEBUG_DATA = "pref_debug_data";
        public const string PREF_ACF_PEAK_INTERVAL = "pref_acf_peak_interval";

        public static bool IsDeveloperEnabled
        {
            get => SettingsHelper.GetBoolean(PREF_DEVELOPER_ENABLED, false);
            set => SettingsHelper.SetBoolean(PREF_DEVELOPER_ENABLED, value);
        }

        /// <summary>
        /// Preferences
        /// </summary>
        public static void Init(Activity activity, int preferencesResourceId)
        {
            // This starts as the language LocaleHelper already holds. It is replaced only on first
            // launch, when a match with the phone locale is found.
            string language = LocaleHelper.Language;
            bool isFirstLaunch = SettingsHelper.GetBoolean(SET_FIRST_LAUNCH, true);

            if (isFirstLaunch)
            {
                // firstly need to cleat all storage
                SettingsHelper.Clear();

                // Defaults are loaded after Clear; in the reverse order, Clear would wipe the
                // values just loaded.
                SettingsHelper.InitDefaultValues(preferencesResourceId);

                // Each entry is split on '_': part 0 is compared with the locale's language and
                // part 1 with its country.
                var allLocales = activity.Resources.GetStringArray(Resource.Array.setting_application_language_entryValues);
                // The phone's locale: LocaleHelper has already set the default one from the stored language.
                Java.Util.Locale locale = Android.Content.Res.Resources.System.Configuration.Locale;
                bool isExactMatchFound = false;
                foreach (string item in allLocales)
                {
                    var localeItems = item.Split('_');
                    // Example: for a phone locale with language "de" and country "AT", and entries
                    // "de_DE" and "fr_FR", this exact pass finds nothing. The fallback below then
                    // picks "de_DE".
                    if (localeItems[0] == locale.Language && localeItems[1] == locale.Country)
                    {
                        language = item;
                        isExactMatchFound = true;
                        break;
                    }
                }
                // The fallback takes the first entry with the same language. If none matches,
                // language keeps the value read from LocaleHelper.
                if (!isExactMatchFound)
                {
                    foreach (string item in allLocales)
                    {
                        var localeItems = item.Split('_');
                        if (localeItems[0] == locale.Language)
                        {
                            language = item;
                            break;
                        }
                    }
                }


                // This is written last, so a run interrupted before this point repeats the whole
                // first-launch setup on the next start.
                SettingsHelper.SetBoolean(SET_FIRST_LAUNCH, false);
                
            }

            // Orientation, locale and keep-screen-on are applied on every call, not just on first
            // launch, since each applies to the passed activity.
            activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
            LocaleHelper.SetLocale(activity, language);
            // запрет на выключение экрана
            activity.Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);

        }

        /// <summary>
        /// Returns true only when both calls report granted. Storage is requested only after the
        /// location and Bluetooth set is granted, and each set uses its own request code so the
        /// results can be told apart.
        /// </summary>
        public static bool CheckAllPermissions(Activity context)
        {
            bool granted = PermissionsHelper.CheckAndRequestMultiplePermissions(context, new[]
            {
               Android.Manifest.Permission.AccessFineLocation,
               Android.Manifest.Permission.BluetoothScan,
               Android.Manifest.Permission.BluetoothConnect
            }, PermissionRequest.BluetoothDevice);

            if (!granted)
                return false;

            return PermissionsHelper.CheckAndRequestMultiplePermissions(context, new[]
            {
               Android.Manifest.Permission.WriteExternalStorage,
            }, PermissionRequest.Storage);
        }

        /// <summary>
        /// App's preferences
        /// </summary>

        
        public static string DeviceToConnect
        {
            // Both device keys return an empty string when nothing has been stored.
            get => SettingsHelper.GetString(SET_DEFAULT_DEVICE, "");
            set => SettingsHelper.SetString(SET_DEFAULT_DEVICE, value);
        }

        public static string ConnectedDevice
        {
            get => SettingsHelper.GetString(SET_CONNECTED_DEVICE, "");
            set => SettingsHelper.SetString(SET_CONNECTED_DEVICE, value);
        }

        public static double Velocity
        {
            // The default velocity is 5920; the value is written with 0 as the last argument.
            get => SettingsHelper.GetStringAsNumber(PREF_VELOCITY, 5920);
            set => SettingsHelper.SetStringFromNumber(PREF_VELOCITY, value, 0);
        }
    }
}
