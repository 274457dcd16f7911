/*
 * Shows the lowest and highest thickness of the B-scan as text in two labels found once in the
 * layout, formatting both values with the unit read from AppSettings on each call.
 */
using Android.Views;
using Android.Widget;
using A1207AndroidApp.Utils;

namespace A1207AndroidApp.Fragments
{
    public class BscanRangePanelModel
    {
        protected TextView _textMinValue;
        protected TextView _textMaxValue;

        public BscanRangePanelModel(View view)
        {
            _textMinValue = view.FindViewById<TextView>(Resource.Id.label_bscan_min_value);
            _textMaxValue = view.FindViewById<TextView>(Resource.Id.label_bscan_max_value);
        }

        public void SetMinMaxValues(double minValue, double maxValue)
        {
            var unit = AppSettings.Unit;
            _textMinValue.Text = minValue.FormatThicknessAuto(unit);
            _textMaxValue.Text = maxValue.FormatThicknessAuto(unit);
        }
    }
}
