/*
 * Holds the text and icon views of the B-scan info panel, looks them up once from the inflated
 * layout, and writes measurement values into them. Each setter formats with the unit read from
 * AppSettings at the moment of the call, so a unit change appears on the next update. The clear
 * methods put fixed placeholders back. The page fills the panel from the newest scan item or from
 * the item under the cursor.
 */
using Android.Views;
using Android.Widget;
using A1207AndroidApp.Utils;

namespace A1207AndroidApp.Fragments
{
    public class BscanInfoPanelModel
    {
        protected TextView _textResultValue;
        protected TextView _textSpeedValue;
        protected TextView _textGainValue;
        protected ImageView _imageContact;
        protected ImageView _imagePepMethod;

        public BscanInfoPanelModel(View view)
        {
            _textResultValue = view.FindViewById<TextView>(Resource.Id.label_bscan_result_value);
            _textSpeedValue = view.FindViewById<TextView>(Resource.Id.label_bscan_speed_value);
            _textGainValue = view.FindViewById<TextView>(Resource.Id.label_bscan_gain_value);
            _imageContact = view.FindViewById<ImageView>(Resource.Id.image_bscan_ac);
            _imagePepMethod = view.FindViewById<ImageView>(Resource.Id.image_bscan_emsat);
        }

        public void SetGainValue(int gain)
        {
            _textGainValue.Text = gain.ToString();
        }

        public void SetVelocityValue(double velocity)
        {
            _textSpeedValue.Text = velocity.FormatSpeedAuto(AppSettings.Unit);
        }

        public void ClearVelocityValue()
        {
            _textSpeedValue.Text = "-";
        }

        public void SetResultValue(double result)
        {
            var unit = AppSettings.Unit;
            // The thickness is rounded first, then converted into the current unit, then formatted
            // as a counter string.
            _textResultValue.Text = result.RoundThickness().ToMeasureValue(unit).FormatCounter(unit);
        }

        public void ClearResultValue()
        {
            _textResultValue.Text = "00.00";
        }

        public void SetContact(ContactType contact)
        {
            GuiHelper.InitContactIcon(_imageContact, contact);
        }

        public void SetPepAndMethod(PepType pep, CalculateMethod method)
        {
            GuiHelper.InitPepAndMethodIcon(_imagePepMethod, pep, method);
        }
    }
}
