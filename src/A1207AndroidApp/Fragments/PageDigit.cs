/*
 * Runs the standard measuring screen: an info panel with the latest reading and a group/cell panel
 * for stored results. Each measurement tick from the base class is moved to the UI thread to
 * refresh the result, the icons, the gain and the velocity. The measure button saves the current
 * packet and rebuilds the lists. An A-scan request from the cell menu opens a separate activity,
 * and the lists are rebuilt when it returns.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using A1207AndroidApp.Activities;
using A1207AndroidApp.Communication;
using A1207AndroidApp.Measures;
using A1207AndroidApp.Utils;

namespace A1207AndroidApp.Fragments
{
    /// <summary>
    /// The "Standard mode" page.
    /// </summary>
    public class PageDigit : FragmentBase
    {
        protected DigitInfoPanelModel _infoModel;
        protected GroupCellModel _groupCellModel;
        
        protected MeasureData MeasureData => ApplicationCore.CurrentData;
        
        #region Init routines

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.FragmentDigit, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var inflater = (LayoutInflater) Activity.GetSystemService(Context.LayoutInflaterService);
            _infoModel = new DigitInfoPanelModel(view);
            // A long press on the result title toggles the unit, and the next tick writes its
            // values in the new unit.
            _infoModel.UnitChangedEvent += () => { ToggleUnit(); };

            _groupCellModel = new GroupCellModel(Context, view, inflater);
            _groupCellModel.VibrationHandler = () => { PerformVibrate(); };
            _groupCellModel.RequestForAscanViewEvent += GroupCellModel_RequestForAscanViewEvent;
            
            var buttonMeasure = view.FindViewById<LinearLayout>(Resource.Id.measure_button_measure);
            buttonMeasure.Click += ButtonSave_Click;
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Request code 12 matches the one passed in GroupCellModel_RequestForAscanViewEvent;
            // the lists are rebuilt whatever result code comes back, so any change made on that
            // screen is shown.
            if (requestCode == 12)
            {
                _groupCellModel.Update();
            }
            
            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void AfterInit()
        {
            if (View == null)
            {
                return;
            }

            // Auto mode is set before the panels are filled; gain and velocity show dashes while
            // no packet exists yet.
            CurrentMode = TactMode.Auto;
            UpdateVelocity();
            UpdateGainText();
            _groupCellModel.Update();

            base.AfterInit();
        }

        #endregion

        protected override void MeasureTick(Packet packet)
        {
            base.MeasureTick(packet);

            // Views may only be changed on the UI thread, so all panel updates are queued there.
            Activity.RunOnUiThread(() =>
            {
                // The result is shown only when contact is not NotEnough and the thickness is
                // positive; for example, a thickness of 0 with good contact still shows the zero
                // counter text.
                if (packet.Contact != ContactType.NotEnough && Thickness > 0)
                {
                    _infoModel.SetResultValue(Thickness);
                }
                else
                {
                    _infoModel.ClearResultValue();
                }

                _infoModel.SetPepAndMethod(packet.PepType, packet.AutoMethod);
                _infoModel.SetContact(packet.Contact);

                // These two read the Packet property, not the packet argument of this tick.
                UpdateGainText();
                UpdateVelocity();
            });
        }

        private void UpdateVelocity()
        {
            if (Packet != null)
            {
                _infoModel.SetVelocityValue(Packet.Velocity);
            }
            else
            {
                _infoModel.ClearVelocityValue();
            }
        }
        
        protected void UpdateGainText()
        {
            if (Packet != null)
            {
                // The cast drops any fractional part of the gain before it is displayed.
                _infoModel.SetGainValue((int)Packet.Gain);
            }
            else
            {
                _infoModel.ClearGainValue();
            }
        }

        private void ButtonSave_Click(object sender, EventArgs e)
        {
            PerformVibrate();
            // The lists are rebuilt right after saving so the panel reflects the stored data.
            SaveAscanMeasurement(Packet, null);
            _groupCellModel.Update();
        }
        
        private void GroupCellModel_RequestForAscanViewEvent()
        {
            var intent = new Intent(Activity, typeof(AscanViewActivity));
            StartActivityForResult(intent, 12);
        }
    }
}
