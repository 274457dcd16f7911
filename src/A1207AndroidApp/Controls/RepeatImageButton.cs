using System;
using System.Timers;
using A1207AndroidApp.Utils;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Timer = System.Timers.Timer;

namespace A1207AndroidApp.Controls
{
    /// <summary>
    /// Image button that repeats clicks while held: first repeat after 500 ms, then every 100 ms,
    /// with a short vibration on press.
    /// </summary>
    public class RepeatImageButton : AppCompatImageButton
    {
        private readonly Timer _repeatTimer;
        private readonly Vibrator _vibrator;

        private int _delay = 500;
        private int _updateTime = 100;

        public bool EnableVibrate { get; set; } = true;

        /// <summary>
        ///     Constructor found in XML (runtime instantiation).
        ///     Signature just passes the parameters to the parent,
        ///     but is mandatory, as the class needs to be instantiable by the XmlLayoutInflater,
        ///     via reflection (as both Activities and Fragments use that as root).
        /// </summary>
        protected RepeatImageButton(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            // EMPTY
        }

        /// <summary>
        ///     This constructor can't be called from XML.
        ///     Signature for programmatic instantiation.
        ///     This constructor can be safely called when used from code (e.g. if we need to dynamically add a button to
        ///     interface).
        /// </summary>
        /// <param name="context"></param>
        public RepeatImageButton(Context context) : this(context, null)
        {
            // EMPTY
        }

        /// <summary>
        ///     This is the constructor you will use to perform the custom XML inflate
        /// </summary>
        /// <param name="context"></param>
        /// <param name="attrs"></param>
        public RepeatImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Created here, which the context-only constructor also reaches.
            _repeatTimer = new Timer(_delay) {Enabled = false, AutoReset = true};
            _repeatTimer.Elapsed += RepeatTimerOnElapsed;
            _vibrator = (Vibrator) context.GetSystemService(Context.VibratorService);
        }

        /// <summary>
        /// When true, the button behaves as a plain click button and the repeat logic is skipped.
        /// </summary>
        public bool SingleClick { get; set; }

        public bool IsStarted { get; protected set; }
        public int Ticks { get; protected set; }

        public override bool PerformClick()
        {
            if (SingleClick && EnableVibrate)
            {
                PerformVibrate();
            }

            return base.PerformClick();
        }

        protected void PerformVibrate()
        {
            if (BuildHelper.IsAtLeastAPI26())
            {
                // 10 ms pulse; -1 selects the default amplitude.
                _vibrator.Vibrate(VibrationEffect.CreateOneShot(10, -1));
                return;
            }

            // Pre-API 26 fallback with the same 10 ms duration.
            _vibrator.Vibrate(10);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (Enabled && !SingleClick)
            {
                switch (e.Action)
                {
                    case MotionEventActions.Down:
                        Ticks = 0;
                        // The first interval is the 500 ms delay; the elapsed handler then
                        // shortens it.
                        _repeatTimer.Enabled = true;
                        _repeatTimer.Start();
                        if (EnableVibrate)
                        {
                            PerformVibrate();
                        }

                        break;

                    case MotionEventActions.Up:
                    case MotionEventActions.Cancel:
                        _repeatTimer.Stop();
                        // Restores the initial delay so the next press waits 500 ms again before
                        // repeating.
                        _repeatTimer.Interval = _delay;
                        IsStarted = false;
                        break;
                }
            }

            // The base handling still runs, so release also produces the normal single click.
            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Runs on a timer thread, not the UI thread; the click is posted to the UI thread, where
        /// its listeners update views.
        /// </summary>
        protected void RepeatTimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            IsStarted = true;
            Ticks++;
            _repeatTimer.Interval = _updateTime;
            Post(() => CallOnClick());
        }
    }
}
