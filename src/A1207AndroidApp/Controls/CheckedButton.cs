/*
 * An image button that keeps a checked flag, shows it through the Android checked drawable state,
 * and carries it across instance-state save and restore. A click toggles the flag, gives a 10 ms
 * vibration, then runs the normal click. A real change raises CheckedChanged and refreshes the
 * drawable, so a state-list image can follow the flag. The flag is saved in a CheckedSavedState
 * parcel that wraps the base view state.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using A1207AndroidApp.Utils;
using Android.Content.Res;
using Java.Interop;
using EventArgs = System.EventArgs;
using ImageButton = Android.Widget.ImageButton;
using ICheckable = Android.Widget.ICheckable;
using View = Android.Views.View;

namespace A1207AndroidApp.Controls
{
    public class CheckedButton : ImageButton, ICheckable
    {
        //-------------------------------------

        public event EventHandler CheckedChanged;

        /// <summary>
        /// Single checked state merged into the drawable state while Checked.
        /// </summary>
        protected static int[] StateChecked = {Android.Resource.Attribute.StateChecked};


        /// <summary>
        /// Set only by the attribute constructor, which the context-only constructor also reaches;
        /// PerformVibrate uses it.
        /// </summary>
        private readonly Vibrator _vibrator;
        private bool _checked;

        public bool Checked
        {
            get => _checked;
            set
            {
                // Only a real change raises CheckedChanged and refreshes the drawable, so
                // assigning the same value again does nothing.
                if (_checked != value)
                {
                    _checked = value;
                    CheckedChanged?.Invoke(this, EventArgs.Empty);
                    RefreshDrawableState();
                }
            }
        }

        protected CheckedButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public CheckedButton(Context context) : this(context, null)
        {
        }

        public CheckedButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _vibrator = (Vibrator) context.GetSystemService(Context.VibratorService);

            TypedArray styledAttributes = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.CheckedButton, 0, 0);
            try
            {
                // Written to the field, not the property, so the XML value raises no
                // CheckedChanged; false when the attribute is absent.
                _checked = styledAttributes.GetBoolean(Resource.Styleable.CheckedButton_android_checked, false);
            }
            finally
            {
                // In finally, so the TypedArray is recycled even if reading the attribute throws.
                styledAttributes.Recycle();
            }
        }

        public override int[] OnCreateDrawableState(int extraSpace)
        {
            // One extra slot is asked for so MergeDrawableStates has room for the checked state.
            int[] drawableState = base.OnCreateDrawableState(extraSpace + 1);
            if (Checked)
                View.MergeDrawableStates(drawableState, StateChecked);

            return drawableState;
        }

        public void Toggle()
        {
            Checked = !Checked;
        }

        public override bool PerformClick()
        {
            // Toggling before base.PerformClick means click listeners already see the new Checked
            // value.
            Toggle();
            // Vibrates unconditionally; both public constructors get the vibrator.
            PerformVibrate();
            return base.PerformClick();
        }

        protected void PerformVibrate()
        {
            if (BuildHelper.IsAtLeastAPI26())
            {
                // One-shot of 10 ms; -1 is the default amplitude.
                _vibrator.Vibrate(VibrationEffect.CreateOneShot(10, -1));
                return;
            }

            _vibrator.Vibrate(10);
        }

        protected override IParcelable OnSaveInstanceState()
        {
            IParcelable superState = base.OnSaveInstanceState();
            return new CheckedSavedState(superState)
            {
                Checked = Checked
            };
        }

        protected override void OnRestoreInstanceState(IParcelable state)
        {
            if (state is CheckedSavedState savedState)
            {
                base.OnRestoreInstanceState(savedState.SuperState);
                // Goes through the property, so a restored value that differs raises
                // CheckedChanged and redraws.
                Checked = savedState.Checked;
            }
            else
            {
                base.OnRestoreInstanceState(state);
            }
        }
    }
    
    public class CheckedSavedState : AndroidX.Preference.Preference.BaseSavedState
    {
        public bool Checked { get; set; }

        public CheckedSavedState(IParcelable superState) : base(superState)
        {
        }

        private CheckedSavedState(Parcel parcel) : base(parcel)
        {
            // Reads the one value that WriteToParcel writes after the base state; the two must
            // keep the same order.
            this.Checked = (bool)parcel.ReadValue(null);
        }

        public override void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
        {
            base.WriteToParcel(dest, flags);
            dest.WriteValue(Checked);
        }

        /// <summary>
        /// Android rebuilds a parcelable through a static CREATOR field; ExportField publishes this
        /// method's result under that name.
        /// </summary>
        [ExportField("CREATOR")]
        public static CheckedSavedStateCreator InitializeCreator()
        {
            return new CheckedSavedStateCreator();
        }

        public class CheckedSavedStateCreator : Java.Lang.Object, IParcelableCreator
        {
            public Java.Lang.Object CreateFromParcel(Parcel source)
            {
                return new CheckedSavedState(source);
            }

            public Java.Lang.Object[] NewArray(int size)
            {
                return new CheckedSavedState[size];
            }
        }
    }
}
