/*
 * An edit-text preference for a length that is stored as a millimetre string but read and edited
 * in the app's current unit. The Text getter converts the stored millimetres to the current unit.
 * The setter parses the input and stores millimetres, converting from the current unit unless the
 * set_preferences_init setting is true. The summary, the value plus a unit label, is rebuilt after
 * each set and on every preference change. Each constructor attaches the change handler through
 * Initialize.
 */
using AndroidX.Preference;
using A1207AndroidApp.Utils;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace A1207AndroidApp.Controls
{
    public class PreferenceLengthValueUnit : AndroidX.Preference.EditTextPreference
    {
        //-------------------------------------

        public PreferenceLengthValueUnit(Context context)
            : base(context)
        {
            Initialize();
        }

        public PreferenceLengthValueUnit(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public PreferenceLengthValueUnit(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public PreferenceLengthValueUnit(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        protected PreferenceLengthValueUnit(System.IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Initialize();
        }

        //-------------------------------------
        #region Classic methods

        protected void Initialize()
        {
            PreferenceChange += OnPreferenceChange;
        }

        private void OnPreferenceChange(object sender, PreferenceChangeEventArgs preferenceChangeEventArgs)
        {
            UpdateSummary();
        }

        public override string Text
        {
            get
            {
                // The stored text is parsed with 0 as the fallback value before it is converted
                // for display.
                double millimetres = MathHelper.NumberFromString(base.Text, 0d);
                return MathHelper.FormatMeasureValueAuto(millimetres, AppSettings.Unit);
            }
            set
            {
                double number = MathHelper.NumberFromString(value, 0d);
                // While this setting is true, the incoming number is taken as millimetres already
                // and stored unconverted.
                if (SettingsHelper.GetBoolean("set_preferences_init", false))
                {
                    base.Text = MathHelper.FormatMeasureValue(number, MeasureUnit.Mm);
                }
                else
                {
                    // Otherwise the number is in the current unit and is turned back into
                    // millimetres before it is stored.
                    double millimetres = MathHelper.ToMeasureValueRevert(number, AppSettings.Unit);
                    base.Text = MathHelper.FormatMeasureValue(millimetres, MeasureUnit.Mm);
                }

                UpdateSummary();
            }
        }

        public void UpdateSummary()
        {
            // Reads the value saved under Key, not base.Text, with 0 as the default.
            double millimetres = SettingsHelper.GetStringAsNumber(Key, 0);
            Summary = MathHelper.FormatMeasureValueAuto(millimetres, AppSettings.Unit) + " " + GuiHelper.GetLengthUnitText(Context, AppSettings.Unit);
        }

        #endregion
    }
}
