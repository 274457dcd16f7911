/*
 * Wires up the A-scan keypad. Arrow and plus/minus buttons raise InteractionEvent with a step that
 * grows while a button is held. The gate and zoom/gain toggle buttons switch the shared
 * AscanInteractionState between Zoom, Gain, Gate1 and Gate2. Each toggle remembers which of its
 * two modes a short click selects, and a long click opens a single-choice dialog that changes that
 * memory. The algorithm button opens a dialog that writes the choice to AppSettings and raises
 * AlgorithmChangedEvent. InitState must run before any button handler, because the handlers read
 * _state, and after each state change FixInteractionInGui refreshes checked states, icons and
 * arrow enablement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using A1207AndroidApp.Adapters;
using A1207AndroidApp.Controls;
using A1207AndroidApp.Utils;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Java.Lang;
using Exception = System.Exception;

namespace A1207AndroidApp.Fragments
{
    public class AscanKeypadModel
    {
        #region Fields

        /// <summary>
        /// Base steps, per-tick growth values and caps used by GetAcceleratedStepX and
        /// GetAcceleratedStepY; the worked numbers there show which value goes where.
        /// </summary>
        protected const double ASCAN_STEP = 0.1;
        protected const double ASCAN_STEP_ACCELERATION = 0.3;
        protected const double ASCAN_STEP_MAX = 5.0;

        protected const double AMPLITUDE_STEP = 1.0;
        protected const double AMPLITUDE_STEP_ACCELERATION = 1.0;
        protected const double AMPLITUDE_STEP_MAX = 5.0;

        /// <summary>
        /// Gain always changes by this fixed integer amount, with no hold acceleration.
        /// </summary>
        protected const int GAIN_STEP = 1;

        protected Context _context;
        /// <summary>
        /// Shared interaction state supplied by InitState; it is null until then, so no handler may
        /// run before it is set.
        /// </summary>
        protected AscanInteractionState _state;

        protected ShapedImageButton _buttonUp;
        protected ShapedImageButton _buttonDown;
        protected ShapedImageButton _buttonLeft;
        protected ShapedImageButton _buttonRight;

        protected CheckedButton _buttonGate;
        protected CheckedButton _buttonZoomGain;
        protected ImageButton _buttonAlgorithm;

        protected List<AlgorithmItem> _algorithms;
        /// <summary>
        /// Index into _algorithms of the current algorithm; it decides whether gate two can be
        /// chosen and shown.
        /// </summary>
        protected int _selectedAlgorithmIndex;

        protected GateItem _gateOneItem;
        protected GateItem _gateTwoItem;

        /// <summary>
        /// Which gate a short click on the gate button selects: false for gate one, true for gate
        /// two. It is kept while zoom or gain is active.
        /// </summary>
        protected bool _isSecondGateButtonState;

        protected ZoomGainItem _zoomItem;
        protected ZoomGainItem _gainItem;

        /// <summary>
        /// Which mode a short click on the zoom/gain button selects: true for Zoom, false for Gain.
        /// </summary>
        protected bool _isZoomButtonState;

        /// <summary>
        /// Arguments are the interaction type and two steps; arrows and gain changes fill only the
        /// first and leave the second at 0.
        /// </summary>
        public event Action<InteractionType, double, double> InteractionEvent;
        public event Action AlgorithmChangedEvent;
        public event Action GateResetRequest;
        public event Action SaveMeasurementEvent;

        /// <summary>
        /// A public delegate field rather than an event, so the owner assigns the vibration
        /// routine; it is called by the save button and the algorithm button.
        /// </summary>
        public Action VibrationHandler;

        #endregion

        #region Constructors

        public AscanKeypadModel(Context context, View view)
        {
            _context = context;
            _buttonUp = view.FindViewById<ShapedImageButton>(Resource.Id.buttonUp);
            _buttonUp.Click += (sender, args) =>
            {
                // Up and Down use the vertical step; Left and Right below use the horizontal one.
                OnInteraction(InteractionType.Up, GetAcceleratedStepY((RepeatImageButton)sender));
            };

            _buttonDown = view.FindViewById<ShapedImageButton>(Resource.Id.buttonDown);
            _buttonDown.Click += (sender, args) =>
            {
                OnInteraction(InteractionType.Down, GetAcceleratedStepY((RepeatImageButton)sender));
            };

            _buttonLeft = view.FindViewById<ShapedImageButton>(Resource.Id.buttonLeft);
            _buttonLeft.Click += (sender, args) =>
            {
                OnInteraction(InteractionType.Left, GetAcceleratedStepX((RepeatImageButton)sender));
            };

            _buttonRight = view.FindViewById<ShapedImageButton>(Resource.Id.buttonRight);
            _buttonRight.Click += (sender, args) =>
            {
                OnInteraction(InteractionType.Right, GetAcceleratedStepX((RepeatImageButton)sender));
            };

            var buttonPlus = view.FindViewById<RepeatImageButton>(Resource.Id.buttonZoomGainPlus);
            buttonPlus.Click += (sender, args) =>
            {
                // In Gain mode plus sends the fixed gain step; in every other mode it sends both
                // the horizontal and the vertical step, both read from the same held button.
                if (_state.InteractionType == AscanInteractionType.Gain)
                {
                    OnInteraction(InteractionType.Plus, GAIN_STEP);
                }
                else
                {
                    OnInteraction(InteractionType.Plus, GetAcceleratedStepX((RepeatImageButton)sender), GetAcceleratedStepY((RepeatImageButton)sender));
                }
            };

            var buttonMinus = view.FindViewById<RepeatImageButton>(Resource.Id.buttonZoomGainMinus);
            buttonMinus.Click += (sender, args) =>
            {
                if (_state.InteractionType == AscanInteractionType.Gain)
                {
                    OnInteraction(InteractionType.Minus, GAIN_STEP);
                }
                else
                {
                    OnInteraction(InteractionType.Minus, GetAcceleratedStepX((RepeatImageButton)sender), GetAcceleratedStepY((RepeatImageButton)sender));
                }
            };

            _buttonGate = view.FindViewById<CheckedButton>(Resource.Id.buttonGate);

            _buttonGate.Click += ButtonGate_Click;
            _buttonGate.LongClick += ButtonGate_LongClick;

            _buttonZoomGain = view.FindViewById<CheckedButton>(Resource.Id.buttonZoomGain);

            _buttonZoomGain.Click += ButtonZoomGain_Click;
            _buttonZoomGain.LongClick += ButtonZoomGain_LongClick;

            _buttonAlgorithm = view.FindViewById<ImageButton>(Resource.Id.buttonAlgorithm);
            _buttonAlgorithm.Click += ButtonAlgorithm_Click;

            var buttonResetGate = view.FindViewById<ImageButton>(Resource.Id.buttonResetGate);
            buttonResetGate.Click += (a, b) =>
            {
                // Gives haptic feedback first, then asks the owner to save the measurement.
                PerformVibrate();
                SaveMeasurementEvent?.Invoke();
            };

            #region Algorithm list

            // Order matters: list positions are the dialog's choice indices, and InitState falls
            // back to position 0.
            _algorithms = new List<AlgorithmItem>
            {
                new AlgorithmItem
                {
                    Type = AlgorithmType.OnePeak,
                    DrawableId = Resource.Drawable.icon_menu_algorithm_one_peak,
                    SelectedDrawableId = Resource.Drawable.icon_decoration_keypad_pulse_selected,
                    UnselectedDrawableId = Resource.Drawable.icon_decoration_keypad_pulse_unselected,
                },
                new AlgorithmItem
                {
                    Type = AlgorithmType.TwoGates,
                    DrawableId = Resource.Drawable.icon_menu_algorithm_two_gates,
                    SelectedDrawableId = Resource.Drawable.icon_decoration_keypad_pulses_selected,
                    UnselectedDrawableId = Resource.Drawable.icon_decoration_keypad_pulses_unselected,
                },
            };

            #endregion

            #region Gate list

            // Gate and zoom/gain items each carry a selected and an unselected icon;
            // FixInteractionInGui picks one by the button's checked state.
            _gateOneItem = new GateItem
            {
                Type = GateItem.GateTypeEnum.GateOne,
                SelectedDrawableId = Resource.Drawable.icon_menu_gate1_selected,
                UnselectedDrawableId = Resource.Drawable.icon_menu_gate1_unselected
            };

            _gateTwoItem = new GateItem
            {
                Type = GateItem.GateTypeEnum.GateTwo,
                SelectedDrawableId = Resource.Drawable.icon_menu_gate2_selected,
                UnselectedDrawableId = Resource.Drawable.icon_menu_gate2_unselected
            };

            #endregion

            #region Zoom, gain item

            _zoomItem = new ZoomGainItem
            {
                Type = ZoomGainItem.ZoomGainTypeEnum.Zoom,
                SelectedDrawableId = Resource.Drawable.icon_menu_zoom_selected,
                UnselectedDrawableId = Resource.Drawable.icon_menu_zoom_unselected
            };

            _gainItem = new ZoomGainItem
            {
                Type = ZoomGainItem.ZoomGainTypeEnum.Gain,
                SelectedDrawableId = Resource.Drawable.icon_menu_gain_selected,
                UnselectedDrawableId = Resource.Drawable.icon_menu_gain_unselected,
            };

            #endregion
        }

        #endregion

        #region AscanInteractionState related

        /// <summary>
        /// Must be called before any button is used. Example: if AppSettings.Algorithm is TwoGates,
        /// the loop sets index 1; if no entry matches, index 0 is kept.
        /// </summary>
        public void InitState(AscanInteractionState state, TactMode mode)
        {
            _state = state;

            // The zoom/gain button remembers Gain only when Gain is the current interaction; any
            // other type leaves it on Zoom.
            _isZoomButtonState = !(_state.InteractionType == AscanInteractionType.Gain);

            #region Algorithm

            var currentAlgorithm = AppSettings.Algorithm;

            _selectedAlgorithmIndex = 0;
            for (var i = 0; i < _algorithms.Count; i++)
            {
                if (_algorithms[i].Type == currentAlgorithm)
                {
                    _selectedAlgorithmIndex = i;
                    break;
                }
            }

            _buttonAlgorithm.SetImageResource(_algorithms[_selectedAlgorithmIndex].DrawableId);

            #endregion

            // In Auto mode the three mode buttons are disabled, so algorithm, gate and zoom/gain
            // cannot be changed; arrows and plus/minus are not touched here.
            _buttonAlgorithm.Enabled = !(mode == TactMode.Auto);
            _buttonGate.Enabled = !(mode == TactMode.Auto);
            _buttonZoomGain.Enabled = !(mode == TactMode.Auto);

            FixInteractionInGui();
        }

        /// <summary>
        /// Call after the state was changed elsewhere. It updates only the remembered choice that
        /// belongs to the new type, so the other button keeps its memory, then redraws.
        /// </summary>
        public void SetInteraction()
        {
            if (_state.InteractionType == AscanInteractionType.Zoom)
            {
                _isZoomButtonState = true;
            }

            if (_state.InteractionType == AscanInteractionType.Gain)
            {
                _isZoomButtonState = false;
            }

            if (_state.InteractionType == AscanInteractionType.Gate1)
            {
                _isSecondGateButtonState = false;
            }

            if (_state.InteractionType == AscanInteractionType.Gate2)
            {
                _isSecondGateButtonState = true;
            }

            FixInteractionInGui();
        }

        protected void FixInteractionInGui()
        {
            // Gate1 and Gate2 check the gate button, while Zoom and Gain check the zoom/gain
            // button; for these four types exactly one button is checked.
            switch (_state.InteractionType)
            {
                case AscanInteractionType.Zoom:
                    _buttonGate.Checked = false;
                    _buttonZoomGain.Checked = true;
                    break;
                case AscanInteractionType.Gate1:
                    _buttonGate.Checked = true;
                    _buttonZoomGain.Checked = false;
                    break;
                case AscanInteractionType.Gate2:
                    _buttonGate.Checked = true;
                    _buttonZoomGain.Checked = false;
                    break;
                case AscanInteractionType.Gain:
                    _buttonGate.Checked = false;
                    _buttonZoomGain.Checked = true;
                    break;
            }

            // The icon follows the remembered choice rather than the state, so an unchecked
            // zoom/gain button still shows the mode a click would pick.
            var item = _isZoomButtonState ? _zoomItem : _gainItem;

            _buttonZoomGain.SetImageResource(_buttonZoomGain.Checked ? item.SelectedDrawableId : item.UnselectedDrawableId);

            // Gate two's icon appears only when the algorithm is TwoGates and gate two is
            // remembered; with any other algorithm gate one is shown.
            var gateItem = _algorithms[_selectedAlgorithmIndex].Type == AlgorithmType.TwoGates && _isSecondGateButtonState ? _gateTwoItem : _gateOneItem;

            _buttonGate.SetImageResource(_buttonGate.Checked ? gateItem.SelectedDrawableId : gateItem.UnselectedDrawableId);

            // Arrows are disabled only in Gain mode, where plus and minus alone send steps.
            var isArrowButtonsEnabled = !(_state.InteractionType == AscanInteractionType.Gain);
            _buttonUp.Enabled = isArrowButtonsEnabled;
            _buttonDown.Enabled = isArrowButtonsEnabled;
            _buttonLeft.Enabled = isArrowButtonsEnabled;
            _buttonRight.Enabled = isArrowButtonsEnabled;
        }

        #endregion

        #region Methods

        protected void PerformVibrate()
        {
            VibrationHandler?.Invoke();
        }

        /// <summary>
        /// While the button repeats, the step grows with its tick count and is capped. Example: 0.1
        /// at first; after 3 ticks 0.1 + 3 × 1.0 = 3.1; after 5 ticks 5.1 is capped to 5.0.
        /// </summary>
        private double GetAcceleratedStepX(RepeatImageButton btn)
        {
            double step = btn.IsStarted ? ASCAN_STEP + btn.Ticks * AMPLITUDE_STEP_ACCELERATION : ASCAN_STEP;
            if (step > ASCAN_STEP_MAX)
            {
                step = ASCAN_STEP_MAX;
            }

            return step;
        }

        /// <summary>
        /// Example: 1.0 at first; after 10 ticks 1.0 + 10 × 0.3 = 4.0; after 14 ticks 5.2 is capped
        /// to 5.0.
        /// </summary>
        private double GetAcceleratedStepY(RepeatImageButton btn)
        {
            double step = btn.IsStarted ? AMPLITUDE_STEP + btn.Ticks * ASCAN_STEP_ACCELERATION : AMPLITUDE_STEP;
            if (step > AMPLITUDE_STEP_MAX)
            {
                step = AMPLITUDE_STEP_MAX;
            }

            return step;
        }

        /// <summary>
        /// Single exit point for keypad movement; with no subscriber the press is ignored.
        /// </summary>
        protected void OnInteraction(InteractionType type, double step1, double step2 = 0)
        {
            InteractionEvent?.Invoke(type, step1, step2);
        }

        #endregion

        #region Button click listeners

        /// <summary>
        /// A short click applies the remembered gate to the shared state, then redraws.
        /// </summary>
        private void ButtonGate_Click(object sender, EventArgs e)
        {
            if (_isSecondGateButtonState)
            {
                _state.SetInteractionByKeypad(AscanInteractionType.Gate2);
            }
            else
            {
                _state.SetInteractionByKeypad(AscanInteractionType.Gate1);
            }

            FixInteractionInGui();
        }

        /// <summary>
        /// A short click applies the remembered zoom or gain mode, then redraws.
        /// </summary>
        private void ButtonZoomGain_Click(object sender, EventArgs e)
        {
            if (_isZoomButtonState)
            {
                _state.SetInteractionByKeypad(AscanInteractionType.Zoom);
            }
            else
            {
                _state.SetInteractionByKeypad(AscanInteractionType.Gain);
            }

            FixInteractionInGui();
        }

        private void ButtonGate_LongClick(object sender, View.LongClickEventArgs e)
        {
            // With any algorithm other than TwoGates the long press does nothing.
            if (_algorithms[_selectedAlgorithmIndex].Type != AlgorithmType.TwoGates)
            {
                return;
            }

            // IsSelected marks the current choice, so the adapter shows that row with its selected
            // icon.
            _gateOneItem.IsSelected = !_isSecondGateButtonState;
            _gateTwoItem.IsSelected = _isSecondGateButtonState;

            var builder = new AlertDialog.Builder(_context);
            builder.SetCancelable(true);
            builder.SetTitle(Resource.String.GatePopupSelect);
            builder.SetNegativeButton(Resource.String.ButtonCancel, (dialog, args) =>
            {
                ((AlertDialog)dialog).Dismiss();
            });

            var adapter = new SingleImageAdapter(_context, new List<SingleImageAdapterItem>
            {
                _gateOneItem,
                _gateTwoItem
            });

            // Row 0 is gate one and row 1 is gate two, matching the list order above.
            builder.SetSingleChoiceItems(adapter, _isSecondGateButtonState ? 1 : 0, (dialog, args) =>
            {
                if (args.Which == 0)
                {
                    _isSecondGateButtonState = false;
                }

                if (args.Which == 1)
                {
                    _isSecondGateButtonState = true;
                }

                // The state switches only if a gate is already active; in Zoom or Gain the choice
                // is just remembered for the next gate click.
                if (_state.InteractionType != AscanInteractionType.Zoom &&
                    _state.InteractionType != AscanInteractionType.Gain)
                {
                    if (_isSecondGateButtonState)
                    {
                        _state.SetInteractionByKeypad(AscanInteractionType.Gate2);
                    }
                    else
                    {
                        _state.SetInteractionByKeypad(AscanInteractionType.Gate1);
                    }
                }

                FixInteractionInGui();

                ((AlertDialog)dialog).Dismiss();
            });

            builder.Create().Show();
        }

        private void ButtonZoomGain_LongClick(object sender, View.LongClickEventArgs e)
        {
            // Unlike the gate dialog, this one opens whatever the algorithm is.
            _zoomItem.IsSelected = _isZoomButtonState;
            _gainItem.IsSelected = !_isZoomButtonState;

            var builder = new AlertDialog.Builder(_context);
            builder.SetCancelable(true);
            builder.SetTitle(Resource.String.GatePopupSelect);
            builder.SetNegativeButton(Resource.String.ButtonCancel, (dialog, args) =>
            {
                ((AlertDialog)dialog).Dismiss();
            });

            var adapter = new SingleImageAdapter(_context, new List<SingleImageAdapterItem>
            {
                _zoomItem,
                _gainItem
            });

            // Row 0 is Zoom and row 1 is Gain; the preselected row follows the remembered mode.
            builder.SetSingleChoiceItems(adapter, _isZoomButtonState ? 0 : 1, (dialog, args) =>
            {
                if (args.Which == 0)
                {
                    _isZoomButtonState = true;
                }

                if (args.Which == 1)
                {
                    _isZoomButtonState = false;
                }

                // The choice is applied at once only when zoom or gain is active; while a gate is
                // active it waits for the next zoom/gain click.
                if (_state.InteractionType != AscanInteractionType.Gate1 &&
                    _state.InteractionType != AscanInteractionType.Gate2)
                {
                    if (_isZoomButtonState)
                    {
                        _state.SetInteractionByKeypad(AscanInteractionType.Zoom);
                    }
                    else
                    {
                        _state.SetInteractionByKeypad(AscanInteractionType.Gain);
                    }
                }

                FixInteractionInGui();

                ((AlertDialog)dialog).Dismiss();
            });

            builder.Create().Show();
        }

        private void ButtonAlgorithm_Click(object sender, EventArgs e)
        {
            PerformVibrate();

            // Marks only the current algorithm as selected, so the dialog highlights it.
            for (var i = 0; i < _algorithms.Count; i++)
            {
                _algorithms[i].IsSelected = i == _selectedAlgorithmIndex;
            }

            var builder = new AlertDialog.Builder(_context);
            builder.SetCancelable(true);
            builder.SetTitle(Resource.String.AlgorithmPopupSelect);
            builder.SetNegativeButton(Resource.String.ButtonCancel, (dialog, args) =>
            {
                ((AlertDialog)dialog).Dismiss();
            });
            // The Cast is needed because the adapter takes a list of the base item type.
            builder.SetSingleChoiceItems(new SingleImageAdapter(_context, _algorithms.Cast<SingleImageAdapterItem>().ToList()), _selectedAlgorithmIndex, (dialog, args) =>
            {
                // The tapped row index maps straight into _algorithms and is saved to AppSettings,
                // where InitState reads it back later.
                _selectedAlgorithmIndex = args.Which;
                AppSettings.Algorithm = _algorithms[_selectedAlgorithmIndex].Type;

                // Leaving TwoGates clears the gate-two memory and redraws, so the gate icon falls
                // back to gate one; the shared state is not changed here.
                if (_algorithms[_selectedAlgorithmIndex].Type != AlgorithmType.TwoGates)
                {
                    _isSecondGateButtonState = false;
                    FixInteractionInGui();
                }

                AlgorithmChangedEvent?.Invoke();
                ((AlertDialog)dialog).Dismiss();
            });
            builder.Create().Show();
        }

        #endregion

        #region Public types

        /// <summary>
        /// Kind of keypad press sent with InteractionEvent; Plus and Minus carry a gain step in
        /// Gain mode and two steps in every other mode.
        /// </summary>
        public enum InteractionType
        {
            Up,
            Down,
            Left,
            Right,
            Plus,
            Minus,
        }

        #endregion
    }
}
