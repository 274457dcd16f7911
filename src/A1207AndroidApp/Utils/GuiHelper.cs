/*
 * Maps device and measurement state to Android resources. A battery percentage selects one of
 * seven battery drawables. Tact mode, freeze state, contact, and probe and method pairs select
 * icons. Measure units map to localized length and speed unit strings. Each Init method returns
 * quietly when its view is missing, and leaves the image unchanged for enum values it has no case
 * for. The unit-text methods come in Fragment and Context overloads that return an empty string
 * for unknown units.
 */
using Android.Content;
using Android.Widget;
using AndroidX.Fragment.App;
using A1207AndroidApp.Measures;
using Resource = A1207AndroidApp.Resource;
using Android.Views;

namespace A1207AndroidApp.Utils
{
    public static class GuiHelper
    {
        /// <summary>
        /// Thresholds are inclusive upper bounds: 0–2 gives battery_0, 3–6 battery_5, 7–27
        /// battery_20, 28–48 battery_40, 49–69 battery_60, 70–90 battery_80, and 91 or more
        /// battery_100. For example, 50 gives battery_60, and any negative level gives battery_0.
        /// </summary>
        public static int GetBatteryIcon (int level)
        {
            int resId;
            
            if (level <= 2)
                resId = Resource.Drawable.battery_0;
            else if (level <= 6)
                resId = Resource.Drawable.battery_5;
            else if(level <= 27)
                resId = Resource.Drawable.battery_20;
            else if(level <= 48)
                resId = Resource.Drawable.battery_40;
            else if(level <= 69)
                resId = Resource.Drawable.battery_60;
            else if(level <= 90)
                resId = Resource.Drawable.battery_80;
            else
                resId = Resource.Drawable.battery_100;

            return resId;
        }

        /// <summary>
        /// The fragment's View must already exist. Each label is updated only if it is present in
        /// the layout, so layouts with just one of the two labels also work.
        /// </summary>
        public static void InitMeasureUnit(Fragment fragment, MeasureUnit unit = MeasureUnit.Mm)
        {
            var textLength = fragment.View.FindViewById<TextView>(Resource.Id.TextViewSignalLengthUnit);
            if (textLength != null)
                textLength.Text = GetLengthUnitText(fragment, unit);


            var textSpeed = fragment.View.FindViewById<TextView>(Resource.Id.TextViewSetUpSpeedUnit);
            if (textSpeed != null)
                textSpeed.Text = GetSpeedUnitText(fragment, unit);
        }

        public static void InitTactMode(View view, TactMode mode = TactMode.Auto, bool debug = false)
        {
            var imageView = view.FindViewById<ImageView>(Resource.Id.ImageViewControlIcon);
            if (imageView == null)
                return;

            // Only Auto and Manual set an image; any other mode leaves the current one.
            switch(mode)
            {
                case TactMode.Auto:
                    imageView.SetImageResource(Resource.Drawable.broadcast_transmission);
                    break;
                case TactMode.Manual:
                    imageView.SetImageResource(Resource.Drawable.broadcast_transmission_manual);
                    break;
            }
        }
        public static void InitFreezeIcon(View view, bool enabled)
        {
            var imageView = view.FindViewById<ImageView>(Resource.Id.ImageViewFreezeModeIcon);
            if (imageView != null)
                imageView.Visibility = enabled ? ViewStates.Invisible : ViewStates.Visible;
        }

        public static void InitContactIcon(ImageView icon, ContactType contact = ContactType.No)
        {
            if (icon == null)
                return;

            // Only No and Strong have icons. Any other contact value leaves the image that was set
            // before.
            switch (contact)
            {
                case ContactType.No:
                    icon.SetImageResource(Resource.Drawable.label_no_contact);
                    break;
                case ContactType.Strong:
                    icon.SetImageResource(Resource.Drawable.label_strong_contact);
                    break;
                default:
                    break;
            }
        }

        public static void InitPepAndMethodIcon (ImageView icon, PepType pep, CalculateMethod method)
        {
            if (icon == null)
                return;

            // The probe type is chosen first and then the method. None shows one icon whatever the
            // method, while IE and RS each have an icon for None and for methods 1 to 3.
            switch (pep)
            {
                case PepType.None:
                    icon.SetImageResource(Resource.Drawable.pep_none);
                    break;

                case PepType.IE:
                    switch (method)
                    {
                        case CalculateMethod.None:
                            icon.SetImageResource(Resource.Drawable.pep_ie_none);
                            break;
                        case CalculateMethod.Method1:
                            icon.SetImageResource(Resource.Drawable.pep_ie_method_1);
                            break;
                        case CalculateMethod.Method2:
                            icon.SetImageResource(Resource.Drawable.pep_ie_method_2);
                            break;
                        case CalculateMethod.Method3:
                            icon.SetImageResource(Resource.Drawable.pep_ie_method_3);
                            break;
                        default:
                            break;
                    }
                    break;

                case PepType.RS:
                    switch (method)
                    {
                        case CalculateMethod.None:
                            icon.SetImageResource(Resource.Drawable.pep_rs_none);
                            break;
                        case CalculateMethod.Method1:
                            icon.SetImageResource(Resource.Drawable.pep_rs_method_1);
                            break;
                        case CalculateMethod.Method2:
                            icon.SetImageResource(Resource.Drawable.pep_rs_method_2);
                            break;
                        case CalculateMethod.Method3:
                            icon.SetImageResource(Resource.Drawable.pep_rs_method_3);
                            break;
                        default:
                            break;
                    }
                    break;
            }
        }

        public static string GetLengthUnitText(Fragment fragment, MeasureUnit unit)
        {
            switch (unit) {
                case MeasureUnit.Mm:
                    return fragment.GetText(A1207AndroidApp.Resource.String.common_mm_unit);
                case MeasureUnit.Inch:
                    return fragment.GetText(A1207AndroidApp.Resource.String.common_inch_unit);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Same mapping as the Fragment overload, for callers that have only a Context.
        /// </summary>
        public static string GetLengthUnitText(Context context, MeasureUnit unit)
        {
            switch (unit)
            {
                case MeasureUnit.Mm:
                    return context.GetText(A1207AndroidApp.Resource.String.common_mm_unit);
                case MeasureUnit.Inch:
                    return context.GetText(A1207AndroidApp.Resource.String.common_inch_unit);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Declared as an extension on Context, so it can be called as
        /// context.GetSpeedUnitText(unit). The Fragment overload is an ordinary static method.
        /// </summary>
        public static string GetSpeedUnitText(this Context context, MeasureUnit unit)
        {
            switch (unit)
            {
                case MeasureUnit.Mm:
                    return context.GetText(A1207AndroidApp.Resource.String.common_mm_per_us_unit);
                case MeasureUnit.Inch:
                    return context.GetText(A1207AndroidApp.Resource.String.common_inch_per_us_unit);
                default:
                    return string.Empty;
            }
        }

        public static string GetSpeedUnitText(Fragment fragment, MeasureUnit unit)
        {
            switch (unit)
            {
                case MeasureUnit.Mm:
                    return fragment.GetText(A1207AndroidApp.Resource.String.common_mm_per_us_unit);
                case MeasureUnit.Inch:
                    return fragment.GetText(A1207AndroidApp.Resource.String.common_inch_per_us_unit);
                default:
                    return string.Empty;
            }
        }
    }
}
