// Stand-in for the Android platform (Mono.Android): Android.Content, Android.Content.PM and Android.Content.Res.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Platform;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string VibratorService = "vibrator";
        public const string LayoutInflaterService = "layout_inflater";

        private static readonly Android.OS.Vibrator SharedVibrator = new Android.OS.Vibrator();

        protected Context()
        {
        }

        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public abstract Resources Resources { get; }

        public Resources.Theme Theme => new Resources.Theme(Resources);

        public string PackageName => Phone.PackageName;

        public PackageManager PackageManager => new PackageManager();

        public AssetManager Assets => new AssetManager();

        public string GetText(int resId) => Resources.GetString(resId);

        public string GetString(int resId) => Resources.GetString(resId);

        /// <summary>
        /// Only the vibrator and layout inflater names give a service here; every other name gives
        /// null, where Android returns the system service that name stands for.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case VibratorService:
                    return SharedVibrator;
                case LayoutInflaterService:
                    return new Android.Views.LayoutInflater(this);
                default:
                    return null;
            }
        }

        public virtual Context CreateConfigurationContext(Configuration overrideConfiguration) => new ConfiguredContext(new Resources(new Configuration(overrideConfiguration)));

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Phone.RegisterReceiver(this, receiver, filter);

        public void UnregisterReceiver(BroadcastReceiver receiver) => Phone.UnregisterReceiver(receiver);
    }

    // A context with its own configuration, as CreateConfigurationContext returns it.
    internal sealed class ConfiguredContext : Context
    {
        private readonly Resources _resources;

        internal ConfiguredContext(Resources resources)
        {
            _resources = resources;
        }

        public override Resources Resources => _resources;
    }

    public class ContextWrapper : Context
    {
        private Context _base;

        public ContextWrapper()
        {
        }

        protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        protected virtual void AttachBaseContext(Context @base)
        {
            _base = @base;
        }

        internal void Attach(Context @base) => AttachBaseContext(@base);

        public override Resources Resources => _base.Resources;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";

        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();
        internal readonly List<string> Categories = new List<string>();
        internal string MimeType;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// The context is ignored and only the type is kept, where Android takes the component's
        /// package from the context.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; internal set; }

        internal Type Component { get; }

        public Android.Net.Uri Data { get; private set; }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            MimeType = type;
            return this;
        }

        internal Intent PutExtra(string name, int value)
        {
            Extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue) => Extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            Actions.Add(action);
        }

        public void AddAction(string action) => Actions.Add(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);

        string GetString(string key, string defValue);

        int GetInt(string key, int defValue);

        float GetFloat(string key, float defValue);

        bool Contains(string key);

        ISharedPreferencesEditor Edit();

        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);

        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutFloat(string key, float value);

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor Clear();

        void Apply();
    }

    public sealed class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Locale = 0x4,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        None = 0
    }

    public sealed class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public sealed class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Only the app's own package is known here: any other name throws
            // NameNotFoundException, where Android returns the info of any installed package; only
            // VersionName is filled in.
            if (packageName != Phone.PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { VersionName = Phone.VersionName };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    public sealed class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
        }

        public Configuration(Configuration other)
        {
            // Only the locale is copied, unlike Android, where this constructor copies every field
            // of the other configuration.
            Locale = other?.Locale;
        }

        public Java.Util.Locale Locale { get; set; }

        public void SetLocale(Java.Util.Locale locale) => Locale = locale;

        /// <summary>
        /// Empty: no layout direction is set, unlike Android, which sets right-to-left or
        /// left-to-right from the locale.
        /// </summary>
        public void SetLayoutDirection(Java.Util.Locale locale)
        {
        }
    }

    // Reads the app's resources (Resources/ next to the app assembly) by the ids of its Resource class.
    public class Resources : Java.Lang.Object
    {
        internal Resources(Configuration configuration)
        {
            Configuration = configuration;
        }

        public Configuration Configuration { get; private set; }

        // The system's resources: their configuration holds the phone's own locale, whatever the app set as default.
        public static Resources System => new Resources(new Configuration { Locale = Phone.SystemLocale });

        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics();

        internal Java.Util.Locale Locale => Configuration.Locale ?? Java.Util.Locale.Default;

        /// <summary>
        /// The metrics are ignored and only the configuration is replaced, where Android also
        /// applies the display metrics.
        /// </summary>
        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics) => Configuration = config;

        public string GetString(int id) => ResourceTable.GetString(id, Locale);

        public string[] GetStringArray(int id) => ResourceTable.GetArray(id, Locale);

        /// <summary>
        /// The package is ignored, and the lookup goes by type and name only.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => ResourceTable.Id(defType, name);

        public float GetDimension(int id) => ResourceTable.GetDimension(id, Locale);

        internal int GetColor(int id) => ResourceTable.GetColor(id, Locale);

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        public sealed class Theme : Java.Lang.Object
        {
            private readonly Resources _resources;

            internal Theme(Resources resources)
            {
                _resources = resources;
            }

            /// <summary>
            /// defStyleAttr and defStyleRes are ignored, so no theme or style defaults apply: an
            /// attribute missing from the XML, or every attribute when set is not an XML set, stays
            /// null and the getters give their default.
            /// </summary>
            public TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
            {
                var values = new string[attrs.Length];
                var xml = set as Android.Util.XmlAttributeSet;
                for (int i = 0; i < attrs.Length && xml != null; i++)
                {
                    string name = ResourceTable.StyleableAttribute(attrs, i);
                    if (name != null)
                        values[i] = ResourceTable.Resolve(xml.GetCustom(name) ?? xml.GetAndroid(name), _resources.Locale);
                }
                return new TypedArray(values);
            }
        }
    }

    public sealed class TypedArray : Java.Lang.Object
    {
        private readonly string[] _values;

        internal TypedArray(string[] values)
        {
            _values = values;
        }

        private string At(int index) => index >= 0 && index < _values.Length ? _values[index] : null;

        public bool GetBoolean(int index, bool defValue) => At(index) is string v ? v == "true" : defValue;

        public float GetFloat(int index, float defValue) => At(index) is string v ? float.Parse(v, CultureInfo.InvariantCulture) : defValue;

        public int GetInt(int index, int defValue) => At(index) is string v ? (int)ResourceTable.ParseInt(v) : defValue;

        public void Recycle()
        {
        }
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        public System.IO.Stream Open(string fileName)
        {
            string path = System.IO.Path.Combine(ResourceTable.Root, "Assets", fileName);
            // A missing asset throws a plain IOException, where Android throws
            // FileNotFoundException.
            if (!System.IO.File.Exists(path))
                throw new Java.IO.IOException(fileName);
            return System.IO.File.OpenRead(path);
        }
    }
}
