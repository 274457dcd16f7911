using A1207AndroidApp.Utils;
using Android.Content;
using Android.Util;

namespace A1207AndroidApp.Controls
{
    /// <summary>
    /// EditNumber whose decimal count follows the unit setting when inflated from XML.
    /// </summary>
    public class EditNumberAuto : EditNumber
    {
        /// <summary>
        ///     Constructor found in XML (runtime instantiation).
        ///     Signature just passes the parameters to the parent,
        ///     but is mandatory, as the class needs to be instantiable by the XmlLayoutInflater,
        ///     via reflection (as both Activities and Fragments use that as root).
        /// </summary>
        public EditNumberAuto(global::System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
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
        public EditNumberAuto(Context context) : base(context)
        {
            // EMPTY
        }

        /// <summary>
        ///     If we want to perform an inflate that applies the styling from the base class
        ///     and also the sub-class we need to create this constructor that passes those
        ///     to the base class.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="attrs"></param>
        public EditNumberAuto(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Inches get 2 decimals, millimetres 1; this overrides any decimals attribute in XML
            // because it runs after the base constructor.
            Decimals = AppSettings.Unit == MeasureUnit.Inch ? 2 : 1;
        }

        /// <summary>
        ///     This construct can't be called from XML, but can be called from code.
        /// </summary>
        public EditNumberAuto(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            // EMPTY
        }
    }
}
