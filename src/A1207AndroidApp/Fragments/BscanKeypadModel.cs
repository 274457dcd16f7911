/*
 * Wires the B-scan keypad buttons to events that the page handles, and keeps the Cursor and Zoom
 * toggle buttons in step with the shared interaction state. Arrow and plus/minus presses report a
 * direction together with a step size that grows while a repeating button is held; left and right
 * use cursor steps in Cursor mode and pan steps otherwise. Save, start/stop and a long-press
 * dialog for clearing or loading raise their own events and call the vibration delegate first.
 * InitState must run before left or right is pressed, because those handlers read the state.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using A1207AndroidApp.Adapters;
using A1207AndroidApp.Controls;
using A1207AndroidApp.Utils;

namespace A1207AndroidApp.Fragments
{
    public class BscanKeypadModel
    {
        /// <summary>
        /// These are the directions reported through InteractionEvent; the receiver decides from
        /// the interaction mode whether they pan, zoom or move the cursor.
        /// </summary>
        public enum InteractionType
        {
            Up,
            Down,
            Left,
            Right,
            Plus,
            Minus
        }

        public event Action<InteractionType, double> InteractionEvent;
        public event Action SaveMeasurementEvent;
        public event Action PlayStopChangedEvent;
        public event Action ClearEvent;
        public event Action LoadEvent;

        /// <summary>
        /// These are the base pan steps for X and Y, the extra step added per repeat tick while a
        /// button is held, and the cap on any pan or zoom step.
        /// </summary>
        protected const float BSCAN_STEP_X = 0.4f;
        protected const float BSCAN_STEP_Y = 0.1f;
        protected const float BSCAN_STEP_ACCELERATION = 0.2f;
        protected const float BSCAN_STEP_MAX = 5;

        protected Context _context;
        protected BscanInteractionState _state;

        protected ShapedImageButton _buttonUp;
        protected ShapedImageButton _buttonDown;
        protected RepeatImageButton _buttonPlus;
        protected RepeatImageButton _buttonMinus;
        protected CheckedButton _buttonCursor;
        protected CheckedButton _buttonZoom;
        protected ImageButton _buttonStartStop;
        protected SingleImageAdapterItem _clearItem;
        protected SingleImageAdapterItem _loadItem;

        /// <summary>
        /// The owner sets this to give haptic feedback; when it is null the vibration calls do
        /// nothing.
        /// </summary>
        public Action VibrationHandler;

        public BscanKeypadModel(Context context, View view)
        {
            _context = context;

            _buttonUp = view.FindViewById<ShapedImageButton>(Resource.Id.button_bscan_up);
            _buttonUp.Click += (sender, args) =>
            {
                InteractionEvent?.Invoke(InteractionType.Up, GetAcceleratedStepY((RepeatImageButton)sender));
            };

            _buttonDown = view.FindViewById<ShapedImageButton>(Resource.Id.button_bscan_down);
            _buttonDown.Click += (sender, args) =>
            {
                InteractionEvent?.Invoke(InteractionType.Down, GetAcceleratedStepY((RepeatImageButton)sender));
            };

            var buttonLeft = view.FindViewById<ShapedImageButton>(Resource.Id.button_bscan_left);
            buttonLeft.Click += (sender, args) =>
            {
                // In Cursor mode the step is a whole number of points (1 to 3); otherwise it is a
                // fractional pan distance.
                if (_state.InteractionType == BscanInterractionType.Cursor)
                {
                    InteractionEvent?.Invoke(InteractionType.Left, GetAcceleratedStepCursor((RepeatImageButton)sender));
                }
                else
                {
                    InteractionEvent?.Invoke(InteractionType.Left, GetAcceleratedStepX((RepeatImageButton)sender));
                }
            };

            var buttonRight = view.FindViewById<ShapedImageButton>(Resource.Id.button_bscan_right);
            buttonRight.Click += (sender, args) =>
            {
                if (_state.InteractionType == BscanInterractionType.Cursor)
                {
                    InteractionEvent?.Invoke(InteractionType.Right, GetAcceleratedStepCursor((RepeatImageButton)sender));
                }
                else
                {
                    InteractionEvent?.Invoke(InteractionType.Right, GetAcceleratedStepX((RepeatImageButton)sender));
                }
            };

            _buttonPlus = view.FindViewById<RepeatImageButton>(Resource.Id.button_bscan_plus);
            _buttonPlus.Click += (sender, args) =>
            {
                InteractionEvent?.Invoke(InteractionType.Plus, GetAcceleratedStepZoom((RepeatImageButton)sender));
            };

            _buttonMinus = view.FindViewById<RepeatImageButton>(Resource.Id.button_bscan_minus);
            _buttonMinus.Click += (sender, args) =>
            {
                InteractionEvent?.Invoke(InteractionType.Minus, GetAcceleratedStepZoom((RepeatImageButton)sender));
            };

            _buttonCursor = view.FindViewById<CheckedButton>(Resource.Id.button_bscan_cursor);
            _buttonCursor.Click += ButtonCursor_Click;

            _buttonZoom = view.FindViewById<CheckedButton>(Resource.Id.button_bscan_zoom);
            _buttonZoom.Click += ButtonZoom_Click;

            var buttonSave = view.FindViewById<ImageButton>(Resource.Id.button_bscan_write);
            buttonSave.Click += (a, b) =>
            {
                PerformVibrate();
                SaveMeasurementEvent?.Invoke();
            };
            // A long press on save opens the clear/load chooser instead of saving.
            buttonSave.LongClick += ButtonSave_LongClick;

            _buttonStartStop = view.FindViewById<ImageButton>(Resource.Id.button_bscan_startstop);
            _buttonStartStop.Click += (a, b) =>
            {
                PerformVibrate();
                PlayStopChangedEvent?.Invoke();
            };

            // Both dialog items are selected and use the same drawable for both states, so each
            // one always shows one fixed image.
            _clearItem = new SingleImageAdapterItem()
            {
                IsSelected = true,
                SelectedDrawableId = Resource.Drawable.button_toolbar_save,
                UnselectedDrawableId = Resource.Drawable.button_toolbar_save,
            };

            _loadItem = new SingleImageAdapterItem()
            {
                IsSelected = true,
                SelectedDrawableId = Resource.Drawable.button_keypad_load,
                UnselectedDrawableId = Resource.Drawable.button_keypad_load,
            };
        }

        /// <summary>
        /// Stores the shared state and syncs the mode buttons and the play/pause icon to it; the
        /// handlers that read the state need this call first.
        /// </summary>
        public void InitState(BscanInteractionState state)
        {
            _state = state;
            FixInteractionInGui();
            FixScanEnabledInGui();
        }

        public void FixInteractionInGui()
        {
            switch (_state.InteractionType)
            {
                case BscanInterractionType.Zoom:
                    _buttonCursor.Checked = false;
                    _buttonZoom.Checked = true;
                    break;
                case BscanInterractionType.Cursor:
                    _buttonCursor.Checked = true;
                    _buttonZoom.Checked = false;
                    break;
            }

            // The icons follow the Checked flags set just above, so an interaction type outside
            // the two cases keeps the previous checks and icons.
            _buttonCursor.SetImageResource(_buttonCursor.Checked ? Resource.Drawable.button_keypad_cursor_on : Resource.Drawable.button_keypad_cursor_off);
            _buttonZoom.SetImageResource(_buttonZoom.Checked ? Resource.Drawable.button_keypad_zoom_on : Resource.Drawable.button_keypad_zoom_off);

            // Up, down, plus and minus only act in Zoom mode, so they are disabled in Cursor mode;
            // left and right stay enabled so they can move the cursor.
            var enabled = _state.InteractionType != BscanInterractionType.Cursor;
            _buttonUp.Enabled = enabled;
            _buttonDown.Enabled = enabled;
            _buttonMinus.Enabled = enabled;
            _buttonPlus.Enabled = enabled;
        }

        public void FixScanEnabledInGui()
        {
            // The set_scan_enabled setting is the scan on/off flag shared with the page: the pause
            // icon shows while scanning and the play icon otherwise.
            var isScanEnabled = SettingsHelper.GetBoolean("set_scan_enabled");
            _buttonStartStop.SetImageResource(isScanEnabled ? Resource.Drawable.button_keypad_pause : Resource.Drawable.button_keypad_play);
        }

        protected void PerformVibrate()
        {
            VibrationHandler?.Invoke();
        }

        private double GetAcceleratedStepX(RepeatImageButton btn)
        {
            // A single press gives 0.4; while the button is held the step grows by 0.2 per tick,
            // so 3 ticks give 0.4 + 0.6 = 1.0, and from 23 ticks on it stays at the cap of 5.
            double dStep = btn.IsStarted ? (BSCAN_STEP_X + (btn.Ticks * BSCAN_STEP_ACCELERATION)) : BSCAN_STEP_X;

            if (dStep > BSCAN_STEP_MAX)
            {
                dStep = BSCAN_STEP_MAX;
            }

            return dStep;
        }
        private double GetAcceleratedStepY(RepeatImageButton btn)
        {
            // The step grows the same way from a base of 0.1: 2 ticks give 0.5, and 25 or more
            // ticks reach the cap of 5.
            double dStep = btn.IsStarted ? (BSCAN_STEP_Y + (btn.Ticks * BSCAN_STEP_ACCELERATION)) : BSCAN_STEP_Y;

            if (dStep > BSCAN_STEP_MAX)
            {
                dStep = BSCAN_STEP_MAX;
            }

            return dStep;
        }
        private double GetAcceleratedStepZoom(RepeatImageButton btn)
        {
            // The zoom step starts at 0.25 and grows by 0.2 per tick, so 4 ticks give 1.05; it is
            // capped at 5.
            var dStep = 0.25f + (btn.IsStarted ? (btn.Ticks * BSCAN_STEP_ACCELERATION) : 0);

            if (dStep > BSCAN_STEP_MAX)
            {
                dStep = BSCAN_STEP_MAX;
            }

            return dStep;
        }
        private int GetAcceleratedStepCursor(RepeatImageButton btn)
        {
            // Cursor steps count points: 1 for a single press, then 1 + ticks, so 0 ticks give 1,
            // 1 tick gives 2, and 2 or more ticks give the cap of 3.
            var step = btn.IsStarted ? 1 + btn.Ticks : 1;

            if (step > 3)
            {
                step = 3;
            }

            return step;
        }

        private void ButtonCursor_Click(object sender, EventArgs e)
        {
            // The state is changed through the keypad path, which fires the keypad event; the
            // toggle buttons are then redrawn here.
            _state.SetInteractionByKeypad(BscanInterractionType.Cursor);
            FixInteractionInGui();
        }

        private void ButtonZoom_Click(object sender, EventArgs e)
        {
            _state.SetInteractionByKeypad(BscanInterractionType.Zoom);
            FixInteractionInGui();
        }

        private void ButtonSave_LongClick(object sender, View.LongClickEventArgs e)
        {
            PerformVibrate();

            var builder = new AlertDialog.Builder(_context);
            builder.SetCancelable(true);
            builder.SetTitle(Resource.String.label_measure_clear_confirm);
            builder.SetNegativeButton(Resource.String.label_cancel, (dialog, args) =>
            {
                ((Android.App.Dialog)dialog).Dismiss();
            });
            var adapter = new SingleImageAdapter(_context, new List<SingleImageAdapterItem>(new[] { _clearItem, _loadItem }));
            // -1 leaves no item preselected; index 0 is the clear item and index 1 the load item,
            // matching the list order above, and the dialog is dismissed after either choice.
            builder.SetSingleChoiceItems(adapter, -1, (dialog, args) =>
            {
                var which = args.Which;
                if (which == 0) // clear
                {
                    ClearEvent?.Invoke();
                }
                if (which == 1) // load
                {
                    LoadEvent?.Invoke();
                }
                ((Android.App.Dialog)dialog).Dismiss();
            });
            builder.Create().Show();
        }
    }
}
