/*
 * Row items for the keypad's single-choice dialogs. Each one adds to the shared adapter item a
 * Type value that says which algorithm, zoom/gain mode or gate the row stands for.
 */
using A1207AndroidApp.Adapters;
using A1207AndroidApp.Utils;

namespace A1207AndroidApp.Fragments
{
    public class AlgorithmItem : SingleImageAdapterItem
    {
        #region Fields

        public AlgorithmType Type;
        /// <summary>
        /// Icon shown on the algorithm button itself, separate from the dialog row icons.
        /// </summary>
        public int DrawableId;

        #endregion
    }

    public class ZoomGainItem : SingleImageAdapterItem
    {
        #region Fields

        public ZoomGainTypeEnum Type;

        #endregion

        #region Public types

        public enum ZoomGainTypeEnum
        {
            Zoom,
            Gain
        }

        #endregion
    }

    public class GateItem : SingleImageAdapterItem
    {
        #region Fields

        public GateTypeEnum Type;

        #endregion

        #region Public types

        public enum GateTypeEnum
        {
            GateOne,
            GateTwo
        }

        #endregion
    }
}
