using System;
using System.Globalization;
using A1207AndroidApp.Utils;
using Android.Content;
using Android.Content.Res;
using Android.Text;
using Android.Util;
using AndroidX.AppCompat.Widget;

namespace A1207AndroidApp.Controls
{
    /// <summary>
    /// Numeric text box that clamps its value to MinValue..MaxValue and rewrites the text with a
    /// fixed number of decimals after every edit.
    /// </summary>
    public class EditNumber : AppCompatEditText
    {
        private const float DEFAULT_MIN = -float.MaxValue;
        private const float DEFAULT_MAX = float.MaxValue;
        private int _selectionPos;
        private string _oldText = "";

        /// <summary>
        ///     Constructor found in XML (runtime instantiation).
        /// </summary>
        public EditNumber(global::System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        /// <summary>
        ///     This constructor can't be called from XML.
        ///     Signature for programmatic instantiation.
        ///     This constructor can be safely called when used from code (e.g. if we need to dynamically add a button to
        ///     interface).
        /// </summary>
        /// <param name="context"></param>
        public EditNumber(Context context) : base(context)
        {
            // EMPTY
        }

        /// <summary>
        ///     This is the constructor you will use to perform the custom XML inflate
        /// </summary>
        /// <param name="context"></param>
        /// <param name="attrs"></param>
        public EditNumber(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Loads the styled attributes set in XML. Note that in the constructor there is
            // n an extra argument for the defStyle. This is a default style to apply when the
            // attribute is not specified in XML. We pass 0 to indicate that we dont want to apply
            // a default.
            TypedArray styledAttributes = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.EditNumber, 0, 0);
            try
            {
                // Styleable indices: 0 is decimals, 1 is max, 2 is min; a missing attribute leaves
                // the range unbounded.
                MinValue = styledAttributes.GetFloat(Resource.Styleable.EditNumber_minValue, DEFAULT_MIN);
                MaxValue = styledAttributes.GetFloat(Resource.Styleable.EditNumber_maxValue, DEFAULT_MAX);
                // -1 means no fixed decimal count, so the value is formatted with the default
                // float format.
                Decimals = styledAttributes.GetInt(Resource.Styleable.EditNumber_decimals, -1);

                // Seeds the rollback text so the first rejected edit has something to restore.
                _oldText = Text;
            }
            finally
            {
                styledAttributes.Recycle();
            }

            // Here we hook ourselves to our own TextChanged event
            // The user can still hook his own event handler there
            // We're not making it virtual because it could lead to unexpected behavior
            AfterTextChanged += OnAfterTextChanged;
            // Only this constructor hooks the text handlers, so views built through the other
            // constructors never clamp or reformat.
            BeforeTextChanged += OnBeforeTextChanged;
        }

        /// <summary>
        ///     This construct can't be called from XML, but can be called from code.
        /// </summary>
        public EditNumber(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            // EMPTY
        }

        // Just a convenient shortcut for setting/reading our max value
        public float MaxValue { get; set; }

        // Just a convenient shortcut for setting/reading our min value
        public float MinValue { get; set; }

        // Just a convenient shortcut for reading the value
        public float Value { get; protected set; }

        public int Decimals { get; set; }

        /// <summary>
        /// Replaces the text without re-entering the handlers; without the unhook, setting Text
        /// would fire OnAfterTextChanged again and recurse.
        /// </summary>
        protected void SetTextInternal(string text)
        {
            AfterTextChanged -= OnAfterTextChanged;
            BeforeTextChanged -= OnBeforeTextChanged;

            Text = text;
            // The cursor is clamped to the new length because reformatting can shorten the text,
            // e.g. "12.50" clamped to "9.0".
            SetSelection(_selectionPos > text.Length ? text.Length : _selectionPos);

            AfterTextChanged += OnAfterTextChanged;
            BeforeTextChanged += OnBeforeTextChanged;
        }

        /// <summary>
        /// Rebuilds the text from what was typed: strips a duplicate point, clamps the number, then
        /// reformats with Decimals places.
        /// </summary>
        private void OnAfterTextChanged(object sender, AfterTextChangedEventArgs afterTextChangedEventArgs)
        {
            var source = afterTextChangedEventArgs.Editable.ToString();
            // A lone minus sign cannot parse, so it is treated like an empty field and becomes 0.
            if (source == "-")
            {
                source = "";
            }

            source = source.Length > 0 ? source : "0";

            var dotPos = source.LastIndexOf('.');
            // A point just typed before an existing point wins: the later one is removed, so
            // "1.2." with the cursor after the first point becomes "1.2".
            if (SelectionStart > 0 && source[SelectionStart - 1] == '.' && dotPos >= SelectionStart)
            {
                source = source.Remove(dotPos, 1);
            }

            // insert decimal point
            if (Decimals > 0 && source.Contains(".") == false)
            {
                // With fixed decimals there must always be a point; it is inserted at the cursor,
                // so typing "123" with the cursor after "12" gives "12.3".
                source = source.Insert(SelectionStart, ".");
            }

            var afterCursor = source.Substring(SelectionStart);
            // A single trailing "0" after the cursor is dropped, so typing over a placeholder zero
            // does not leave it behind.
            if (SelectionStart > 0 && afterCursor == "0")
            {
                source = source.Remove(SelectionStart);
            }

            _selectionPos = SelectionStart;

            // Invariant culture so "." is the separator regardless of device locale.
            if (float.TryParse(source, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
            {
                if (number > MaxValue)
                {
                    number = MaxValue;
                }

                if (number < MinValue)
                {
                    number = MinValue;
                }

                Value = number;

                // "F" + Decimals pads or rounds, e.g. 2.345 with Decimals 2 gives "2.35". Without a
                // fixed count the decimals typed are kept, so "1.0" stays on the way to "1.05". The
                // comma replace keeps the point form.
                string format = Decimals >= 0 ? "F" + Decimals : source.Contains(".") ? "F" + (source.Length - 1 - source.IndexOf('.')) : "";
                string text = number.ToString(format, CultureInfo.InvariantCulture).Replace(",", ".");

                // Keeps a trailing point the user just typed, otherwise "5." would be reformatted
                // to "5" and the point could never be entered.
                SetTextInternal(text + (!text.Contains(".") && source[source.Length - 1] == '.' ? "." : ""));
            }
            else
            {
                // On unparsable input the previous text returns and the cursor steps back over the
                // rejected character.
                _selectionPos--;
                SetTextInternal(_oldText);
            }
        }

        private void OnBeforeTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            // Captured before every edit so a failed parse can roll back to it.
            _oldText = textChangedEventArgs.Text.ToString();
        }
    }
}
