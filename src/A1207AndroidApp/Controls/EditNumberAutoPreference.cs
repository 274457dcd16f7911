/*
 * Stores a numeric preference as millimetre text while showing and accepting it in the unit from
 * AppSettings.Unit. The getter reads the stored millimetre text and formats it for display. The
 * setter parses the input and writes it back as millimetre text, so the stored value stays in one
 * unit whatever the display unit.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using AndroidX.Preference;
using A1207AndroidApp.Utils;
using System;

namespace A1207AndroidApp.Controls
{
    public class EditNumberAutoPreference : EditTextPreference
    {
        public EditNumberAutoPreference(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public EditNumberAutoPreference(Context context)
            : base(context)
        {
        }

        public EditNumberAutoPreference(Context context, IAttributeSet attrs)
           : base(context, attrs)
        {
        }

        public EditNumberAutoPreference(Context context, IAttributeSet attrs, int defStyleAttr)
           : base(context, attrs, defStyleAttr)
        {

        }

        public EditNumberAutoPreference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
           : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public override string Text
        {
            get
            {
                // Empty or unparsable stored text reads as 0.
                double millimetres = MathHelper.NumberFromString(base.Text, 0d);
                return MathHelper.FormatMeasureValueAuto(millimetres, AppSettings.Unit);
            }

            set
            {
                // While the set_preferences_init setting is true, incoming values are taken as
                // millimetres already and stored without unit conversion.
                if (SettingsHelper.GetBoolean("set_preferences_init", false))
                {
                    base.Text = MathHelper.FormatMeasureValue(MathHelper.NumberFromString(value, 0d),
                        MeasureUnit.Mm);
                }
                else
                {
                    // Otherwise the input is in the display unit and is converted to millimetres
                    // first; unparsable input becomes 0.
                    double millimetres = MathHelper.ToMeasureValueRevert(MathHelper.NumberFromString(value, 0d), AppSettings.Unit);

                    base.Text = MathHelper.FormatMeasureValue(millimetres, MeasureUnit.Mm);
                }
            }
        }
    }
}
