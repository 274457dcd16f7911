/*
 * Runs the B-scan page: it records readings into a plot while scanning is on, and lets the user
 * pan, zoom and move a cursor over the recorded data by keypad or touch. A shared
 * BscanInteractionState tells the keypad and the gestures whether input means zoom or cursor, and
 * its two events pass changes from one side to the other. Scanning is switched by the
 * set_scan_enabled setting plus a thread timer whose ticks turn the latest packet into a plot item
 * and update the panels on the UI thread. Saving runs on the thread pool while a loading overlay
 * shows.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using OxyPlot;
using OxyPlot.Xamarin.Android;
using System.Threading;
using A1207AndroidApp.Activities;
using A1207AndroidApp.Adapters;
using A1207AndroidApp.Controls;
using A1207AndroidApp.Measures;
using A1207AndroidApp.Utils;

using Diagnostics = System.Diagnostics;

namespace A1207AndroidApp.Fragments
{
    public class PageBscan : FragmentBase
    {
        protected BscanInteractionState _state;
        protected BscanInfoPanelModel _infoModel;
        protected BscanRangePanelModel _rangeModel;
        protected BscanKeypadModel _keypadModel;

        protected BscanPlotView _plot;
        private BscanPlotGestures _plotGestures;
        private GestureDetector _plotGestureDetector;

        /// <summary>
        /// _isLaunched marks that the first-launch setup in AfterInit has run, and it survives
        /// recreation through the saved instance state; _isAlertShowing suppresses the info dialog
        /// while it is set.
        /// </summary>
        private bool _isLaunched;
        private bool _isAlertShowing;

        /// <summary>
        /// This periodic timer samples packets while scanning; ToggleScan creates it, and it is
        /// disposed when scanning stops or the page is destroyed.
        /// </summary>
        protected Timer _timer;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.layout_bscan, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The keypad (through InitState in AfterInit) and the plot gestures share this state
            // object, and this page listens to both of its change events.
            _state = new BscanInteractionState();
            _state.InteractionChangedByPlotEvent += State_InteractionChangedByPlotEvent;
            _state.InteractionChangedByKeypadEvent += State_InteractionChangedByKeypadEvent;

            _infoModel = new BscanInfoPanelModel(view);
            _rangeModel = new BscanRangePanelModel(view);
            _keypadModel = new BscanKeypadModel(Activity, view);
            // Keypad presses are forwarded to the page's vibration and handlers; the keypad does
            // not touch the plot itself.
            _keypadModel.VibrationHandler = () => { PerformVibrate(); };
            _keypadModel.InteractionEvent += KeypadModel_InteractionEvent;
            _keypadModel.PlayStopChangedEvent += () => { ToggleScan(); };
            _keypadModel.SaveMeasurementEvent += KeypadModel_SaveMeasurementEvent;
            _keypadModel.ClearEvent += KeypadModel_ClearEvent;
            _keypadModel.LoadEvent += KeypadModel_LoadEvent;

            _plot = view.FindViewById<BscanPlotView>(Resource.Id.bscan_plot);
            // Raw touches go to a GestureDetector that drives BscanPlotGestures, which turns taps,
            // long presses and drags into plot actions according to the interaction mode.
            _plot.Touch += Plot_Touch;
            _plotGestures = new BscanPlotGestures(_state, _plot);
            _plotGestures.CursorChangedEvent += () => { UpdateCursorInfo(); };
            _plotGestureDetector = new GestureDetector(Activity, _plotGestures);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            // Restoring the flag keeps a recreated page from repeating the first-launch reset.
            if (savedInstanceState != null)
            {
                _isLaunched = savedInstanceState.GetBoolean("isLaunched");
            }

            base.OnCreate(savedInstanceState);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutBoolean("isLaunched", _isLaunched);

            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// The recording timer ends with the page, and recording is shown stopped.
        /// </summary>
        public override void OnDestroy()
        {
            _timer?.Dispose();
            SettingsHelper.SetBoolean("set_scan_enabled", false);
            base.OnDestroy();
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected void Init(bool showAlertMessage = true)
        {
            // When showAlertMessage is false, the flag is raised before base.Init, so an AfterInit
            // reached during that call skips the dialog; the flag is lowered afterwards so a later
            // init can show the dialog again.
            _isAlertShowing = !showAlertMessage;
            base.Init();
            if (!showAlertMessage)
            {
                _isAlertShowing = false;
            }
        }

        protected override void AfterInit()
        {
            // AfterInit can run with no view; the models and plot used below are only assigned in
            // OnViewCreated.
            if (View == null)
            {
                return;
            }

            // Only the first launch forces scanning off and starts the zoom from zero; later inits
            // skip this.
            if (!_isLaunched)
            {
                SettingsHelper.SetBoolean("set_scan_enabled", false);
                _plot.StartZoomWith0();
                _isLaunched = true;
            }

            CurrentMode = TactMode.Auto;
            // Syncs the keypad buttons with the current mode and scan flag before the panels are
            // filled.
            _keypadModel.InitState(_state);

            _plot.UpdateDataView();
            _plot.UpdateLimits();
            _plot.SelectCursor(false);

            // The info panel starts neutral, with no contact, no PEP or method, and an empty
            // result, while gain and velocity come from settings; the cursor item, if there is
            // one, then overwrites these values.
            _infoModel.SetContact(ContactType.No);
            _infoModel.SetPepAndMethod(PepType.None, CalculateMethod.None);
            _infoModel.SetGainValue((int)AppSettings.Gain);
            _infoModel.ClearResultValue();
            _infoModel.SetVelocityValue(AppSettings.Velocity);
            UpdateCursorInfo();
            UpdateRangePanel();

            base.AfterInit();

            // The dialog cannot be cancelled, so only its OK button lowers the flag; setting the
            // flag to true right after Show stops another init from opening a second dialog in the
            // meantime.
            if (!_isAlertShowing)
            {
                var builder = new AlertDialog.Builder(Activity);
                builder.SetMessage(GetText(Resource.String.label_alert_bscan));
                builder.SetCancelable(false);
                builder.SetPositiveButton(GetText(Resource.String.label_ok), (or, er) =>
                {
                    _isAlertShowing = false;
                });
                builder.Create().Show();
                _isAlertShowing = true;
            }
        }

        protected void ScanStart()
        {
            SettingsHelper.SetBoolean("set_scan_enabled", true);
            _keypadModel.FixScanEnabledInGui();
        }

        protected void ScanStop()
        {
            SettingsHelper.SetBoolean("set_scan_enabled", false);
            _keypadModel.FixScanEnabledInGui();
        }

        protected void ToggleScan()
        {
            var isEnabled = SettingsHelper.GetBoolean("set_scan_enabled");
            isEnabled = !isEnabled;
            SettingsHelper.SetBoolean("set_scan_enabled", isEnabled);
            _keypadModel.FixScanEnabledInGui();
            if (isEnabled)
            {
                // The timer fires once at once and then every 1000 / BscanSpeed milliseconds,
                // truncated to int; a speed of 10 gives 100 ms and a speed of 3 gives 333 ms. The
                // callback runs on a thread-pool thread.
                _timer = new Timer(a => { TimerTick(); }, null, 0, (int)(1000.0 / AppSettings.BscanSpeed));
            }
            else
            {
                // Stopping disposes the timer to end the periodic ticks.
                _timer?.Dispose();
            }
        }

        protected void TimerTick()
        {
            // Ticks add nothing until a packet exists, and nothing while the packet reports no
            // contact.
            if (Packet == null)
            {
                return;
            }
            if (Packet.Contact == ContactType.No)
            {
                return;
            }

            var item = new MeasureBscanItem
            {
                Thickness = Packet.AutoResult_mm,
                Method = (int)Packet.AutoMethod,
                Gain = (int)Packet.Gain,
                PepType = Packet.PepType,
                Contact = Packet.Contact,
                Velocity = Packet.Velocity
            };
            // The item is added on the timer thread; the view area, the info panel and the range
            // panel are changed only through RunOnUiThread.
            _plot.AddItem(item);
            Activity.RunOnUiThread(() =>
            {
                _plot.IncreaseViewAreaIfNeeded();
                UpdateInfoPanel(item);
                UpdateRangePanel();
            });
        }

        protected override void MeasureTick(Communication.Packet packet)
        {
            // While scanning is off, incoming packets skip both the base handling and the plot's
            // vector offset.
            var isEnabled = SettingsHelper.GetBoolean("set_scan_enabled");
            if (!isEnabled)
            {
                return;
            }

            base.MeasureTick(packet);
            _plot.SetVectorOffset(packet.Offset_Old);
        }

        protected void PerformMeasureSave(Object state)
        {
            // This runs on a thread-pool thread; the plot's current pixel size is stored in
            // settings before saving.
            AppSettings.BscanImageSizeX = _plot.Width;
            AppSettings.BscanImageSizeY = _plot.Height;

            var measureBscan = (MeasureBscan)state;

            // The description stores the current unit and the plot's minimum and maximum thickness
            // with the scan.
            measureBscan.Description = new MeasureBscanDescription()
            {
                Unit = AppSettings.Unit,
                MinValue = _plot.MinThickness,
                MaxValue = _plot.MaxThickness
            };

            SaveBscanMeasurement(measureBscan, _plot);

            // The loading overlay that the save handler showed is hidden on the UI thread once
            // saving has finished.
            Activity.RunOnUiThread(() =>
            {
                ((MainActivity)Activity).HideLoading();
            });
        }

        protected void UpdateInfoPanel(MeasureBscanItem item)
        {
            _infoModel.SetGainValue(item.Gain);
            _infoModel.SetResultValue(item.Thickness);
            _infoModel.SetPepAndMethod(item.PepType, (CalculateMethod)item.Method);
            _infoModel.SetContact(item.Contact);
            _infoModel.SetVelocityValue(item.Velocity);
        }

        protected void UpdateRangePanel()
        {
            _rangeModel.SetMinMaxValues(_plot.MinThickness, _plot.MaxThickness);
        }

        /// <summary>
        /// Shows the values of the item under the plot cursor; when there is no current item, the
        /// panel keeps its previous values.
        /// </summary>
        protected void UpdateCursorInfo()
        {
            var item = _plot.GetCurrentItem();
            if (item != null)
            {
                UpdateInfoPanel(item);
            }
        }

        private void Plot_Touch(object sender, View.TouchEventArgs e)
        {
            try
            {
                // If the detector throws, the error is traced and the detector is replaced by a
                // new one on the same listener, so later touches still reach the gestures.
                _plotGestureDetector.OnTouchEvent(e.Event);
            }
            catch (Exception ex)
            {
                Diagnostics.Trace.Write("TOUCH " + ex);
                _plotGestureDetector.Dispose();
                _plotGestureDetector = new GestureDetector(Activity, _plotGestures);
            }
        }

        private void State_InteractionChangedByKeypadEvent()
        {
            // A mode change made on the keypad is mirrored on the plot by selecting or deselecting
            // its cursor.
            switch (_state.InteractionType)
            {
                case BscanInterractionType.Zoom:
                    _plot.SelectCursor(false);
                    break;
                case BscanInterractionType.Cursor:
                    _plot.SelectCursor(true);
                    break;
            }
        }

        private void State_InteractionChangedByPlotEvent()
        {
            // A mode change made by a plot gesture is mirrored on the keypad toggle buttons.
            _keypadModel.FixInteractionInGui();
        }

        private void KeypadModel_InteractionEvent(BscanKeypadModel.InteractionType type, double step)
        {
            // Each step acts only when the mode matches: Up/Down and Plus/Minus act only in Zoom
            // mode, and Left/Right pan in Zoom mode and move the cursor by whole points in Cursor
            // mode.
            Activity.RunOnUiThread(() =>
            {
                switch (type)
                {
                    case BscanKeypadModel.InteractionType.Up:
                        if (_state.InteractionType == BscanInterractionType.Zoom)
                        {
                            _plot.PanY(-step);
                        }
                        break;
                    case BscanKeypadModel.InteractionType.Down:
                        if (_state.InteractionType == BscanInterractionType.Zoom)
                        {
                            _plot.PanY(step);
                        }
                        break;
                    case BscanKeypadModel.InteractionType.Left:
                        if (_state.InteractionType == BscanInterractionType.Zoom)
                        {
                            _plot.PanX(-step);
                        }
                        if (_state.InteractionType == BscanInterractionType.Cursor)
                        {
                            // The cursor step arrives as a double holding 1 to 3 and is cast back
                            // to int; the info panel then shows the newly selected item.
                            _plot.PanCursorIndex(-(int)step);
                            UpdateCursorInfo();
                        }
                        break;
                    case BscanKeypadModel.InteractionType.Right:
                        if (_state.InteractionType == BscanInterractionType.Zoom)
                        {
                            _plot.PanX(step);
                        }
                        if (_state.InteractionType == BscanInterractionType.Cursor)
                        {
                            _plot.PanCursorIndex((int)step);
                            UpdateCursorInfo();
                        }
                        break;
                    case BscanKeypadModel.InteractionType.Plus:
                        if (_state.InteractionType == BscanInterractionType.Zoom)
                        {
                            _plot.Zoom(-step, -step);
                        }
                        break;
                    case BscanKeypadModel.InteractionType.Minus:
                        if (_state.InteractionType == BscanInterractionType.Zoom)
                        {
                            _plot.Zoom(step, step);
                        }
                        break;
                }
            });
        }

        private void KeypadModel_SaveMeasurementEvent()
        {
            var currentBscan = ApplicationCore.CurrentBscan;
            // Nothing is saved when there is no current scan or when it has no items.
            if (currentBscan == null || currentBscan.Items.Count <= 0)
            {
                return;
            }

            // Saving depends on the storage permission check; when the check returns false, this
            // press saves nothing.
            if (PermissionsHelper.CheckAndRequestStoragePermission(Activity))
            {
                ((MainActivity)Activity).ShowLoading(GetText(Resource.String.label_saving));

                // The current scan is passed as the work item's state and cast back to
                // MeasureBscan in PerformMeasureSave.
                ThreadPool.QueueUserWorkItem(new WaitCallback(PerformMeasureSave), currentBscan);
            }
        }

        private void KeypadModel_ClearEvent()
        {
            // Clearing removes the data, resets the zoom and reinitializes the page without the
            // info dialog.
            _plot.ClearData(true);
            _plot.StartZoomWith0();

            Init(false);
        }

        private void KeypadModel_LoadEvent()
        {
            Intent intent = new Intent(Activity, typeof(BscanViewActivity));
            // Starts the viewer with request code 12; OnActivityResult only forwards to the base
            // class.
            StartActivityForResult(intent, 12);
        }

        /// <summary>
        /// Turns detector callbacks into plot actions according to the shared interaction mode.
        /// Screen points are mapped to data coordinates, and in inch units they are converted to
        /// millimetres before the cursor methods receive them.
        /// </summary>
        internal class BscanPlotGestures : GestureDetector.SimpleOnGestureListener
        {
            private readonly BscanPlotView _plot;
            protected BscanInteractionState _state;
            /// <summary>
            /// These are the touch points from the previous callback; OnDown sets them and every
            /// OnScroll replaces them, so each scroll measures its movement against the last one.
            /// </summary>
            private ScreenPoint[] _previousTouchPoints;

            public event Action CursorChangedEvent;
            
            public BscanPlotGestures(BscanInteractionState state, BscanPlotView plot)
            {
                _state = state;
                _plot = plot;
            }

            public override bool OnDown(MotionEvent e)
            {
                _previousTouchPoints = e.GetTouchPoints(_plot.Scale);
                return base.OnDown(e);
            }

            public override bool OnDoubleTap(MotionEvent e)
            {
                var args = e.ToTouchEventArgs(_plot.Scale);
                var point = args.Position;
                var data = _plot.InverseTransform(point.X, point.Y);
                double posX = data.X;
                double posY = data.Y;

                if (AppSettings.Unit == MeasureUnit.Inch)
                {
                    posX = posX.InchToMm();
                    posY = posY.InchToMm();
                }

                // A double tap on a cursor switches to Cursor mode; elsewhere it leaves Cursor
                // mode if that mode is active, and otherwise resets the zoom.
                var cursorFound = _plot.FindCursor(posX);
                if (cursorFound)
                {
                    _state.SetInteractionByPlot(BscanInterractionType.Cursor);
                    _plot.SelectCursor(true);
                }
                else if (_state.InteractionType == BscanInterractionType.Cursor)
                {
                    _state.SetInteractionByPlot(BscanInterractionType.Zoom);
                    _plot.SelectCursor(false);
                }
                else
                {
                    _plot.ResetZoom();
                }

                return base.OnDoubleTap(e);
            }

            public override void OnLongPress(MotionEvent e)
            {
                // A long press in Zoom mode switches to Cursor mode; in any mode the cursor then
                // jumps to the pressed X position.
                if (_state.InteractionType == BscanInterractionType.Zoom)
                {
                    _state.SetInteractionByPlot(BscanInterractionType.Cursor);
                    _plot.SelectCursor(true);
                }

                var args = e.ToTouchEventArgs(_plot.Scale);
                var point = args.Position;
                var data = _plot.InverseTransform(point.X, point.Y);
                double posX = data.X;
                double posY = data.Y;

                if (AppSettings.Unit == MeasureUnit.Inch)
                {
                    posX = posX.InchToMm();
                    posY = posY.InchToMm();
                }

                _plot.PanCursorAt(posX);
                CursorChangedEvent?.Invoke();

                base.OnLongPress(e);
            }

            public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                var touches = e2.GetTouchPoints(_plot.Scale);
                var isMulti = touches.Length > 1;
                // The event args pair the current and previous touch points, so DeltaTranslation
                // is the movement since the last callback, and prevData is the data point the
                // finger moved from.
                var args = new OxyTouchEventArgs(touches, _previousTouchPoints);

                var currentData = _plot.InverseTransform(args.Position.X, args.Position.Y);
                var prevData = _plot.InverseTransform(args.Position.X - args.DeltaTranslation.X, args.Position.Y - args.DeltaTranslation.Y);

                if (_state.InteractionType == BscanInterractionType.Zoom)
                {
                    // Two or more fingers zoom each axis separately about the current data point;
                    // one finger pans from the previous to the current screen position.
                    if (isMulti)
                    {
                        var independentScale = GetIndependentScale(touches, _previousTouchPoints);
                        _plot.ZoomAt(independentScale.X, independentScale.Y, currentData.X, currentData.Y);
                    }
                    else
                    {
                        _plot.Pan(args.Position - args.DeltaTranslation, args.Position);
                    }
                }

                if (_state.InteractionType == BscanInterractionType.Cursor)
                {
                    // Cursor mode uses only the horizontal data movement, in millimetres, to shift
                    // the cursor.
                    var delta = currentData.X - prevData.X;
                    if (AppSettings.Unit == MeasureUnit.Inch)
                    {
                        delta = delta.InchToMm();
                    }

                    _plot.PanCursor(delta);
                    CursorChangedEvent?.Invoke();
                }

                _previousTouchPoints = touches;
                return base.OnScroll(e1, e2, distanceX, distanceY);
            }

            private ScreenVector GetIndependentScale(ScreenPoint[] currentTouches, ScreenPoint[] previousTouches)
            {
                // The scales come from the change in distance between the first two touches on
                // each axis. A change of 5 pixels or less leaves a scale of 1, and other ratios
                // are held between 0.5 and 2; for example, a width of 100 then 150 gives 1.5,
                // while 100 then 300 gives 3, which is clamped to 2.
                var pixelsForBase = 5.0;
                var scalex = 1.0;
                var scaley = 1.0;

                // With fewer than two fingers, or with a finger count that changed between
                // callbacks, both scales stay at 1.
                if (currentTouches.Length > 1 && currentTouches.Length == previousTouches.Length)
                {
                    var currentWidth = currentTouches[1].X - currentTouches[0].X;
                    var currentHeight = currentTouches[1].Y - currentTouches[0].Y;

                    var previousWidth = previousTouches[1].X - previousTouches[0].X;
                    var previousHeight = previousTouches[1].Y - previousTouches[0].Y;

                    if (Math.Abs(currentWidth - previousWidth) > pixelsForBase)
                    {
                        scalex = currentWidth / previousWidth;
                        if (scalex < 0.5)
                        {
                            scalex = 0.5;
                        }
                        if (scalex > 2)
                        {
                            scalex = 2;
                        }
                    }
                    if (Math.Abs(currentHeight - previousHeight) > pixelsForBase)
                    {
                        scaley = currentHeight / previousHeight;
                        if (scaley < 0.5)
                        {
                            scaley = 0.5;
                        }
                        if (scaley > 2)
                        {
                            scaley = 2;
                        }
                    }
                }

                return new ScreenVector(scalex, scaley);
            }
        }
    }
}
