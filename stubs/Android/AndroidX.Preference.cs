// Stand-in for the Android platform (AndroidX.Preference): preferences built from XML, persisted in SharedPreferences.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Platform;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace AndroidX.Preference
{
    public class Preference : Java.Lang.Object
    {
        private ICharSequence _summary;
        internal string DefaultValue;
        internal bool Persistent = true;
        internal bool Attached;

        public Preference(Context context)
        {
            Context = context;
        }

        public Preference(Context context, IAttributeSet attrs) : this(context)
        {
            if (attrs is XmlAttributeSet xml)
            {
                var locale = context.Resources.Locale;
                Key = xml.GetAndroid("key") ?? xml.GetCustom("key");
                Title = ResourceTable.Resolve(xml.GetAndroid("title") ?? xml.GetCustom("title"), locale);
                string summary = ResourceTable.Resolve(xml.GetAndroid("summary") ?? xml.GetCustom("summary"), locale);
                _summary = summary == null ? null : new Java.Lang.String(summary);
                DefaultValue = ResourceTable.Resolve(xml.GetAndroid("defaultValue") ?? xml.GetCustom("defaultValue"), locale);
                Persistent = (xml.GetAndroid("persistent") ?? xml.GetCustom("persistent")) != "false";
            }
        }

        /// <summary>
        /// Both style arguments are ignored here, where AndroidX would take attribute defaults from
        /// them; the same holds for the four-argument constructor.
        /// </summary>
        public Preference(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public Preference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs)
        {
        }

        /// <summary>
        /// Nothing is set here, so Context stays null, unlike a preference wrapped from Java, which
        /// keeps its own context.
        /// </summary>
        protected Preference(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public Context Context { get; }

        public string Key { get; set; }

        internal string Title { get; set; }

        public string Summary
        {
            get => SummaryFormatted?.ToString();
            set => SummaryFormatted = value == null ? null : new Java.Lang.String(value);
        }

        public virtual ICharSequence SummaryFormatted
        {
            get => _summary;
            set => _summary = value;
        }

        public ISharedPreferences SharedPreferences => PreferenceManager.GetDefaultSharedPreferences(Context);

        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

        internal bool ShouldPersist => Persistent && Key != null && Attached;

        internal bool CallChangeListener(Java.Lang.Object newValue)
        {
            if (PreferenceChange == null)
                return true;
            var args = new PreferenceChangeEventArgs(true, this, newValue);
            PreferenceChange(this, args);
            return args.Handled;
        }

        // The click listener first; when it does not take the click, the preference's own action.
        internal void PerformClick()
        {
            // AndroidX calls onClick before the listener, so a two-state preference toggles even
            // when the listener handles the click. Here a handled click skips OnClick, and no
            // enabled check is made.
            if (PreferenceClick != null)
            {
                var args = new PreferenceClickEventArgs(true, this);
                PreferenceClick(this, args);
                if (args.Handled)
                    return;
            }
            OnClick();
        }

        internal virtual void OnClick()
        {
        }

        // The value a user enters in the preference's editor.
        internal virtual void Edit(string value) => throw new InvalidOperationException(Key + " takes no value");

        internal virtual string ShownValue => null;

        // Attached to a hierarchy: takes the persisted value, or the default (and persists it).
        internal virtual void OnAttached()
        {
            Attached = true;
        }

        public class BaseSavedState : Java.Lang.Object, IParcelable
        {
            public BaseSavedState(IParcelable superState)
            {
                SuperState = superState ?? throw new ArgumentException("superState must not be null");
            }

            /// <summary>
            /// The parcel is not read here; the super state is always the empty view state, whereas
            /// Android reads it back from the parcel.
            /// </summary>
            public BaseSavedState(Parcel source)
            {
                SuperState = View.EmptyState.Instance;
            }

            public IParcelable SuperState { get; }

            /// <summary>
            /// Writes nothing here, while Android writes the super state into the parcel.
            /// </summary>
            public virtual void WriteToParcel(Parcel dest, [Android.Runtime.GeneratedEnum] ParcelableWriteFlags flags)
            {
            }
        }

        public sealed class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue)
            {
                Handled = handled;
                Preference = preference;
                NewValue = newValue;
            }

            public bool Handled { get; set; }

            public Preference Preference { get; }

            public Java.Lang.Object NewValue { get; }
        }

        public sealed class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference)
            {
                Handled = handled;
                Preference = preference;
            }

            public bool Handled { get; set; }

            public Preference Preference { get; }
        }
    }

    public class EditTextPreference : Preference
    {
        private string _text;

        public EditTextPreference(Context context) : base(context)
        {
        }

        public EditTextPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public EditTextPreference(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public EditTextPreference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected EditTextPreference(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual string Text
        {
            get => _text;
            set
            {
                _text = value;
                if (ShouldPersist)
                    SharedPreferences.Edit().PutString(Key, value).Apply();
            }
        }

        internal override void OnAttached()
        {
            base.OnAttached();
            var prefs = SharedPreferences;
            Text = Key != null && prefs.Contains(Key) ? prefs.GetString(Key, DefaultValue) : DefaultValue;
        }

        internal override void Edit(string value)
        {
            if (CallChangeListener(value))
                Text = value;
        }

        internal override string ShownValue => Text;
    }

    public class ListPreference : Preference
    {
        private string _value;

        public ListPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is XmlAttributeSet xml)
            {
                Entries = Array(xml.GetAndroid("entries"));
                EntryValues = Array(xml.GetAndroid("entryValues"));
            }
        }

        internal string[] Entries { get; private set; } = new string[0];

        internal string[] EntryValues { get; private set; } = new string[0];

        private string[] Array(string reference) => reference == null ? new string[0] : ResourceTable.GetArray(reference.Substring(reference.IndexOf('/') + 1), Context.Resources.Locale);

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                if (ShouldPersist)
                    SharedPreferences.Edit().PutString(Key, value).Apply();
            }
        }

        public void SetEntries(int entriesResId) => Entries = Context.Resources.GetStringArray(entriesResId);

        internal override void OnAttached()
        {
            base.OnAttached();
            var prefs = SharedPreferences;
            Value = Key != null && prefs.Contains(Key) ? prefs.GetString(Key, DefaultValue) : DefaultValue;
        }

        // VALUE is one of the entry values, or the text of an entry.
        internal override void Edit(string value)
        {
            int index = System.Array.IndexOf(EntryValues, value);
            if (index < 0)
                index = System.Array.IndexOf(Entries, value);
            if (index < 0 || index >= EntryValues.Length)
                throw new ArgumentException(value + " is not an entry of " + Key + " (" + string.Join(", ", EntryValues) + ")");
            if (CallChangeListener(EntryValues[index]))
                Value = EntryValues[index];
        }

        internal override string ShownValue
        {
            get
            {
                int index = System.Array.IndexOf(EntryValues, Value);
                return index >= 0 && index < Entries.Length ? Value + " (" + Entries[index] + ")" : Value;
            }
        }
    }

    public class TwoStatePreference : Preference
    {
        private bool _checked;

        public TwoStatePreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                _checked = value;
                if (ShouldPersist)
                    SharedPreferences.Edit().PutBoolean(Key, value).Apply();
            }
        }

        internal override void OnAttached()
        {
            base.OnAttached();
            Checked = SharedPreferences.GetBoolean(Key ?? "", DefaultValue == "true");
        }

        internal override void OnClick()
        {
            bool value = !Checked;
            if (CallChangeListener(value))
                Checked = value;
        }

        internal override void Edit(string value)
        {
            bool on = value == "on" || value == "true";
            if (on != Checked)
                OnClick();
        }

        internal override string ShownValue => Checked ? "on" : "off";
    }

    public class SwitchPreference : TwoStatePreference
    {
        public SwitchPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class CheckBoxPreference : TwoStatePreference
    {
        public CheckBoxPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class PreferenceGroup : Preference
    {
        internal readonly List<Preference> Children = new List<Preference>();

        public PreferenceGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Preference FindPreference(string key)
        {
            foreach (var child in Children)
            {
                if (child.Key == key)
                    return child;
                if (child is PreferenceGroup group && group.FindPreference(key) is Preference found)
                    return found;
            }
            return null;
        }

        public bool AddPreference(Preference preference)
        {
            // OnAttached is not called here, so an added preference neither loads its stored value
            // nor persists later changes, unlike AndroidX, which attaches it to the hierarchy.
            if (!Children.Contains(preference))
                Children.Add(preference);
            return true;
        }

        public bool RemovePreference(Preference preference) => Children.Remove(preference);
    }

    public class PreferenceCategory : PreferenceGroup
    {
        public PreferenceCategory(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public sealed class PreferenceScreen : PreferenceGroup
    {
        public PreferenceScreen(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPreferences.Get(Phone.PackageName + "_preferences");

        // Builds the preferences of the XML once, so that each one without a stored value stores its default.
        public static void SetDefaultValues(Context context, int resId, bool readAgain)
        {
            var flags = SharedPreferences.Get("_has_set_default_values");
            if (!readAgain && flags.GetBoolean("_has_set_default_values", false))
                return;
            Inflate(context, resId);
            flags.Edit().PutBoolean("_has_set_default_values", true).Apply();
        }

        internal static PreferenceScreen Inflate(Context context, int xmlId)
        {
            var root = ResourceTable.Xml(xmlId, "xml").Root;
            var screen = (PreferenceScreen)Create(context, root);
            screen.OnAttached();
            AddChildren(context, screen, root);
            return screen;
        }

        private static void AddChildren(Context context, PreferenceGroup group, XElement element)
        {
            foreach (var child in element.Elements())
            {
                var preference = Create(context, child);
                group.Children.Add(preference);
                preference.OnAttached();
                if (preference is PreferenceGroup nested)
                    AddChildren(context, nested, child);
            }
        }

        // AndroidX preferences by simple name, the app's and AndroidX's by full class name.
        private static Preference Create(Context context, XElement element)
        {
            string name = element.Name.LocalName;
            var stub = typeof(Preference).Assembly;
            var type = !name.Contains(".") ? stub.GetType("AndroidX.Preference." + name)
                : stub.GetTypes().Concat(Phone.App.GetTypes()).FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
            if (type == null || !typeof(Preference).IsAssignableFrom(type))
                throw new InflateException("Error inflating class " + name);
            try
            {
                return (Preference)Activator.CreateInstance(type, context, new XmlAttributeSet(element));
            }
            catch (TargetInvocationException ex)
            {
                throw new InflateException("Error inflating class " + name + ": " + ex.InnerException.Message, ex.InnerException);
            }
        }
    }

    public abstract class PreferenceFragmentCompat : AndroidX.Fragment.App.Fragment
    {
        public PreferenceScreen PreferenceScreen { get; private set; }

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The root key is always null here, where AndroidX passes the key given in the
            // fragment's arguments.
            OnCreatePreferences(savedInstanceState, null);
        }

        /// <summary>
        /// Inflater and container are unused. The view only holds the fragment, where AndroidX
        /// builds a RecyclerView list of the preferences.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => new PreferenceListView(Activity, this);

        public void AddPreferencesFromResource(int preferencesResId)
        {
            var screen = PreferenceManager.Inflate(Activity, preferencesResId);
            if (PreferenceScreen == null)
            {
                PreferenceScreen = screen;
            }
            else
            {
                foreach (var child in screen.Children)
                    PreferenceScreen.Children.Add(child);
            }
        }

        public Preference FindPreference(string key) => PreferenceScreen?.FindPreference(key);
    }

    // The fragment's list of preferences, as the screen shows it.
    internal sealed class PreferenceListView : ViewGroup
    {
        internal PreferenceListView(Context context, PreferenceFragmentCompat fragment) : base(context)
        {
            Fragment = fragment;
        }

        internal PreferenceFragmentCompat Fragment { get; }
    }
}
