/*
 * Plots the thickness of each item in ApplicationCore.CurrentBscan against its index as a line or
 * filled area, with a vertical cursor that can be selected and moved. Initialize builds one
 * PlotModel from nested helpers: BscanAxis owns both axes, BscanPlotData owns the series,
 * BscanCursor owns the cursor annotation, MinMaxThickness tracks the thickness range, and
 * AxisLimits supplies the Y bounds. Every pan or zoom writes the visible ranges back to the
 * AppSettings.VisualBscan* values, which are later read to recreate or restore the view. Data
 * lives in the shared CurrentBscan, so AddItem appends there first; the series and min/max helpers
 * then read Items.Count. Most public methods change one helper, clamp the cursor and call
 * InvalidatePlot through Refresh.
 */
#region Using Directives

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;

using AndroidX.Core.Content;
using AndroidX.Preference;

using Java.Interop;

using System;
using System.Collections.Generic;

using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Android;

using A1207AndroidApp.Measures;
using A1207AndroidApp.Utils;
using PlotType = A1207AndroidApp.Utils.PlotType;

#endregion

namespace A1207AndroidApp.Controls
{

    public class BscanPlotView : PlotView
    {

        #region Constants

        /// <summary>
        /// Padding factors for the Y range in ResetZoom and IncreaseViewAreaIfNeeded, e.g.
        /// thicknesses 10.0 to 20.0 give a range of 9.0 to 22.0.
        /// </summary>
        private const float RESET_Y_MIN_COEF = 0.90f;
        private const float RESET_Y_MAX_COEF = 1.10f;

        #endregion

        #region Internal utility classes

        /// <summary>
        /// Defines picked Y limits
        /// </summary>
        internal class AxisLimits
        {
            /// <summary>
            /// Number of samples skipped at the start of the vector, set only through
            /// SetVectorOffset; a larger offset lowers YAxisAbsoluteMax.
            /// </summary>
            public double PacketOffset { get; set; } = 0;

            public double YAxisAbsoluteMin
            {
                get { return 0.0; }
            }

            public double YAxisAbsoluteMax
            {
                // Converts the samples left after the offset into millimetres at the current
                // velocity, so the Y axis cannot be panned past the deepest sample.
                get { return MathHelper.SampleToMm(A1207Packet.Const.VECTOR_LENGTH - PacketOffset, AppSettings.Velocity); }
            }
        }

        /// <summary>
        /// Both axes and every pan or zoom on them; each changing method ends by storing the new
        /// actual range in AppSettings in base units, so settings and axes stay in step.
        /// </summary>
        internal class BscanAxis
        {
            protected AxisLimits _axisLimits;

            /// <summary>
            ///  Gets or sets the horizontal axis of the plot
            /// </summary>
            public LinearAxis XAxis { get; set; }
            /// <summary>
            /// Gets or sets the vertical axis of the plot
            /// </summary>
            public LinearAxis YAxis { get; set; }

            public BscanAxis(AxisLimits axisLimits)
            {
                _axisLimits = axisLimits;
            }

            /// <summary>
            /// The Colors dictionary must contain an "axis" entry; minor grid and tick lines use
            /// the same color at alpha 192. Stored limits are in base units and are converted to
            /// the display unit here.
            /// </summary>
            public void CreateAxis(Dictionary<string, OxyColor> Colors)
            {
                var axisColor = Colors["axis"];
                var axisMinorColor = OxyColor.FromAColor(192, axisColor);

                MeasureUnit unit = AppSettings.Unit;

                // StartPosition 1 and EndPosition 0 reverse the vertical axis, so larger thickness
                // values are drawn lower in the plot.
                YAxis = new DistanceAxis
                {
                    Key = "y-axis",
                    AxislineColor = axisColor,
                    TicklineColor = axisColor,
                    MajorGridlineColor = axisColor,
                    MinorGridlineColor = axisMinorColor,
                    MinorTicklineColor = axisMinorColor,
                    TextColor = axisColor,
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineStyle = LineStyle.Dot,
                    Position = AxisPosition.Left,
                    StartPosition = 1.0,
                    EndPosition = 0.0,
                    AbsoluteMaximum = MathHelper.ToMeasureValue(_axisLimits.YAxisAbsoluteMax, unit),
                    AbsoluteMinimum = MathHelper.ToMeasureValue(_axisLimits.YAxisAbsoluteMin, unit),
                    Maximum = MathHelper.ToMeasureValue(AppSettings.VisualBscanMaxY, unit),
                    Minimum = MathHelper.ToMeasureValue(AppSettings.VisualBscanMinY, unit),
                };

                // The X axis gets an absolute minimum of 0 but no absolute maximum, so it can be
                // panned past the last item as data grows.
                XAxis = new LinearAxis
                {
                    Key = "x-axis",
                    AxislineColor = axisColor,
                    TicklineColor = axisColor,
                    MajorGridlineColor = axisColor,
                    MinorGridlineColor = axisMinorColor,
                    MinorTicklineColor = axisMinorColor,
                    TextColor = axisColor,
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineStyle = LineStyle.Dot,
                    Position = AxisPosition.Bottom,
                    AbsoluteMinimum = MathHelper.ToMeasureValue(0.0, unit),
                    Maximum = MathHelper.ToMeasureValue(AppSettings.VisualBscanMaxX, unit),
                    Minimum = MathHelper.ToMeasureValue(AppSettings.VisualBscanMinX, unit),
                };
            }

            /// <summary>
            /// Needs CreateAxis to have run first, or null axes are added to the model.
            /// </summary>
            public void AddAxis(PlotModel model)
            {
                model.Axes.Add(XAxis);
                model.Axes.Add(YAxis);
            }

            public void PanX(double valueDelta)
            {
                // OxyPlot's Transform computes (x - Offset) * Scale, so adding Offset cancels out
                // and leaves the value delta scaled to screen units with its sign reversed; Pan
                // then subtracts delta / Scale from the range, moving the view forward by
                // valueDelta in value terms.
                double screenDelta = XAxis.Transform(-MathHelper.ToMeasureValue(valueDelta, AppSettings.Unit) + XAxis.Offset);
                XAxis.Pan(screenDelta);

                StoreXAxisTransform();
            }

            public void PanY(double valueDelta)
            {
                double screenDelta = YAxis.Transform(-MathHelper.ToMeasureValue(valueDelta, AppSettings.Unit) + YAxis.Offset);
                YAxis.Pan(screenDelta);

                StoreYAxisTransform();
            }

            /// <summary>
            /// Pans both axes by the screen movement from the previous point ppt to the current
            /// point cpt, as in a touch drag.
            /// </summary>
            public void Pan(ScreenPoint ppt, ScreenPoint cpt)
            {
                XAxis.Pan(ppt, cpt);
                YAxis.Pan(ppt, cpt);

                StoreXAxisTransform();
                StoreYAxisTransform();
            }

            /// <summary>
            /// A positive delta widens the range and a negative one narrows it, split evenly on
            /// both sides: range 10 to 30 with delta 4 becomes 8 to 32. A shrink larger than the
            /// current span (range 10 to 30, delta -30) is ignored, so minimum never passes
            /// maximum.
            /// </summary>
            public void ZoomX(double delta)
            {
                delta = MathHelper.ToMeasureValue(delta, AppSettings.Unit);

                if (XAxis.ActualMaximum - XAxis.ActualMinimum < -delta)
                    return;

                delta = delta / 2;
                XAxis.Zoom(XAxis.ActualMinimum - delta, XAxis.ActualMaximum + delta);

                StoreXAxisTransform();
            }

            public void ZoomY(double delta)
            {
                delta = MathHelper.ToMeasureValue(delta, AppSettings.Unit);

                if (YAxis.ActualMaximum - YAxis.ActualMinimum < -delta)
                    return;

                delta = delta / 2;
                YAxis.Zoom(YAxis.ActualMinimum - delta, YAxis.ActualMaximum + delta);

                StoreYAxisTransform();
            }

            /// <summary>
            /// A non-zero span under 0.5 base units is widened to 0.5 from minValue, e.g. 3.0 to
            /// 3.2 becomes 3.0 to 3.5; a zero span passes through unchanged. The check runs before
            /// unit conversion.
            /// </summary>
            public void ZoomXTo(double minValue, double maxValue)
            {
                double delta = Math.Abs(maxValue - minValue);
                if (0.0 < delta && delta < 0.5)
                    maxValue = minValue + 0.5;

                MeasureUnit unit = AppSettings.Unit;
                XAxis.Zoom(MathHelper.ToMeasureValue(minValue, unit), MathHelper.ToMeasureValue(maxValue, unit));

                StoreXAxisTransform();
            }

            public void ZoomYTo(double minValue, double maxValue)
            {
                double delta = Math.Abs(maxValue - minValue);
                if (0.0 < delta && delta < 0.5)
                    maxValue = minValue + 0.5;

                MeasureUnit unit = AppSettings.Unit;
                YAxis.Zoom(MathHelper.ToMeasureValue(minValue, unit), MathHelper.ToMeasureValue(maxValue, unit));

                StoreYAxisTransform();
            }

            /// <summary>
            /// Factors and centers go straight to OxyPlot without unit conversion, so the centers
            /// must already be in display units, unlike the other zoom methods.
            /// </summary>
            public void ZoomAt(double zoomFactorX, double zoomFactorY, double xCenter, double yCenter)
            {
                XAxis.ZoomAt(zoomFactorX, xCenter);
                YAxis.ZoomAt(zoomFactorY, yCenter);

                StoreXAxisTransform();
                StoreYAxisTransform();
            }

            /// <summary>
            /// Recomputes the absolute bounds for the current unit and packet offset, then
            /// reapplies the stored visible ranges through ZoomXTo and ZoomYTo, which store them
            /// again.
            /// </summary>
            public void UpdateLimits()
            {
                MeasureUnit unit = AppSettings.Unit;
                XAxis.AbsoluteMinimum = MathHelper.ToMeasureValue(0.0, unit);

                YAxis.AbsoluteMaximum = MathHelper.ToMeasureValue(_axisLimits.YAxisAbsoluteMax, unit);
                YAxis.AbsoluteMinimum = MathHelper.ToMeasureValue(_axisLimits.YAxisAbsoluteMin, unit);

                ZoomXTo(AppSettings.VisualBscanMinX, AppSettings.VisualBscanMaxX);
                ZoomYTo(AppSettings.VisualBscanMinY, AppSettings.VisualBscanMaxY);
            }

            /// <summary>
            /// Converts the display-unit range back to base units; CreateAxis, UpdateLimits,
            /// ApplyCursor, StartZoomWith0 and state restore read these settings.
            /// </summary>
            protected void StoreXAxisTransform()
            {
                MeasureUnit unit = AppSettings.Unit;
                AppSettings.VisualBscanMinX = MathHelper.ToMeasureValueRevert(XAxis.ActualMinimum, unit);
                AppSettings.VisualBscanMaxX = MathHelper.ToMeasureValueRevert(XAxis.ActualMaximum, unit);
            }

            protected void StoreYAxisTransform()
            {
                MeasureUnit unit = AppSettings.Unit;
                AppSettings.VisualBscanMinY = MathHelper.ToMeasureValueRevert(YAxis.ActualMinimum, unit);
                AppSettings.VisualBscanMaxY = MathHelper.ToMeasureValueRevert(YAxis.ActualMaximum, unit);
            }
        }

        /// <summary>
        /// Running minimum and maximum of item thickness; both are 0 after Clear and while no items
        /// have been counted.
        /// </summary>
        internal class MinMaxThickness
        {
            public double MinThickness;
            public double MaxThickness;

            public MinMaxThickness()
            {
                Clear();
            }

            public void Clear()
            {
                MinThickness = 0;
                MaxThickness = 0;
            }

            /// <summary>
            /// Add another point of the Bscan
            /// </summary>
            public void AddPoint(double thickness)
            {
                // Relies on the item already being in CurrentBscan: a count of 1 means this is the
                // first point, so both bounds are seeded from it. Thicknesses 5, 3, 7 give min 3
                // and max 7.
                if (ApplicationCore.CurrentBscan.Items.Count == 1)
                {
                    MinThickness = thickness;
                    MaxThickness = thickness;

                    return;
                }

                if (MinThickness > thickness)
                    MinThickness = thickness;

                if (MaxThickness < thickness)
                    MaxThickness = thickness;
            }

            /// <summary>
            /// Full recompute over all items; with no items the loop does nothing and the previous
            /// values stay.
            /// </summary>
            public void ComputeCurrentBscan()
            {
                Int32 count = ApplicationCore.CurrentBscan.Items.Count;
                for (Int32 k = 0; k < count; k++)
                {
                    MeasureBscanItem item = ApplicationCore.CurrentBscan.Items[k];

                    if (k == 0)
                    {
                        MinThickness = item.Thickness;
                        MaxThickness = item.Thickness;
                    }

                    else
                    {
                        if (MinThickness > item.Thickness)
                            MinThickness = item.Thickness;

                        if (MaxThickness < item.Thickness)
                            MaxThickness = item.Thickness;
                    }
                }
            }
        }

        /// <summary>
        /// The single data series; its X values are item indices and its Y values are thicknesses,
        /// both converted to the display unit.
        /// </summary>
        internal class BscanPlotData
        {
            protected LineSeries DataSeries;

            public bool IsEmpty
            {
                // True before InitializeSeries has run or when there are no points;
                // InitDataSeriesFromBscanData uses it to skip reloading.
                get { return DataSeries == null || DataSeries.Points.Count <= 0; }
            }

            public void InitializeSeries(Dictionary<string, OxyColor> Colors)
            {
                var seriesLineColor = Colors["series"];
                var seriesFillColor = Colors["fill"];
                // AreaSeries derives from LineSeries, so the field holds either; the fill color is
                // only set for the filled type.
                DataSeries = AppSettings.BscanType == PlotType.Filled ? new AreaSeries() : new LineSeries();
                DataSeries.MarkerType = MarkerType.None;
                DataSeries.Color = seriesLineColor;
                DataSeries.StrokeThickness = 1.0;

                if (DataSeries is AreaSeries)
                    ((AreaSeries) DataSeries).Fill = seriesFillColor;
            }

            public void AddSeries(PlotModel model)
            {
                // Inserting at index 0 keeps the data series first in the model's series list when
                // UpdateDataView swaps it.
                if (model != null)
                    model.Series.Insert(0, DataSeries);
            }

            public void RemoveSeries(PlotModel model)
            {
                if (model != null)
                    model.Series.Remove(DataSeries);
            }

            /// <summary>
            /// Clears the entire plot
            /// </summary>
            public void Clear()
            {
                DataSeries.Points.Clear();
            }

            /// <summary>
            /// Add another point of the Bscan
            /// </summary>
            public void AddPoint(double thickness)
            {
                MeasureUnit Unit = AppSettings.Unit;

                // The new point's X is the last index, so the item must already be appended to
                // CurrentBscan: the third item gets X = 2 before conversion.
                Int32 index = ApplicationCore.CurrentBscan.Items.Count - 1;
                
                double indexF = MathHelper.ToMeasureValue(index * 1.0, Unit);
                double valueF = MathHelper.ToMeasureValue(thickness, Unit);

                DataSeries.Points.Add(new DataPoint(indexF, valueF));
            }

            /// <summary>
            /// Rebuilds all points from CurrentBscan, with X = index and Y = thickness.
            /// </summary>
            public void LoadFromBscanData()
            {
                Int32 count = ApplicationCore.CurrentBscan.Items.Count;
                MeasureUnit Unit = AppSettings.Unit;

                DataSeries.Points.Clear();

                for (Int32 index = 0; index < count; index++)
                {
                    MeasureBscanItem item = ApplicationCore.CurrentBscan.Items[index];

                    double indexF = MathHelper.ToMeasureValue(index * 1.0, Unit);
                    double valueF = MathHelper.ToMeasureValue(item.Thickness, Unit);

                    DataSeries.Points.Add(new DataPoint(indexF, valueF));
                }
            }

            /// <summary>
            /// Returns false only when the series kind matches the setting (area for Filled, plain
            /// line for Empty); any other combination asks for a rebuild.
            /// </summary>
            public bool NeedToReinitializeSeries()
            {
                if (AppSettings.BscanType == PlotType.Filled && DataSeries is AreaSeries)
                    return false;

                if (AppSettings.BscanType == PlotType.Empty && !(DataSeries is AreaSeries))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Cursor stored as an item index; CursorValue is the same number as a double in base
        /// units, since each item is one X unit.
        /// </summary>
        internal class BscanCursor
        {
            #region Internal private fields

            int _cursorPosition;
            bool _isCursorSelected;

            protected OxyColor _cursorColor;
            protected OxyColor _selectedCursorColor;

            protected TextAnnotation _cursorLabel;
            protected LineAnnotation CursorAnnotation;

            #endregion

            public int CursorPosition
            {
                get { return _cursorPosition; }
            }

            public double CursorValue
            {
                get { return _cursorPosition * 1.0; }
            }

            /// <summary>
            /// The setter recolors the annotation, so InitializeSeries must have run before it is
            /// used.
            /// </summary>
            public bool IsCursorSelected
            {
                get { return _isCursorSelected; }

                set
                {
                    _isCursorSelected = value;

                    if (_isCursorSelected)
                        CursorAnnotation.Color = _selectedCursorColor;
                    else
                        CursorAnnotation.Color = _cursorColor;
                }
            }

            public void InitializeSeries(Dictionary<string, OxyColor> Colors)
            {
                var cursorColor = Colors["labels"];
                _cursorColor = Colors["cursor-unselected"];
                _selectedCursorColor = Colors["cursor-selected"];

                // The annotation starts at X = 0; its text and alignment are set later by
                // ApplyCursor.
                CursorAnnotation = new LineAnnotation
                {
                    Color = _selectedCursorColor,
                    StrokeThickness = 2.0,
                    LineStyle = LineStyle.Solid,
                    Type = LineAnnotationType.Vertical,
                    TextColor = cursorColor,

                    ClipText = true,
                    TextLinePosition = 0.7,
                    TextOrientation = AnnotationTextOrientation.Horizontal,
                    TextHorizontalAlignment = HorizontalAlignment.Left,
                    X = 0.0,
                    TextPadding = 5,
                };
            }

            public void AddSeries(PlotModel model)
            {
                if (model != null)
                    model.Annotations.Add(CursorAnnotation);
            }

            /// <summary>
            /// Clamps the new index to the items present before moving the annotation.
            /// </summary>
            public void SetCursorPosition(int pos)
            {
                _cursorPosition = pos;

                FixCursorPosition();
                ApplyCursor();
            }

            /// <summary>
            /// Fix value of the cursor position according to the number of Bscans
            /// </summary>
            public void FixCursorPosition()
            {
                // With no B-scan the count is 0 and the cursor goes to 0; otherwise it is held in
                // 0 to count-1, e.g. count 5 turns 7 into 4 and -2 into 0.
                int count = ApplicationCore.CurrentBscan?.Items.Count ?? 0;

                if (count == 0 || _cursorPosition < 0)
                    _cursorPosition = 0;
                else if (_cursorPosition >= count)
                {
                    _cursorPosition = count - 1;
                }
            }

            public void Update()
            {
                FixCursorPosition();
                ApplyCursor();
            }

            /// <summary>
            /// x must be in base units; a cursor at index 4 is hit for x from 3.9 to 4.1.
            /// </summary>
            public bool HitCursor(double x)
            {
                double diff = 0.1;
                if ((CursorValue - diff <= x) && (x <= CursorValue + diff))
                    return true;

                return false;
            }

            public void PanCursor(double delta)
            {
                // The delta is rounded to whole items; Math.Round rounds halves to even, so 2.6
                // gives +3 and 2.5 gives +2.
                int newIndex = (_cursorPosition + (int) Math.Round(delta / 1.0));  
                SetCursorPosition(newIndex);
            }

            public void PanCursorIndex(int delta)
            {
                int newIndex = _cursorPosition + delta;
                SetCursorPosition(newIndex);
            }

            public void PanCursorAt(double value)
            {
                // Moves the cursor to the nearest index of an absolute X value in base units,
                // clamped by SetCursorPosition.
                SetCursorPosition((int) Math.Round(value / 1.0));
            }

            /// <summary>
            /// Places the line in display units and labels it with the formatted value. The label
            /// sits left of the line until the cursor passes two thirds of the stored visible X
            /// range, then flips right so it stays in view: for a range of 0 to 30 it flips at 20.
            /// </summary>
            public void ApplyCursor()
            {
                MeasureUnit unit = AppSettings.Unit;

                double cursorValue = MathHelper.ToMeasureValue(this.CursorValue, unit);
                double labelFlipX = (AppSettings.VisualBscanMinX + 2*AppSettings.VisualBscanMaxX)/3.0;

                CursorAnnotation.X = cursorValue;
                CursorAnnotation.Text = MathHelper.FormatMeasureValueAuto(this.CursorValue, AppSettings.Unit);
                CursorAnnotation.TextHorizontalAlignment = this.CursorValue < labelFlipX ? HorizontalAlignment.Left : HorizontalAlignment.Right;
            }

            #region Constructor

            public BscanCursor()
            {
            }

            #endregion
        }

        #endregion

        #region Save/Restore

        /// <summary>
        /// Android saved state for the view: the base state, then the cursor index as an int and
        /// the selection as one byte; the parcel constructor reads them back in the same order.
        /// </summary>
        internal class BscanPlotSavedState : Preference.BaseSavedState
        {
            public Int32 Cursor { get; set; }
            public Boolean IsCursorSelected { get; set; }

            public BscanPlotSavedState(IParcelable superState) : base(superState)
            {
            }

            BscanPlotSavedState(Parcel parcel) : base(parcel)
            {
                Cursor = parcel.ReadInt();
                // ReadByte returns a signed byte; any non-zero value is read as selected.
                IsCursorSelected = Convert.ToBoolean((Int32) parcel.ReadByte());
            }

            public override void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
            {
                base.WriteToParcel(dest, flags);

                dest.WriteInt(Cursor);
                dest.WriteByte(Convert.ToSByte(IsCursorSelected));
            }

            public class BscanPlotSavedStateCreator : Java.Lang.Object, IParcelableCreator
            {
                public Java.Lang.Object CreateFromParcel(Parcel source)
                {
                    return new BscanPlotSavedState(source);
                }

                public Java.Lang.Object[] NewArray(int size)
                {
                    return new BscanPlotSavedState[size];
                }
            }

            /// <summary>
            /// ExportField publishes this method as the static CREATOR field Android looks up to
            /// rebuild the state from a parcel.
            /// </summary>
            [ExportField("CREATOR")]
            public static BscanPlotSavedStateCreator InitializeCreator()
            {
                return new BscanPlotSavedStateCreator();
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Helpers created together in Initialize; _axisLimits is shared with _axis, so changing
        /// PacketOffset changes the Y bounds BscanAxis computes.
        /// </summary>
        AxisLimits _axisLimits;
        BscanAxis _axis;
        BscanPlotData _data;
        BscanCursor _cursor;
        MinMaxThickness _MinMax;

        // Main plot colors
        protected Dictionary<String, OxyColor> Colors;

        #endregion

        #region Constructors

        public BscanPlotView(Context context) : base(context)
        {
            Initialize();
        }

        public BscanPlotView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public BscanPlotView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        /// <summary>
        /// Only the cursor is saved here; the zoom ranges already live in AppSettings.
        /// </summary>
        protected override IParcelable OnSaveInstanceState()
        {
            IParcelable superState = base.OnSaveInstanceState();
            return new BscanPlotSavedState(superState)
            {
                Cursor = _cursor.CursorPosition,
                IsCursorSelected = _cursor.IsCursorSelected
            };
        }

        /// <summary>
        /// The cursor is clamped against the CurrentBscan present at restore time; the zoom comes
        /// back from AppSettings, and the series is reloaded only if it is empty.
        /// </summary>
        protected override void OnRestoreInstanceState(IParcelable state)
        {
            var savedState = state as BscanPlotSavedState;
            if (savedState != null)
            {
                base.OnRestoreInstanceState(savedState.SuperState);

                _cursor.SetCursorPosition(savedState.Cursor);
                _cursor.IsCursorSelected = savedState.IsCursorSelected;

                // Restore Zoom factor
                Zoom(AppSettings.VisualBscanMinX, AppSettings.VisualBscanMaxX, AppSettings.VisualBscanMinY, AppSettings.VisualBscanMaxY);
                InitDataSeriesFromBscanData();
            }
            else
                base.OnRestoreInstanceState(state);
        }

        #endregion

        #region Public methods

        public double CursorValue
        {
            get { return _cursor.CursorValue; }
        }

        public double MinThickness
        {
            get { return _MinMax.MinThickness; }
        }

        public double MaxThickness
        {
            get { return _MinMax.MaxThickness; }
        }

        /// <summary>
        /// updateData true makes OxyPlot re-read series points; pan, zoom and cursor moves pass
        /// false because only axes or annotations change.
        /// </summary>
        public void Refresh(bool updateData = true)
        {
            InvalidatePlot(updateData);
        }

        public void SetVectorOffset(int packetOffset)
        {
            // Only a changed offset triggers the full limit update and data reload.
            if (Math.Abs(_axisLimits.PacketOffset - packetOffset) > float.Epsilon)
            {
                _axisLimits.PacketOffset = packetOffset;
                UpdateLimits();
            }
        }

        /// <summary>
        /// Order matters: new bounds, then the series and min/max are cleared without dropping
        /// CurrentBscan, because InitDataSeriesFromBscanData skips a series that still has points,
        /// then reload, cursor clamp and redraw.
        /// </summary>
        public void UpdateLimits()
        {
            _axis.UpdateLimits();
            ClearData(false);
            InitDataSeriesFromBscanData();
            _cursor.Update();
            Refresh();
        }

        /// <summary>
        /// force true also discards the shared CurrentBscan; either way the series and min/max are
        /// emptied and the cursor goes to 0. No redraw is done here.
        /// </summary>
        public void ClearData(bool force = true)
        {
            if (force)
                ApplicationCore.CurrentBscan = null;

            _data.Clear();
            _MinMax.Clear();
            _cursor.SetCursorPosition(0);
        }

        /// <summary>
        /// The item must be added to CurrentBscan before the series and min/max are updated, since
        /// both read Items.Count; the cursor then moves to the new last item. No redraw is done
        /// here.
        /// </summary>
        public void AddItem(MeasureBscanItem item)
        {
            if (ApplicationCore.CurrentBscan == null)
                ApplicationCore.CurrentBscan = new MeasureBscan();

            ApplicationCore.CurrentBscan.Items.Add(item);
            _data.AddPoint(item.Thickness);

            _MinMax.AddPoint(item.Thickness);

            _cursor.SetCursorPosition(ApplicationCore.CurrentBscan.Items.Count - 1);
        }

        /// <summary>
        /// Returns null when there is no B-scan or the index is outside 0 to count-1.
        /// </summary>
        public MeasureBscanItem GetItem(int cursor)
        {
            if (ApplicationCore.CurrentBscan == null)
                return null;

            Int32 count = ApplicationCore.CurrentBscan.Items.Count;
            if (cursor < 0 || cursor >= count)
                return null;

            return ApplicationCore.CurrentBscan.Items[cursor];
        }

        public MeasureBscanItem GetCurrentItem()
        {
            return GetItem(_cursor.CursorPosition);
        }

        /// <summary>
        /// Loads data from Global CurrentBscan
        /// </summary>
        public void InitDataSeriesFromBscanData()
        {
            // Loading happens only into an empty series and only when there are items, so repeated
            // calls add no duplicate points.
            if (!_data.IsEmpty)
                return;

            if (ApplicationCore.CurrentBscan == null || ApplicationCore.CurrentBscan.Items.Count <= 0)
                return;

            _data.LoadFromBscanData();
            _MinMax.ComputeCurrentBscan();
            Refresh();
        }

        /// <summary>
        /// Changes Bscan view attributes from App. settings
        /// </summary>
        public void UpdateDataView()
        {
            // The series is rebuilt only when the plot type setting changed; the new series starts
            // empty, so InitDataSeriesFromBscanData reloads it and recomputes min/max.
            if (_data.NeedToReinitializeSeries())
            {
                _data.RemoveSeries(Model);
                _data.InitializeSeries(Colors);
                _data.AddSeries(Model);
                InitDataSeriesFromBscanData();
            }
        }

        public void ResetZoom()
        {
            // X spans 0 to the item count and Y the padded thickness range: 50 items with
            // thickness 2.0 to 4.0 give X 0 to 50 and Y 1.8 to 4.4. With no items Y becomes 0 to
            // 0, which ZoomYTo passes on unchanged.
            int count = ApplicationCore.CurrentBscan?.Items.Count ?? 0;
            double minX = 0;
            double maxX = count * 1.0;

            double minY = RESET_Y_MIN_COEF * _MinMax.MinThickness;
            double maxY = RESET_Y_MAX_COEF * _MinMax.MaxThickness;

            Zoom(minX, maxX, minY, maxY);
        }

        /// <summary>
        /// Temporarily shift the whole plot view in order to see also the points with zero
        /// </summary>
        public void StartZoomWith0()
        {
            // Keeps the current spans but moves both ranges to start at 0: X 20 to 50 becomes 0 to
            // 30.
            double spanX = AppSettings.VisualBscanMaxX - AppSettings.VisualBscanMinX;
            double spanY = AppSettings.VisualBscanMaxY - AppSettings.VisualBscanMinY;

            Zoom(0, spanX, 0, spanY);
        }

        /// <summary>
        /// Pans (moves) a Bscan plot view in X axis amount
        /// </summary>
        public void PanX(double valueDelta)
        {
            // valueDelta is in base units; the stored X range is updated inside BscanAxis.
            _axis.PanX(valueDelta); 

            Refresh(false);
        }

        /// <summary>
        /// Pans (moves) a Bscan plot view in Y axis amount
        /// </summary>
        public void PanY(double valueDelta)
        {
            _axis.PanY(valueDelta);

            _cursor.Update();
            Refresh(false);
        }

        public void Pan(ScreenPoint ppt, ScreenPoint cpt)
        {
            _axis.Pan(ppt, cpt);

            _cursor.Update();
            Refresh(false);
        }

        /// <summary>
        /// Each delta widens (positive) or narrows (negative) its range by that amount in base
        /// units, split over both ends.
        /// </summary>
        public void Zoom(double deltaX, double deltaY)
        {
            _axis.ZoomX(deltaX);
            _axis.ZoomY(deltaY);

            _cursor.Update();
            Refresh(false);
        }

        public void ZoomAt(double zoomFactorX, double zoomFactorY, double xCenter, double yCenter)
        {
            _axis.ZoomAt(zoomFactorX, zoomFactorY, xCenter, yCenter);

            _cursor.Update();
            Refresh(false);
        }

        /// <summary>
        /// Zooms a view in X and Y axes to a new values
        /// </summary>
        public void Zoom(double minXValue, double maxXValue, double minYValue, double maxYValue)
        {
            // Values are in base units; each axis stores its result back in AppSettings.
            _axis.ZoomXTo(minXValue, maxXValue);
            _axis.ZoomYTo(minYValue, maxYValue);

            _cursor.Update();
            Refresh(false);
        }

        public void IncreaseViewAreaIfNeeded()
        {
            // check X
            int count = ApplicationCore.CurrentBscan?.Items.Count ?? 0;
            // If the item count passes the visible X maximum in base units, the view pans one item
            // forward: visible 0 to 40 with 41 items becomes 1 to 41.
            if (count * 1.0 > MathHelper.ToMeasureValueRevert(_axis.XAxis.ActualMaximum, AppSettings.Unit))
                PanX(1.0);

            // check Y
            double minY = RESET_Y_MIN_COEF * _MinMax.MinThickness; 
            double maxY = RESET_Y_MAX_COEF * _MinMax.MaxThickness;

            // Y is refitted to the padded thickness range on every call, not only when new data
            // falls outside it.
            _axis.ZoomYTo(minY, maxY);

            _cursor.Update();
            // Redraws with a data update, so points added by AddItem become visible.
            Refresh();
        }

        public void SelectCursor(bool toSelect)
        {
            // Selection only recolors the cursor line; its position does not change.
            _cursor.IsCursorSelected = toSelect;
            Refresh(false);
        }

        public bool FindCursor(double x)
        {
            // x must be in base units, the same scale as CursorValue.
            return _cursor.HitCursor(x);
        }

        public void PanCursor(double delta)
        {
            _cursor.PanCursor(delta);
            Refresh(false);
        }

        public void PanCursorIndex(int delta)
        {
            _cursor.PanCursorIndex(delta);
            Refresh(false);
        }

        public void PanCursorAt(double value)
        {
            _cursor.PanCursorAt(value);
            Refresh(false);
        }

        public DataPoint InverseTransform(double x, double y)
        {
            // Converts a screen position to a data point in display units using both axes.
            return _axis.XAxis.InverseTransform(x, y, _axis.YAxis);
        }

        #endregion

        #region Protected virtual methods

        protected void Initialize()
        {
            // Colors must exist before the helpers are created, because each helper reads its
            // entries while building its plot elements.
            Colors = GeneratePlotColors();

            _axisLimits = new AxisLimits();
            _axis = new BscanAxis(_axisLimits);
            _data = new BscanPlotData();
            _cursor = new BscanCursor();
            _MinMax = new MinMaxThickness();

            var model = new PlotModel
            {
                PlotAreaBorderColor = OxyColors.Transparent,
                PlotAreaBackground = OxyColors.Transparent,
            };
            // Each helper builds its elements before adding them to the model; adding first would
            // put null axes, series or annotation into it.
            _axis.CreateAxis(Colors);
            _axis.AddAxis(model);
            _data.InitializeSeries(Colors);
            _data.AddSeries(model);
            _cursor.InitializeSeries(Colors);
            _cursor.AddSeries(model);

            // Increase side margins
            OxyThickness margins = model.PlotMargins;
            OxyThickness padding = model.Padding;
            // Widens the side plot margins by 4 and the right padding by 6 beyond the model's
            // defaults.
            model.PlotMargins = new OxyThickness(margins.Right + 4, margins.Top, margins.Right + 4, margins.Bottom);
            model.Padding = new OxyThickness(padding.Left, padding.Top, padding.Right + 6, padding.Bottom);

            Model = model;
        }

        /// <summary>
        /// Reads ARGB colors from Android resources; the keys are the ones looked up by CreateAxis
        /// and both InitializeSeries methods, and a missing key there throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<String,OxyColor> GeneratePlotColors()
        {
            var colors = new Dictionary<String, OxyColor>();

            colors.Add("axis", OxyColor.FromUInt32((uint)ContextCompat.GetColor(Context, Resource.Color.plot_axis)));
            colors.Add("series", OxyColor.FromUInt32((uint)ContextCompat.GetColor(Context, Resource.Color.plot_series)));
            colors.Add("fill", OxyColor.FromUInt32((uint)ContextCompat.GetColor(Context, Resource.Color.plot_fill)));
            colors.Add("cursor-selected", OxyColor.FromUInt32((uint)ContextCompat.GetColor(Context, Resource.Color.plot_cursor_selected)));
            colors.Add("cursor-unselected", OxyColor.FromUInt32((uint)ContextCompat.GetColor(Context, Resource.Color.plot_cursor_unselected)));
            colors.Add("labels", OxyColor.FromUInt32((uint)ContextCompat.GetColor(Context, Resource.Color.plot_label)));

            return colors;
        }

        #endregion
    }
}
