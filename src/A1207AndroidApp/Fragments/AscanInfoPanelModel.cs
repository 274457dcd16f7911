/*
 * Binds the A-scan info panel's text and image views once, then lets callers push gain, velocity,
 * thickness result, contact and probe/method values into them, or blank them with placeholders.
 * Long presses on the result label and on the method wrapper view are passed on as parameterless
 * events, so the owner decides what changes. The panel itself keeps no measurement state.
 */
using System;
using A1207AndroidApp.Utils;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace A1207AndroidApp.Fragments
{
    public class AscanInfoPanelModel
    {
        #region Fields

        protected TextView _textResultValue;
        protected TextView _textSpeedValue;
        protected TextView _textGainValue;

        protected ImageView _imagePepMethod;
        protected ImageView _imageContact;

        /// <summary>
        /// Raised on a long press of the result label; nothing in this class subscribes to it.
        /// </summary>
        public event Action UnitChangedEvent;
        public event Action ModeChangedEvent;

        #endregion

        #region Constructors

        public AscanInfoPanelModel(View view)
        {
            _textResultValue = view.FindViewById<TextView>(Resource.Id.textResultValue);
            var textResult = view.FindViewById<TextView>(Resource.Id.textResult);
            // The label view itself is not kept; only its long-press subscription is needed.
            textResult.LongClick += (a, b) =>
            {
                UnitChangedEvent?.Invoke();
            };

            _textSpeedValue = view.FindViewById<TextView>(Resource.Id.textSpeedValue);
            _textGainValue = view.FindViewById<TextView>(Resource.Id.textGainValue);

            _imageContact = view.FindViewById<ImageView>(Resource.Id.imageContact);

            _imagePepMethod = view.FindViewById<ImageView>(Resource.Id.imagePepMethod);
            // The long press comes from the wrapper view rather than from the icon held in
            // _imagePepMethod, so the touch area is the wrapper's.
            var imagePepMethodWrapper = view.FindViewById<ImageView>(Resource.Id.viewPepMethodWrapper);
            imagePepMethodWrapper.LongClick += (a, b) =>
            {
                ModeChangedEvent?.Invoke();
            };
        }

        #endregion

        #region Setters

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
            // AppSettings.Unit is read on every call, so a unit change only shows after the next
            // set.
            _textSpeedValue.Text = MathHelper.FormatSpeedAuto(velocity, AppSettings.Unit);
        }

        public void ClearVelocityValue()
        {
            _textSpeedValue.Text = "-";
        }

        public void SetResultValue(double result)
        {
            var unit = AppSettings.Unit;
            // The thickness is rounded first, then converted into the current unit, then
            // formatted, so rounding happens before unit conversion.
            _textResultValue.Text = MathHelper.FormatCounter(MathHelper.ToMeasureValue(MathHelper.RoundThickness(result), unit), unit);
        }

        public void ClearResultValue()
        {
            // Unlike the other clears, which show a dash, the result shows a zeroed number
            // pattern.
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

        #endregion
    }
}
