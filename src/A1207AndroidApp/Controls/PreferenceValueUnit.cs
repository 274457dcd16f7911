/*
 * An edit-text preference whose summary shows its text, followed by a unit label when a string
 * resource id is set. Setting Text or UnitId, or any preference change, rebuilds the summary. A
 * _UnitId of -1 means no label is added.
 */
using AndroidX.Preference;
using A1207AndroidApp.Utils;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace A1207AndroidApp.Controls
{
    public class PreferenceValueUnit : AndroidX.Preference.EditTextPreference
    {
        //-------------------------------------

        protected int _UnitId = -1;

        public PreferenceValueUnit(Context context)
            : base(context)
        {
            Initialize();
        }

        public PreferenceValueUnit(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public PreferenceValueUnit(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public PreferenceValueUnit(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        protected PreferenceValueUnit(System.IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Initialize();
        }

        //-------------------------------------
        #region Classic methods

        protected void Initialize()
        {
            // Each constructor, including the JNI one, calls this.
            PreferenceChange += OnPreferenceChange;
        }

        private void OnPreferenceChange(object sender, PreferenceChangeEventArgs preferenceChangeEventArgs)
        {
            UpdateSummary();
        }

        /// <summary>
        /// Write-only; the summary is rebuilt at once, so the unit can be set before or after Text.
        /// </summary>
        public int UnitId
        {
            set
            {
                _UnitId = value;
                UpdateSummary();
            }
        }

        public override string Text
        {
            get => base.Text;
            set
            {
                base.Text = value;
                UpdateSummary();
            }
        }

        protected void UpdateSummary()
        {
            string summary = Text;
            if (_UnitId != -1)
            {
                // The label is added after a blank: text 12 with a resource reading mm gives the
                // summary 12 mm.
                summary += " " + Context.GetText(_UnitId);
            }

            Summary = summary;
        }

        #endregion
    }
}
