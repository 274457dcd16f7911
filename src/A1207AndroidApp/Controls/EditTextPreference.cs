using System;
using AndroidX.Preference;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Java.Lang;

namespace A1207AndroidApp.Controls
{
    /// <summary>
    /// Edit text preference whose summary is a format pattern filled with the current text, e.g.
    /// summary "%s mm" with text "12" shows "12 mm".
    /// </summary>
    public class EditTextPreference : AndroidX.Preference.EditTextPreference
    {
        // Cache of the summary formatted.
        private ICharSequence _summaryFormatted;

        /// <summary>
        ///     Constructor found in XML (runtime instantiation).
        ///     Signature just passes the parameters to the parent,
        ///     but is mandatory, as the class needs to be instantiable by the XmlLayoutInflater,
        ///     via reflection (as both Activities and Fragments use that as root).
        /// </summary>
        public EditTextPreference(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
            // EMPTY
        }

        /// <summary>
        ///     This constructor can't be called from XML.
        ///     Signature for programmatic instantiation.
        ///     This constructor can be safely called when used from code (e.g. if we need to dynamically add a button to
        ///     interface).
        /// </summary>
        /// <param name="context"></param>
        public EditTextPreference(Context context) : base(context)
        {
            // EMPTY
        }

        /// <summary>
        ///     If we want to perform an inflate that applies the styling from the base class
        ///     and also the sub-class we need to create this constructor that passes those
        ///     to the base class.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="attrs"></param>
        public EditTextPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Only the XML constructor keeps the pattern; with the others, or with no summary in
            // XML, the cache stays null and the base summary is used unchanged.
            PreferenceChange += OnPreferenceChange;
            _summaryFormatted = base.SummaryFormatted;
        }

        /// <summary>
        ///     This construct can't be called from XML, but can be called from code.
        /// </summary>
        public EditTextPreference(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
            defStyleAttr)
        {
            // EMPTY
        }

        public EditTextPreference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(
            context, attrs, defStyleAttr, defStyleRes)
        {
            // EMPTY
        }


        public override ICharSequence SummaryFormatted
        {
            get
            {
                if (_summaryFormatted == null)
                {
                    return base.SummaryFormatted;
                }

                // The pattern is applied on every read so the summary tracks Text.
                return new Java.Lang.String(Java.Lang.String.Format(_summaryFormatted.ToString(), Text));
            }
            set
            {
                // A non-null value replaces the stored pattern, so it must itself be a format
                // string; null clears it and falls back to the base summary.
                base.SummaryFormatted = value;
                if (value == null && _summaryFormatted != null)
                {
                    _summaryFormatted = null;
                }
                else if (value != null && !value.Equals(_summaryFormatted))
                {
                    _summaryFormatted = value;
                }
            }
        }

        /// <summary>
        /// Fires before the new value is stored, so the summary is formatted from NewValue rather
        /// than Text.
        /// </summary>
        private void OnPreferenceChange(object sender, PreferenceChangeEventArgs preferenceChangeEventArgs)
        {
            string text = preferenceChangeEventArgs.NewValue.ToString();
            // Without a cached pattern the base summary stays as it is.
            if (_summaryFormatted == null)
                return;
            base.SummaryFormatted = new Java.Lang.String(Java.Lang.String.Format(_summaryFormatted.ToString(), text));
        }
    }
}
