/*
 * Binds the views of a measurement info panel once, then writes formatted reading values into
 * them. The owner pushes values in through the Set methods and resets fields to placeholders
 * through the Clear methods. A long press on the result title only raises UnitChangedEvent and
 * leaves the unit switch to the subscriber. Formatting uses the unit stored in AppSettings at the
 * time of each call.
 */
using A1207AndroidApp.Utils;
using Android.Views;
using Android.Widget;

namespace A1207AndroidApp.Fragments
{
    public class DigitInfoPanelModel
    {
        /// <summary>
        /// Raised with no arguments on a long press of the result title; the panel itself changes
        /// nothing.
        /// </summary>
        public event System.Action UnitChangedEvent;

        protected TextView _textResultValue;
        protected TextView _textSpeedValue;
        protected TextView _textGainValue;
        protected ImageView _imagePepMethod;
        protected ImageView _imageContact;
        
        public DigitInfoPanelModel(View view)
        {
            _textResultValue = view.FindViewById<TextView>(Resource.Id.counter);
            var textResultTitle = view.FindViewById<TextView>(Resource.Id.text_counter);
            textResultTitle.LongClick += (sender, args) =>
            {
                UnitChangedEvent?.Invoke();
            };
            
            _textSpeedValue = view.FindViewById<TextView>(Resource.Id.speed_value);
            _textGainValue = view.FindViewById<TextView>(Resource.Id.gain_value);
            _imagePepMethod = view.FindViewById<ImageView>(Resource.Id.image_pep_method);
            _imageContact = view.FindViewById<ImageView>(Resource.Id.image_contact); 
        }

        public void SetGainValue(int gain)
        {
            _textGainValue.Text = gain.ToString();
        }

        public void ClearGainValue()
        {
            _textGainValue.Text = "-";
        }
        
        public void SetVelocityValue(double velocity)
        {
            // The unit is read on every call, so after a unit toggle the next value written shows
            // the new unit.
            _textSpeedValue.Text = MathHelper.FormatSpeedAuto(velocity, AppSettings.Unit);
        }
        
        public void ClearVelocityValue()
        {
            _textSpeedValue.Text = "-";
        }

        public void SetResultValue(double result)
        {
            // The unit is read once so that the conversion and the formatting below use the same
            // unit even if the setting changes in between.
            var unit = AppSettings.Unit;
            // Rounds the raw thickness first, then converts it into the display unit, then formats
            // it as counter text.
            _textResultValue.Text = MathHelper.FormatCounter(
                MathHelper.ToMeasureValue(
                    MathHelper.RoundThickness(result), 
                    unit), 
                unit);
        }

        public void ClearResultValue()
        {
            // Unlike the dash used by the other fields, the result falls back to a zero-looking
            // counter text.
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
