/*
 * Shows a live A-scan plot and lets the user move the view, gate strobes and gain from a keypad or
 * by touch gestures. OnViewCreated builds the interaction state, info panel, keypad model, plot
 * view and gesture listener and wires their events. AfterInit resets them to a starting view.
 * MeasureTick then turns each packet into plot data, a thickness marker and an auto-zoom window
 * centred on that marker. The keypad and the gestures share one AscanInteractionState, which
 * decides whether input moves the view, a strobe or the gain, and most changes end by sending
 * parameters to the service when it is connected.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Views;
using A1207AndroidApp.Controls;
using A1207AndroidApp.Utils;
using OxyPlot;
using OxyPlot.Xamarin.Android;
using AndroidX.AppCompat.App;


namespace A1207AndroidApp.Fragments
{
    /// <summary>
    /// Fragment for the A-scan page. The fields are created in OnViewCreated, so members that use
    /// them rely on the view having been created first.
    /// </summary>
    public class PageAscan : FragmentBase
    {
        /// <summary>
        /// Shared with AscanPlotGestures, so a mode picked by touch is seen by the keypad handlers,
        /// and the other way round.
        /// </summary>
        protected AscanInteractionState _state;
        protected AscanInfoPanelModel _infoModel;
        protected AscanKeypadModel _keypadModel;

        protected AscanPlotView _plot;
        private AscanPlotGestures _plotGestures;
        private GestureDetector _plotGestureDetector;

        /// <summary>
        /// Set by AfterInit and cleared by the first packet that yields a thickness marker.
        /// ResetAutoZoom is therefore applied once per init, and later packets only move the
        /// AutoZoomLeft/Right bounds.
        /// </summary>
        protected bool _needAutoZoom;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_ascan, container, false);
        }
			
        /// <summary>
        /// The state must exist before AscanPlotGestures is built, because the listener keeps that
        /// reference. The plot's Touch event feeds the GestureDetector, which calls back into the
        /// listener.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _state = new AscanInteractionState();
            _state.InteractionChangedByPlotEvent += State_InteractionChangedByPlotEvent;
            _state.InteractionChangedByKeypadEvent += State_InteractionChangedByKeypadEvent;

            _infoModel = new AscanInfoPanelModel(view);
            // Both info-panel toggles are routed to FragmentBase members, so the panel itself
            // holds no mode or unit logic.
            _infoModel.UnitChangedEvent += () => ToggleUnit();
            _infoModel.ModeChangedEvent += () => ToggleMode();

            _keypadModel = new AscanKeypadModel(Activity, view);
            _keypadModel.VibrationHandler = () => PerformVibrate();
            _keypadModel.InteractionEvent += KeypadModel_InteractionEvent;
            _keypadModel.AlgorithmChangedEvent += KeypadModel_AlgorithmChangedEvent;
            _keypadModel.GateResetRequest += KeypadModel_GateResetRequest;
            _keypadModel.SaveMeasurementEvent += KeypadModel_SaveMeasurementEvent;

            _plot = view.FindViewById<AscanPlotView>(Resource.Id.plot_ascan);
            _plot.Touch += Plot_Touch;

            _plotGestures = new AscanPlotGestures(_state, _plot);
            // Every gesture that changes the plot or a strobe ends by pushing parameters to the
            // device through DeviceDataChanged.
            _plotGestures.DataChangedEvent += () => DeviceDataChanged();

            _plotGestureDetector = new GestureDetector(Activity, _plotGestures);
        }

        /// <summary>
        /// Returns early when View is null, because the fields set in OnViewCreated would not be
        /// ready to use.
        /// </summary>
        protected override void AfterInit()
        {
            if (View == null)
                return;

            // Arms a one-time auto-zoom reset for the first measured marker after this init.
            _needAutoZoom = true;
            _state.Reset();
            _keypadModel.InitState(_state, CurrentMode);

            // The starting window runs from 0 to ShownAscanLength, the same width MeasureTick
            // later keeps while it follows the marker.
            _plot.AutoZoomLeft = 0;
            _plot.AutoZoomRight = AppSettings.ShownAscanLength;
            _plot.UpdateLimits();
			_plot.UpdateDataView();

            _plot.EnsureStrobe1();
            _plot.EnsureStrobe2();
            // The strobe highlight is synced to the state that Reset just set, so only the strobe
            // of the active gate is shown as selected.
            _plot.SelectStrobe1(_state.InteractionType == AscanInteractionType.Gate1);
            _plot.SelectStrobe2(_state.InteractionType == AscanInteractionType.Gate2);

            _plot.ResetAutoZoom();
            UpdateGainText();

            // The result, velocity, contact and PEP/method readouts start empty until a packet
            // fills them in.
            _infoModel.ClearResultValue();
            _infoModel.ClearVelocityValue();
            _infoModel.SetContact(ContactType.No);
            _infoModel.SetPepAndMethod(PepType.None, CalculateMethod.None);

            base.AfterInit();
        }

        /// <summary>
        /// The data work runs on the calling thread, and every view and info-panel update is posted
        /// to the UI thread with RunOnUiThread.
        /// </summary>
        protected override void MeasureTick(Communication.Packet packet)
        {
            base.MeasureTick(packet);

            _plot.SetVectorOffset(packet.Offset_Old);

            // -1 means no marker. It fails the resultX >= 0 test below, so the auto-zoom window is
            // left unchanged.
            double resultX = -1;
            List<DataPoint> markers = new List<DataPoint>();

            // A marker is drawn only in manual mode or when the packet reports an automatic
            // method, and only when Thickness is positive and the packet returns a defined point.
            if (CurrentMode == TactMode.Manual || packet.AutoMethod != CalculateMethod.None)
            {
                if (Thickness > 0)
                {
                    DataPoint marker = packet.GetVisualThickness(Thickness);
                    if (!marker.Equals(DataPoint.Undefined))
                    {
                        markers.Add(marker);
                        // The marker's X is converted back with the packet's unit so it can be
                        // compared with the AppSettings lengths below.
                        resultX = marker.X.ToMeasureValueRevert(packet.Unit);
                    }
                }
            }

            if (resultX >= 0)
            {
                double visualMax = AppSettings.VisualAscanMax;
                double length = AppSettings.ShownAscanLength;

                // The window is centred on the marker but clamped to the ends. With length 20 and
                // visualMax 100: resultX 5 gives 0..20, resultX 95 (above 90) gives 80..100, and
                // resultX 50 gives 40..60.
                if (resultX < length / 2)
                {
                    _plot.AutoZoomLeft = 0;
                    _plot.AutoZoomRight = length;
                }
                else if (resultX > visualMax - length / 2)
                {
                    _plot.AutoZoomLeft = visualMax - length;
                    _plot.AutoZoomRight = visualMax;
                }
                else
                {
                    _plot.AutoZoomLeft = resultX - length / 2;
                    _plot.AutoZoomRight = resultX + length / 2;
                }

                // Only the first marker after init snaps the view. Later packets just update the
                // bounds, so a user zoom is not overwritten each tick.
                if (_needAutoZoom)
                {
                    _needAutoZoom = false;
                    _plot.ResetAutoZoom();
                }
            }

            // Points are requested only for the current visible X range, read before the UI block
            // is posted.
            IList<DataPoint> points = packet.GetAscanPoints(_plot.ActualMinimumX, _plot.ActualMaximumX);
            Activity.RunOnUiThread(() =>
            {
                _plot.SetData(points);
                _plot.SetMarkers(markers);
                _plot.Refresh(true);

                // A result is shown only with contact and a positive thickness; otherwise the
                // readout is cleared.
                if (packet.Contact != ContactType.No && Thickness > 0)
                    _infoModel.SetResultValue(Thickness);
                else
                    _infoModel.ClearResultValue();

                _infoModel.SetContact(packet.Contact);
                _infoModel.SetPepAndMethod(packet.PepType, packet.AutoMethod);

                // In Auto mode the gain comes from the packet, so the text is refreshed every
                // tick. In Manual mode it changes only through ChangeHardwareGain.
                if (CurrentMode == TactMode.Auto)
                    UpdateGainText();

                UpdateVelocity();
            });
        }

        /// <summary>
        /// Matches the WaitCallback signature and ignores state. It runs on a thread-pool thread
        /// queued by the save dialog, stores the plot size for the saved image, saves the current
        /// Packet, and then hides the loading indicator on the UI thread.
        /// </summary>
        protected void PerformMeasureSave(object state)
        {
            AppSettings.AscanImageSizeX = _plot.Width;
            AppSettings.AscanImageSizeY = _plot.Height;

            SaveAscanMeasurement(Packet, _plot);

            Activity.RunOnUiThread(() =>
            {
                ((MainActivity)Activity).HideLoading();
            });
        }

        /// <summary>
        /// Adds step to the stored gain and clamps it to the hardware range. A step past either
        /// bound leaves the gain at HARDWARE_GAIN_MIN or HARDWARE_GAIN_MAX.
        /// </summary>
        protected void ChangeHardwareGain(double step)
        {
            double gain = AppSettings.Gain + step;
            gain = MathHelper.Clamp(gain, Consts.HARDWARE_GAIN_MIN, Consts.HARDWARE_GAIN_MAX);

            AppSettings.Gain = gain;
        }

        /// <summary>
        /// Manual mode shows the gain from the settings, Auto mode shows the last packet's gain, or
        /// clears the field when no packet exists. The int cast drops the fraction.
        /// </summary>
        protected void UpdateGainText()
        {
            if (CurrentMode == TactMode.Manual)
                _infoModel.SetGainValue((int)AppSettings.Gain);
            else if (Packet != null)
                _infoModel.SetGainValue((int)Packet.Gain);
            else
                _infoModel.ClearGainValue();
        }

        private void UpdateVelocity()
        {
            if (Packet != null)
                _infoModel.SetVelocityValue(Packet.Velocity);
            else
                _infoModel.ClearVelocityValue();
        }

        /// <summary>
        /// Sends parameters only while the service is connected, so calls made without a connection
        /// do nothing.
        /// </summary>
        private void DeviceDataChanged()
        {
            if (ApplicationCore.IsServiceConnected)
                ApplicationCore.Service.SendParameters();
        }

        /// <summary>
        /// If the detector throws, the exception is swallowed and the detector is replaced with a
        /// new one bound to the same listener, so later touches still reach the gestures.
        /// </summary>
        private void Plot_Touch(object sender, View.TouchEventArgs e)
        {
            try
            {
                _plotGestureDetector.OnTouchEvent(e.Event);
            }
            catch
            {
                _plotGestureDetector.Dispose();
                _plotGestureDetector = new GestureDetector(Activity, _plotGestures);
            }
        }

        /// <summary>
        /// Handles a mode change made from the keypad, where only the strobe highlight needs
        /// syncing. Zoom and Gain both leave neither strobe selected.
        /// </summary>
        private void State_InteractionChangedByKeypadEvent()
        {
            switch (_state.InteractionType)
            {
                case AscanInteractionType.Zoom:
                    _plot.SelectStrobe1(false);
                    _plot.SelectStrobe2(false);
                    break;

                case AscanInteractionType.Gate1:
                    _plot.SelectStrobe1(true);
                    _plot.SelectStrobe2(false);
                    break;

                case AscanInteractionType.Gate2:
                    _plot.SelectStrobe1(false);
                    _plot.SelectStrobe2(true);
                    break;

                case AscanInteractionType.Gain:
                    _plot.SelectStrobe1(false);
                    _plot.SelectStrobe2(false);
                    break;
            }
        }

        /// <summary>
        /// Handles a mode change made by a plot gesture. The gesture already set the strobe
        /// highlight, so only the keypad is refreshed.
        /// </summary>
        private void State_InteractionChangedByPlotEvent()
        {
            _keypadModel.SetInteraction();
        }

        /// <summary>
        /// step1 drives pans, strobe moves and gain steps, and stepX, which is also step1, drives
        /// view zoom. The switch runs on the UI thread, while DeviceDataChanged at the end runs
        /// right after posting on the calling thread.
        /// </summary>
        private void KeypadModel_InteractionEvent(AscanKeypadModel.InteractionType type, double step1, double step2)
        {
            double step = step1;
            double stepX = step1;
            double stepY = step2;

            Activity.RunOnUiThread(() =>
            {
                switch (type)
                {
                    case AscanKeypadModel.InteractionType.Up:
                        // Zoom mode moves the view. Gate modes move the selected strobe only in
                        // Manual mode; otherwise the key has no effect.
                        if (_state.InteractionType == AscanInteractionType.Zoom)
                            _plot.PanY(step);
                        else if (_state.InteractionType == AscanInteractionType.Gate1 && CurrentMode == TactMode.Manual)
                            _plot.PanStrobe1(0, step);
                        else if (_state.InteractionType == AscanInteractionType.Gate2 && CurrentMode == TactMode.Manual)
                            _plot.PanStrobe2(0, step);
                        break;

                    case AscanKeypadModel.InteractionType.Down:
                        if (_state.InteractionType == AscanInteractionType.Zoom)
                            _plot.PanY(-step);
                        else if (_state.InteractionType == AscanInteractionType.Gate1 && CurrentMode == TactMode.Manual)
                            _plot.PanStrobe1(0, -step);
                        else if (_state.InteractionType == AscanInteractionType.Gate2 && CurrentMode == TactMode.Manual)
                            _plot.PanStrobe2(0, -step);
                        break;

                    // Left and Right pan along X with a negative or positive step, mirroring the Y
                    // handling of Up and Down.
                    case AscanKeypadModel.InteractionType.Left:
                        if (_state.InteractionType == AscanInteractionType.Zoom)
                            _plot.PanX(-step);
                        else if (_state.InteractionType == AscanInteractionType.Gate1 && CurrentMode == TactMode.Manual)
                            _plot.PanStrobe1(-step, 0);
                        else if (_state.InteractionType == AscanInteractionType.Gate2 && CurrentMode == TactMode.Manual)
                            _plot.PanStrobe2(-step, 0);
                        break;

                    case AscanKeypadModel.InteractionType.Right:
                        if (_state.InteractionType == AscanInteractionType.Zoom)
                            _plot.PanX(step);
                        else if (_state.InteractionType == AscanInteractionType.Gate1 && CurrentMode == TactMode.Manual)
                            _plot.PanStrobe1(step, 0);
                        else if (_state.InteractionType == AscanInteractionType.Gate2 && CurrentMode == TactMode.Manual)
                            _plot.PanStrobe2(step, 0);
                        break;

                    case AscanKeypadModel.InteractionType.Plus:
                        // Plus passes a negated step to Zoom, and Minus below passes it positive.
                        // For strobes and gain, Plus grows the value and Minus shrinks it.
                        if (_state.InteractionType == AscanInteractionType.Zoom)
                            _plot.Zoom(-stepX, 0);
                        else if (_state.InteractionType == AscanInteractionType.Gate1 && CurrentMode == TactMode.Manual)
                            _plot.ZoomStrobe1(step);
                        else if (_state.InteractionType == AscanInteractionType.Gate2 && CurrentMode == TactMode.Manual)
                            _plot.ZoomStrobe2(step);
                        else if (_state.InteractionType == AscanInteractionType.Gain && CurrentMode == TactMode.Manual && !IsDebug)
                        {
                            ChangeHardwareGain(step);
                            UpdateGainText();
                        }
                        break;

                    case AscanKeypadModel.InteractionType.Minus:
                        if (_state.InteractionType == AscanInteractionType.Zoom)
                            _plot.Zoom(stepX, 0);
                        else if (_state.InteractionType == AscanInteractionType.Gate1 && CurrentMode == TactMode.Manual)
                            _plot.ZoomStrobe1(-step);
                        else if (_state.InteractionType == AscanInteractionType.Gate2 && CurrentMode == TactMode.Manual)
                            _plot.ZoomStrobe2(-step);
                        else if (_state.InteractionType == AscanInteractionType.Gain && CurrentMode == TactMode.Manual && !IsDebug)
                        {
                            ChangeHardwareGain(-step);
                            UpdateGainText();
                        }
                        break;
                }
            });

            DeviceDataChanged();
        }

        /// <summary>
        /// A new algorithm re-runs Init, which ends in AfterInit through the base class, and then
        /// pushes the parameters.
        /// </summary>
        private void KeypadModel_AlgorithmChangedEvent()
        {
            Init();
            DeviceDataChanged();
        }

        private void KeypadModel_GateResetRequest()
        {
        }
        /// <summary>
        /// Does nothing in debug mode, while measuring is disabled, or before a first packet
        /// arrives.
        /// </summary>
        private void KeypadModel_SaveMeasurementEvent()
        {
            if (IsDebug || !MeasureEnabled || Packet == null)
                return;

            // The dialog is shown only when storage permission is already granted.
            if (PermissionsHelper.CheckAndRequestStoragePermission(Activity))
            {
                bool editMode = SettingsHelper.GetBoolean("set_cell_edit_mode", false);
                // The stored cell index is shown to the user one-based.
                int currentCell = ApplicationCore.CurrentData.Cell + 1;

                AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
                // Edit mode changes both the title and the message, and both messages insert the
                // cell number.
                builder.SetTitle(editMode ? Resource.String.msg_control_title : Resource.String.msg_save_title);
                builder.SetMessage(editMode ? string.Format(GetText(Resource.String.msg_save_exist_mode), currentCell) : string.Format(GetText(Resource.String.msg_save_measurement), currentCell));
                builder.SetCancelable(true);
                builder.SetNegativeButton(Resource.String.action_cancel, (sender, e) => ((Dialog)sender).Cancel());
                builder.SetPositiveButton(Resource.String.action_ok, (sender, e) =>
                {
                    ((MainActivity)Activity).ShowLoading(GetText(Resource.String.msg_saving_measurement));
                    // The loading indicator is shown first, and the save then runs off the UI
                    // thread. PerformMeasureSave hides the indicator when it finishes.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(PerformMeasureSave));
                });
                builder.Create().Show();
            }
        }

        /// <summary>
        /// Turns touch gestures on the plot into view zoom and pan, strobe selection and strobe
        /// moves, driven by the shared interaction state and the current AppSettings mode and unit.
        /// </summary>
        internal class AscanPlotGestures : GestureDetector.SimpleOnGestureListener
        {
            public event Action DataChangedEvent;

            private readonly AscanPlotView _plot;
            protected AscanInteractionState _state;

            /// <summary>
            /// Touch positions from the last OnDown or OnScroll, used as the baseline for each
            /// scroll delta and pinch ratio.
            /// </summary>
            private ScreenPoint[] _previousTouchPoints;

            public AscanPlotGestures(AscanInteractionState state, AscanPlotView plot)
            {
                _state = state;
                _plot = plot;
            }

            public override bool OnDown(MotionEvent e)
            {
                _previousTouchPoints = e.GetTouchPoints(_plot.Scale);
                return base.OnDown(e);
            }

            /// <summary>
            /// Maps the tap to data coordinates, with X converted to mm when the unit is inch and
            /// amplitude taken as an absolute value. In Manual mode a tap on a strobe selects it,
            /// with Gate1 winning when both are hit. A tap elsewhere while a gate is active returns
            /// to Zoom mode; otherwise the zoom is reset. Auto mode only resets the auto-zoom.
            /// </summary>
            public override bool OnDoubleTap(MotionEvent e)
            {
                OxyTouchEventArgs touch = e.ToTouchEventArgs(_plot.Scale);
                ScreenPoint p = touch.Position;
                DataPoint dp = _plot.InverseTransform(p.X, p.Y);
                double mm = dp.X;
                if (AppSettings.Unit == MeasureUnit.Inch)
                    mm = MathHelper.InchToMm(mm);
                double amplitude = Math.Abs(dp.Y);

                if (AppSettings.Mode == TactMode.Manual)
                {
                    bool isGate1 = _plot.FindStrobe1(mm, amplitude);
                    bool isGate2 = _plot.FindStrobe2(mm, amplitude);
                    if (isGate1)
                    {
                        _state.SetInteractionByPlot(AscanInteractionType.Gate1);
                        _plot.SelectStrobe1(true);
                        _plot.SelectStrobe2(false);
                    }
                    else if (isGate2)
                    {
                        _state.SetInteractionByPlot(AscanInteractionType.Gate2);
                        _plot.SelectStrobe2(true);
                        _plot.SelectStrobe1(false);
                    }
                    else if (_state.InteractionType == AscanInteractionType.Gate1 || _state.InteractionType == AscanInteractionType.Gate2)
                    {
                        _state.SetInteractionByPlot(AscanInteractionType.Zoom);
                        _plot.SelectStrobe1(false);
                        _plot.SelectStrobe2(false);
                    }
                    else
                        _plot.ResetZoom();
                }
                else
                    _plot.ResetAutoZoom();

                DataChangedEvent?.Invoke();
                return base.OnDoubleTap(e);
            }

            /// <summary>
            /// Only in Manual mode: Zoom or Gain mode switches to Gate1 first, then the selected
            /// strobe is moved to the pressed point, with X in mm as in OnDoubleTap.
            /// </summary>
            public override void OnLongPress(MotionEvent e)
            {
                if (AppSettings.Mode == TactMode.Manual)
                {
                    if (_state.InteractionType == AscanInteractionType.Zoom || _state.InteractionType == AscanInteractionType.Gain)
                    {
                        _state.SetInteractionByPlot(AscanInteractionType.Gate1);
                        _plot.SelectStrobe1(true);
                    }

                    OxyTouchEventArgs touch = e.ToTouchEventArgs(_plot.Scale);
                    ScreenPoint p = touch.Position;
                    DataPoint dp = _plot.InverseTransform(p.X, p.Y);
                    double mm = dp.X;
                    if (AppSettings.Unit == MeasureUnit.Inch)
                        mm = MathHelper.InchToMm(mm);
                    double amplitude = Math.Abs(dp.Y);

                    if (_state.InteractionType == AscanInteractionType.Gate1)
                        _plot.PanStrobe1At(mm, amplitude);
                    if (_state.InteractionType == AscanInteractionType.Gate2)
                        _plot.PanStrobe2At(mm, amplitude);

                    DataChangedEvent?.Invoke();
                }

                base.OnLongPress(e);
            }

            /// <summary>
            /// More than one pointer is treated as a pinch. The previous position is the current
            /// position minus the translation since the last event, so each pan uses only the
            /// movement since then.
            /// </summary>
            public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                ScreenPoint[] touches = e2.GetTouchPoints(_plot.Scale);
                bool isZoomGesture = touches.Length > 1;

                OxyTouchEventArgs touch = new OxyTouchEventArgs(touches, _previousTouchPoints);
                ScreenPoint position = touch.Position;
                ScreenPoint previousPosition = position - touch.DeltaTranslation;
                DataPoint previousData = _plot.InverseTransform(previousPosition.X, previousPosition.Y);
                DataPoint currentData = _plot.InverseTransform(position.X, position.Y);

                if (_state.InteractionType == AscanInteractionType.Zoom)
                {
                    // A pinch scales each axis on its own around the data point under the fingers,
                    // and one finger pans from the previous position to the current one.
                    if (isZoomGesture)
                    {
                        ScreenVector delta = GetIndependentScale(touches, _previousTouchPoints);
                        _plot.ZoomAt(delta.X, delta.Y, currentData.X, currentData.Y);
                    }
                    else
                        _plot.Pan(previousPosition, position);
                }

                if (_state.InteractionType == AscanInteractionType.Gate1 && AppSettings.Mode == TactMode.Manual)
                {
                    // A pinch scales the strobe by the X part of DeltaScale. A drag moves it by
                    // the data-space delta, with X converted to mm in inch mode so the strobe is
                    // always moved in mm.
                    if (isZoomGesture)
                    {
                        _plot.ZoomStrobe1At(touch.DeltaScale.X);
                    }
                    else
                    {
                        double panX = currentData.X - previousData.X;
                        double panY = currentData.Y - previousData.Y;
                        if (AppSettings.Unit == MeasureUnit.Inch)
                            panX = MathHelper.InchToMm(panX);
                        _plot.PanStrobe1(panX, panY);
                    }
                }

                if (_state.InteractionType == AscanInteractionType.Gate2 && AppSettings.Mode == TactMode.Manual)
                {
                    if (isZoomGesture)
                    {
                        _plot.ZoomStrobe2At(touch.DeltaScale.X);
                    }
                    else
                    {
                        double panX = currentData.X - previousData.X;
                        double panY = currentData.Y - previousData.Y;
                        if (AppSettings.Unit == MeasureUnit.Inch)
                            panX = MathHelper.InchToMm(panX);
                        _plot.PanStrobe2(panX, panY);
                    }
                }

                // Saving the touches after handling makes the next scroll measure only new
                // movement.
                _previousTouchPoints = touches;

                DataChangedEvent?.Invoke();
                return base.OnScroll(e1, e2, distanceX, distanceY);
            }

            /// <summary>
            /// Returns the per-axis ratio of finger spacing between two frames. It stays at 1
            /// unless both frames have the same count of more than one touch and the spacing
            /// changed by more than 1 pixel. The ratio is clamped to 0.5..2. Spacing that goes from
            /// 100 to 150 gives 1.5, and 100 to 300 gives 2. Crossed fingers give a negative ratio,
            /// which becomes 0.5.
            /// </summary>
            private ScreenVector GetIndependentScale(ScreenPoint[] currentTouches, ScreenPoint[] previousTouches)
            {
                double resizeThreshold = 1;
                double xscale = 1;
                double yscale = 1;
                if (currentTouches.Length > 1 && currentTouches.Length == previousTouches.Length)
                {
                    double dxc = currentTouches[1].X - currentTouches[0].X;
                    double dyc = currentTouches[1].Y - currentTouches[0].Y;
                    double dxp = previousTouches[1].X - previousTouches[0].X;
                    double dyp = previousTouches[1].Y - previousTouches[0].Y;
                    if (Math.Abs(dxc - dxp) > resizeThreshold)
                    {
                        xscale = dxc / dxp;
                        if (xscale < 0.5)
                            xscale = 0.5;
                        if (xscale > 2)
                            xscale = 2;
                    }

                    if (Math.Abs(dyc - dyp) > resizeThreshold)
                    {
                        yscale = dyc / dyp;
                        if (yscale < 0.5)
                            yscale = 0.5;
                        if (yscale > 2)
                            yscale = 2;
                    }
                }

                return new ScreenVector(xscale, yscale);
            }
        }
    }
}
