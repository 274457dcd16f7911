/*
 * Hosts an OxyPlot chart in an Android view that draws one data trace, two adjustable horizontal
 * strobes, a set of point markers and text annotations for the strobe ranges and a result value.
 * Every public method forwards to one of the nested helpers (axis, vector, strobe, marker,
 * description) and then calls InvalidatePlot through Refresh. The axis and both strobes share one
 * AxisLimits instance, so all of them use the same absolute X range. Strobe positions and
 * amplitudes live in AppSettings: the property setters write them back and the annotations read
 * them straight from there. SetData and SetMarkers only fill series points, so a Refresh has to
 * follow for the change to appear.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;

using AndroidX.Preference;
using AndroidX.Core.Content;

using Java.Interop;

using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using OxyPlot.Xamarin.Android;

using A1207AndroidApp.Utils;
using PlotType = A1207AndroidApp.Utils.PlotType;

namespace A1207AndroidApp.Controls
{
    public class AscanPlotView : PlotView
    {
        #region Fields

        /// <summary>
        /// One instance is created in Initialize and handed to the axis and to both strobes, so
        /// each of them reads the same absolute X limits and packet offset.
        /// </summary>
        private AxisLimits _axisLimits;
        private AscanAxis _axis;
        private AscanVector _vector;
        private AscanStrobeOne _strobe1;
        private AscanStrobeTwo _strobe2;
        private AscanMarker _marker;
        private AscanStrobeOneDescription _anno1;
        private AscanStrobeTwoDescription _anno2;
        private AscanResultDescription _amp;

        /// <summary>
        /// Built once in Initialize and passed to every helper, which looks colors up by fixed
        /// keys; a missing key throws KeyNotFoundException during initialization.
        /// </summary>
        protected Dictionary<string, OxyColor> Colors;

        /// <summary>
        /// Bounds in settings units that ResetAutoZoom zooms the X axis to; both start at 0, so
        /// callers assign them before ResetAutoZoom is used.
        /// </summary>
        public double AutoZoomLeft = 0, AutoZoomRight = 0;

        #endregion

        #region ctor

        /// <summary>
        /// Parcelable view state that carries only the strobe selection and visibility flags;
        /// positions and amplitudes are taken from AppSettings on restore instead.
        /// </summary>
        internal class AscanPlotSavedState : Preference.BaseSavedState
        {
            public bool IsStrobe1Selected { get; set; }
            public bool IsStrobe2Selected { get; set; }
            public bool Strobe1Visible { get; set; }
            public bool Strobe2Visible { get; set; }

            public AscanPlotSavedState(IParcelable superState) : base(superState)
            {
            }

            /// <summary>
            /// Reads the four flags in the order WriteToParcel writes them; changing one order
            /// without the other swaps the flags on restore.
            /// </summary>
            private AscanPlotSavedState(Parcel parcel) : base(parcel)
            {
                bool[] values = new bool[4];
                parcel.ReadBooleanArray(values);
                IsStrobe1Selected = values[0];
                IsStrobe2Selected = values[1];
                Strobe1Visible = values[2];
                Strobe2Visible = values[3];
            }

            /// <summary>
            /// The base state goes first so the base parcel constructor can read it back before the
            /// boolean array.
            /// </summary>
            public override void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
            {
                base.WriteToParcel(dest, flags);
                dest.WriteBooleanArray(new bool[]
                {
                    IsStrobe1Selected,
                    IsStrobe2Selected,
                    Strobe1Visible,
                    Strobe2Visible
                });
            }

            /// <summary>
            /// Android finds the creator through a static CREATOR field; ExportField publishes the
            /// returned creator under that name so a parcel can be turned back into this type.
            /// </summary>
            [ExportField("CREATOR")]
            public static AscanPlotSavedStateCreator InitializeCreator()
            {
                return new AscanPlotSavedStateCreator();
            }

            public class AscanPlotSavedStateCreator : Java.Lang.Object, Android.OS.IParcelableCreator
            {
                public Java.Lang.Object CreateFromParcel(Parcel source)
                {
                    return new AscanPlotSavedState(source);
                }

                public Java.Lang.Object[] NewArray(int size)
                {
                    return new AscanPlotSavedState[size];
                }

            }
        }

        public AscanPlotView(Context context) : base(context)
        {
            Initialize();
        }

        public AscanPlotView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public AscanPlotView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        /// <summary>
        /// Captures the selection and visibility of both strobes on top of the base view state.
        /// </summary>
        protected override IParcelable OnSaveInstanceState()
        {
            IParcelable superState = base.OnSaveInstanceState();
            AscanPlotSavedState savedState = new AscanPlotSavedState(superState);
            savedState.IsStrobe1Selected = _strobe1.IsStrobeSelected;
            savedState.IsStrobe2Selected = _strobe2.IsStrobeSelected;
            savedState.Strobe1Visible = _strobe1.StrobeVisible;
            savedState.Strobe2Visible = _strobe2.StrobeVisible;
            return savedState;
        }

        /// <summary>
        /// States that are not ours are passed to the base unchanged; for our own state the base
        /// gets the inner SuperState it originally produced.
        /// </summary>
        protected override void OnRestoreInstanceState(IParcelable state)
        {
            if (state is AscanPlotSavedState savedState)
            {
                base.OnRestoreInstanceState(savedState.SuperState);

                // The setters clamp each value and write it back to AppSettings; StrobeMin runs
                // before StrobeMax, so the min is checked against the max read during
                // initialization.
                _strobe1.StrobeValue = AppSettings.AscanStrobe1Amplitude;
                _strobe1.StrobeMin = AppSettings.AscanStrobe1Min;
                _strobe1.StrobeMax = AppSettings.AscanStrobe1Max;
                _strobe1.StrobeVisible = savedState.Strobe1Visible;
                _strobe1.IsStrobeSelected = savedState.IsStrobe1Selected;
                _anno1.SetVisibilityAndSelection(savedState.Strobe1Visible, savedState.IsStrobe1Selected);

                _strobe2.StrobeValue = AppSettings.AscanStrobe2Amplitude;
                _strobe2.StrobeMin = AppSettings.AscanStrobe2Min;
                _strobe2.StrobeMax = AppSettings.AscanStrobe2Max;
                _strobe2.StrobeVisible = savedState.Strobe2Visible;
                _strobe2.IsStrobeSelected = savedState.IsStrobe2Selected;
                _anno2.SetVisibilityAndSelection(savedState.Strobe2Visible, savedState.IsStrobe2Selected);

                // Restores the visible X window from settings, then redraws without re-evaluating
                // series data.
                _axis.ZoomXTo(AppSettings.VisualAscanMin, AppSettings.VisualAscanMax);
                Refresh(updateData: false);
            }
            else
            {
                base.OnRestoreInstanceState(state);
            }
        }

        #endregion

        #region API

        /// <summary>
        /// Both values are in axis units, that is, after the ToMeasureValue conversion, not in the
        /// raw units kept in settings.
        /// </summary>
        public double ActualMinimumX => _axis.XAxis.ActualMinimum;

        public double ActualMaximumX => _axis.XAxis.ActualMaximum;

        public bool IsStrobe1Selected => _strobe1.IsStrobeSelected;

        public bool IsStrobe2Selected => _strobe2.IsStrobeSelected;

        /// <summary>
        /// With updateData false OxyPlot only re-renders; true also makes the model re-read series
        /// points, which is needed after their Points lists change.
        /// </summary>
        public void Refresh(bool updateData = true)
        {
            this.InvalidatePlot(updateData);
        }

        /// <summary>
        /// Ignores changes of at most float.Epsilon; a real change recomputes axis limits,
        /// reapplies both strobes and redraws.
        /// </summary>
        public void SetVectorOffset(int packetOffset)
        {
            if (Math.Abs(_axisLimits.PacketOffset - packetOffset) > float.Epsilon)
            {
                _axisLimits.PacketOffset = packetOffset;
                UpdateLimits();
            }
        }

        /// <summary>
        /// Replaces the trace points but does not redraw; a Refresh(updateData: true) must follow
        /// for the new points to show.
        /// </summary>
        public void SetData(IList<DataPoint> values)
        {
            _vector.SetVectorData(values);
            _vector.ApplyVector();
        }

        /// <summary>
        /// The first marker's Y also becomes the result annotation; an empty list clears that text.
        /// Nothing is redrawn here.
        /// </summary>
        public void SetMarkers(List<DataPoint> values)
        {
            _marker.SetMarkerData(values);
            _marker.ApplyMarkers();
            _amp.SetResult(values);
        }

        /// <summary>
        /// Strobes are reapplied after the axis because ApplyStrobe converts their positions with
        /// the current unit setting.
        /// </summary>
        public void UpdateLimits()
        {
            _axis.UpdateLimits();
            _strobe1.ApplyStrobe();
            _strobe2.ApplyStrobe();
            Refresh(updateData: false);
        }

        /// <summary>
        /// Rebuilds the trace only when the configured plot type no longer matches the series
        /// class; the new series goes back at index 0 and gets the stored points again.
        /// </summary>
        public void UpdateDataView()
        {
            if (_vector.NeedToReinitializeSeries())
            {
                _vector.RemoveSeries(Model);
                _vector.InitializeSeries(Colors);
                _vector.AddSeries(Model);
                _vector.ApplyVector();
                Refresh(updateData: true);
            }
        }

        /// <summary>
        /// Zooms both axes out to their absolute limits.
        /// </summary>
        public void ResetZoom()
        {
            _axis.Reset();
            Refresh(updateData: false);
        }

        /// <summary>
        /// Zooms X to the AutoZoomLeft and AutoZoomRight bounds, converted from settings units.
        /// </summary>
        public void ResetAutoZoom()
        {
            _axis.ZoomXTo(AutoZoomLeft, AutoZoomRight);
            Refresh(updateData: false);
        }

        public void PanX(double valueDelta)
        {
            _axis.PanX(valueDelta);
            Refresh(updateData: false);
        }

        public void PanY(double valueDelta)
        {
            _axis.PanY(valueDelta);
            Refresh(updateData: false);
        }

        public void Pan(ScreenPoint ppt, ScreenPoint cpt)
        {
            _axis.Pan(ppt, cpt);
            Refresh(updateData: false);
        }

        /// <summary>
        /// Positive deltas widen each axis by half the delta per side, negative ones narrow it;
        /// this path redraws with updateData true, unlike the other pan and zoom calls.
        /// </summary>
        public void Zoom(double valueDeltaX, double valueDeltaY)
        {
            _axis.ZoomX(valueDeltaX);
            _axis.ZoomY(valueDeltaY);
            Refresh(updateData: true);
        }

        /// <summary>
        /// Factors and centers go straight to OxyPlot's Axis.ZoomAt for each axis; centers are in
        /// data coordinates.
        /// </summary>
        public void ZoomAt(double zoomFactorX, double zoomFactorY, double xCenter, double yCenter)
        {
            _axis.ZoomAt(zoomFactorX, zoomFactorY, xCenter, yCenter);
            Refresh(updateData: false);
        }

        /// <summary>
        /// ZoomStrobe returns false when the strobe is not selected, and nothing is reapplied or
        /// redrawn in that case; the strobe methods below follow the same pattern.
        /// </summary>
        public void ZoomStrobe1(double maxValueDelta)
        {
            if(_strobe1.ZoomStrobe(maxValueDelta))
            {
                _strobe1.ApplyStrobe();
                Refresh(updateData: false);
            }
        }

        public void ZoomStrobe2(double maxValueDelta)
        {
            if (_strobe2.ZoomStrobe(maxValueDelta))
            {
                _strobe2.ApplyStrobe();
                Refresh(updateData: false);
            }
        }

        /// <summary>
        /// Sets both ends of a selected strobe in settings units; the setters clamp them to the
        /// absolute range and keep min at or below max.
        /// </summary>
        public void ZoomStrobe1(double minValue, double maxValue)
        {
            if (_strobe1.ZoomStrobe(minValue, maxValue))
            {
                _strobe1.ApplyStrobe();
                Refresh(updateData: false);
            }
        }

        public void ZoomStrobe2(double minValue, double maxValue)
        {
            if (_strobe2.ZoomStrobe(minValue, maxValue))
            {
                _strobe2.ApplyStrobe();
                Refresh(updateData: false);
            }
        }

        /// <summary>
        /// Scales a selected strobe about its center; factors above 1 widen it and factors below 1
        /// narrow it.
        /// </summary>
        public void ZoomStrobe1At(double zoomFactor)
        {
            if (_strobe1.ZoomStrobeAt(zoomFactor))
            {
                _strobe1.ApplyStrobe();
                Refresh(updateData: false);
            }
        }

        public void ZoomStrobe2At(double zoomFactor)
        {
            if (_strobe2.ZoomStrobeAt(zoomFactor))
            {
                _strobe2.ApplyStrobe();
                Refresh(updateData: false);
            }
        }

        /// <summary>
        /// deltaX moves the strobe horizontally in settings units and deltaY moves its drawn
        /// amplitude.
        /// </summary>
        public void PanStrobe1(double deltaX, double deltaY)
        {
            if (_strobe1.PanStrobe(deltaX, deltaY))
            {
                _strobe1.ApplyStrobe();
                Refresh(updateData: false);
            }
        }

        public void PanStrobe2(double deltaX, double deltaY)
        {
            if (_strobe2.PanStrobe(deltaX, deltaY))
            {
                _strobe2.ApplyStrobe();
                Refresh(updateData: false);
            }
        }

        /// <summary>
        /// Centers a selected strobe on xCenter while keeping its width, and sets its amplitude to
        /// yValue.
        /// </summary>
        public void PanStrobe1At(double xCenter, double yValue)
        {
            if (_strobe1.PanStrobeAt(xCenter, yValue))
            {
                _strobe1.ApplyStrobe();
                Refresh(updateData: false);
            }
        }

        public void PanStrobe2At(double xCenter, double yValue)
        {
            if (_strobe2.PanStrobeAt(xCenter, yValue))
            {
                _strobe2.ApplyStrobe();
                Refresh(updateData: false);
            }
        }

        /// <summary>
        /// Converts a screen point to data coordinates with the current X and Y axis transforms,
        /// for example to hit-test a touch.
        /// </summary>
        public DataPoint InverseTransform(double x, double y)
        {
            return _axis.XAxis.InverseTransform(x, y, _axis.YAxis);
        }

        /// <summary>
        /// Applies the visibility rule for the current mode, then matches the description text
        /// color to the result.
        /// </summary>
        public void EnsureStrobe1()
        {
            _strobe1.EnsureStrobe();
            _anno1.SetVisibilityAndSelection(_strobe1.StrobeVisible, _strobe1.IsStrobeSelected);
            Refresh(updateData: false);
        }

        public void EnsureStrobe2()
        {
            _strobe2.EnsureStrobe();
            _anno2.SetVisibilityAndSelection(_strobe2.StrobeVisible, _strobe2.IsStrobeSelected);
            Refresh(updateData: false);
        }

        /// <summary>
        /// Selecting a hidden strobe also makes it visible; the description is updated to match.
        /// </summary>
        public void SelectStrobe1(bool toSelect)
        {
            _strobe1.SelectStrobe(toSelect);
            _anno1.SetVisibilityAndSelection(_strobe1.StrobeVisible, _strobe1.IsStrobeSelected);
            Refresh(updateData: false);
        }

        public void SelectStrobe2(bool toSelect)
        {
            _strobe2.SelectStrobe(toSelect);
            _anno2.SetVisibilityAndSelection(_strobe2.StrobeVisible, _strobe2.IsStrobeSelected);
            Refresh(updateData: false);
        }

        /// <summary>
        /// Hit test against strobe 1 in the units it stores; see HitStrobe for the tolerances.
        /// </summary>
        public bool FindStrobe1(double x, double y)
        {
            return _strobe1.HitStrobe(x, y);
        }

        public bool FindStrobe2(double x, double y)
        {
            return _strobe2.HitStrobe(x, y);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Every constructor ends up here. Helpers are created before the model because
        /// InitializeSeries reads colors and settings, and Model is assigned last, once it is fully
        /// built.
        /// </summary>
        protected void Initialize()
        {
            Colors = GeneratePlotColors();
            _axisLimits = new AxisLimits();
            _axis = new AscanAxis(_axisLimits);
            _vector = new AscanVector();
            _strobe1 = new AscanStrobeOne(_axisLimits);
            _strobe2 = new AscanStrobeTwo(_axisLimits);
            _marker = new AscanMarker();
            _anno1 = new AscanStrobeOneDescription();
            _anno2 = new AscanStrobeTwoDescription();
            _amp = new AscanResultDescription();

            // Transparent border and background let the view background show through the plot
            // area.
            var plot = new PlotModel();
            plot.PlotAreaBorderColor = OxyColors.Transparent;
            plot.PlotAreaBackground = OxyColors.Transparent;

            _axis.CreateAxis(Colors);
            _axis.AddAxis(plot);

            // The trace is inserted at index 0 and the rest are appended, so the trace is drawn
            // first and lies beneath markers and strobes.
            _vector.InitializeSeries(Colors);
            _vector.AddSeries(plot);

            _marker.InitializeSeries(Colors);
            _marker.AddSeries(plot);

            _strobe1.InitializeSeries(Colors);
            _strobe1.AddSeries(plot);

            _strobe2.InitializeSeries(Colors);
            _strobe2.AddSeries(plot);

            // All three annotations use half of the same dimension resource as their font size.
            _anno1.InitializeAnnotation(Colors, Resources.GetDimension(Resource.Dimension.ThousandthSizeMedium) / 2);
            _anno1.AddAnnotation(plot);
            _anno2.InitializeAnnotation(Colors, Resources.GetDimension(Resource.Dimension.ThousandthSizeMedium) / 2);
            _anno2.AddAnnotation(plot);
            _amp.InitializeAnnotation(Colors, Resources.GetDimension(Resource.Dimension.ThousandthSizeMedium) / 2);
            _amp.AddAnnotation(plot);

            // Both the left and the right plot margin are derived from the current right margin
            // plus 4, and padding is 2 at top and bottom with 6 more on the right.
            OxyThickness margins = plot.PlotMargins;
            OxyThickness padding = plot.Padding;
            plot.PlotMargins = new OxyThickness(margins.Right + 4, margins.Top, margins.Right + 4, margins.Bottom);
            plot.Padding = new OxyThickness(padding.Left, 2, padding.Right + 6, 2);
            Model = plot;
        }

        /// <summary>
        /// ContextCompat.GetColor returns a packed ARGB int; casting it to uint keeps the bits,
        /// which is the layout OxyColor.FromUInt32 expects.
        /// </summary>
        protected Dictionary<string, OxyColor> GeneratePlotColors()
        {
            var colors = new Dictionary<string, OxyColor>();
            colors.Add("axis", OxyColor.FromUInt32((uint)ContextCompat.GetColor(Context, Resource.Color.colorAxis)));
            colors.Add("series", OxyColor.FromUInt32((uint)ContextCompat.GetColor(Context, Resource.Color.colorSeries)));
            colors.Add("markers", OxyColor.FromUInt32((uint)ContextCompat.GetColor(Context, Resource.Color.colorMarkers)));
            colors.Add("labels", OxyColor.FromUInt32((uint)ContextCompat.GetColor(Context, Resource.Color.colorLabels)));
            colors.Add("strobe-selected", OxyColor.FromUInt32((uint)ContextCompat.GetColor(Context, Resource.Color.colorStrobeSelected)));
            colors.Add("strobe-unselected", OxyColor.FromUInt32((uint)ContextCompat.GetColor(Context, Resource.Color.colorStrobeUnselected)));
            return colors;
        }

        #endregion

        /// <summary>
        /// Absolute X range in settings units, read live so changes to VisualAscanMax take effect
        /// at the next UpdateLimits or strobe clamp.
        /// </summary>
        internal class AxisLimits
        {
            public double PacketOffset { get; set; }

            public double XAxisAbsoluteMin { get { return 0; } }

            /// <summary>
            /// Follows the VisualAscanMax setting, so the absolute maximum equals the initial
            /// visible maximum.
            /// </summary>
            public double XAxisAbsoluteMax { get { return AppSettings.VisualAscanMax; } }
        }

        /// <summary>
        /// Owns the two axes and converts settings values into axis units before each X zoom or
        /// pan.
        /// </summary>
        internal class AscanAxis
        {
            #region Fields

            protected AxisLimits _axisLimits;

            #endregion

            public LinearAxis XAxis { get; set; }

            public AscanAmplitudeAxis YAxis { get; set; }

            public AscanAxis(AxisLimits axisLimits)
            {
                _axisLimits = axisLimits;
            }

            /// <summary>
            /// The X axis is built with absolute and visible bounds converted by the current unit;
            /// those bounds are fixed here and change only through UpdateLimits and the zoom
            /// methods.
            /// </summary>
            public void CreateAxis(Dictionary<string, OxyColor> Colors)
            {
                var axisColor = Colors["axis"];
                // Minor grid and tick lines use the axis color with alpha 192, so they look
                // fainter than the major lines.
                var gridColor = OxyColor.FromAColor(192, axisColor);
                var unit = AppSettings.Unit;
                XAxis = new DistanceAxis()
                {
                    Key = "x-axis",
                    AxislineColor = axisColor,
                    TicklineColor = axisColor,
                    MajorGridlineColor = axisColor,
                    MinorGridlineColor = gridColor,
                    MinorTicklineColor = gridColor,
                    TextColor = axisColor,
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineStyle = LineStyle.Automatic,
                    ExtraGridlineStyle = LineStyle.Automatic,
                    Position = AxisPosition.Bottom,
                    AbsoluteMaximum = MathHelper.ToMeasureValue(_axisLimits.XAxisAbsoluteMax, unit),
                    AbsoluteMinimum = MathHelper.ToMeasureValue(_axisLimits.XAxisAbsoluteMin, unit),
                    Maximum = MathHelper.ToMeasureValue(AppSettings.VisualAscanMax, unit),
                    Minimum = MathHelper.ToMeasureValue(AppSettings.VisualAscanMin, unit),
                };
                // The amplitude axis sits on the right and allows both pan and zoom; its range
                // setup happens inside the axis class itself.
                YAxis = new AscanAmplitudeAxis()
                {
                    Key = "y-axis",
                    AxislineColor = axisColor,
                    TicklineColor = axisColor,
                    MajorGridlineColor = axisColor,
                    MajorGridlineStyle = LineStyle.Automatic,
                    MinorGridlineStyle = LineStyle.Automatic,
                    ExtraGridlineStyle = LineStyle.Automatic,
                    TickStyle = TickStyle.Outside,
                    TextColor = axisColor,
                    IsPanEnabled = true,
                    IsZoomEnabled = true,
                    Position = AxisPosition.Right,
                };
            }

            public void AddAxis(PlotModel model)
            {
                model.Axes.Add(XAxis);
                model.Axes.Add(YAxis);
            }

            /// <summary>
            /// Zooms each axis to its own absolute limits.
            /// </summary>
            public void Reset()
            {
                XAxis.Zoom(XAxis.AbsoluteMinimum, XAxis.AbsoluteMaximum);
                YAxis.Zoom(YAxis.AbsoluteMinimum, YAxis.AbsoluteMaximum);
                StoreXAxisTransform();
            }

            public void PanX(double valueDelta)
            {
                // Transform subtracts Offset and multiplies by Scale, so adding Offset first
                // yields the negated value delta in screen units; Pan turns that back into a shift
                // of the visible range by the converted valueDelta.
                double pan = XAxis.Transform(-MathHelper.ToMeasureValue(valueDelta, AppSettings.Unit) + XAxis.Offset);
                XAxis.Pan(pan);
                StoreXAxisTransform();
            }

            public void PanY(double valueDelta)
            {
                // Uses the same screen-delta conversion as PanX but without unit conversion, since
                // amplitudes have no unit setting.
                double pan = YAxis.Transform(-valueDelta + YAxis.Offset);
                YAxis.Pan(pan);
            }

            /// <summary>
            /// Both axes pan by the same screen movement from ppt to cpt.
            /// </summary>
            public void Pan(ScreenPoint ppt, ScreenPoint cpt)
            {
                XAxis.Pan(ppt, cpt);
                YAxis.Pan(ppt, cpt);
                StoreXAxisTransform();
            }

            /// <summary>
            /// Half of the converted delta goes to each side. Example: a range of 10 to 20 with a
            /// converted delta of 4 becomes 8 to 22; a delta of -4 gives 12 to 18.
            /// </summary>
            public void ZoomX(double valueDelta)
            {
                valueDelta = MathHelper.ToMeasureValue(valueDelta, AppSettings.Unit) / 2;
                double newMinimumX = XAxis.ActualMinimum - valueDelta;
                double newMaximumX = XAxis.ActualMaximum + valueDelta;
                XAxis.Zoom(newMinimumX, newMaximumX);
                StoreXAxisTransform();
            }

            public void ZoomY(double valueDelta)
            {
                // Same split as ZoomX, in plain amplitude units.
                valueDelta /= 2;
                double newMinimumY = YAxis.ActualMinimum - valueDelta;
                double newMaximumY = YAxis.ActualMaximum + valueDelta;
                YAxis.Zoom(newMinimumY, newMaximumY);
            }

            /// <summary>
            /// Both bounds come in settings units and are converted before zooming.
            /// </summary>
            public void ZoomXTo(double minValue, double maxValue)
            {
                XAxis.Zoom(MathHelper.ToMeasureValue(minValue, AppSettings.Unit), MathHelper.ToMeasureValue(maxValue, AppSettings.Unit));
                StoreXAxisTransform();
            }

            public void ZoomAt(double zoomFactorX, double zoomFactorY, double xCenter, double yCenter)
            {
                XAxis.ZoomAt(zoomFactorX, xCenter);
                YAxis.ZoomAt(zoomFactorY, yCenter);
                StoreXAxisTransform();
            }

            /// <summary>
            /// Recomputes the absolute X bounds from current settings, resets the visible window to
            /// VisualAscanMin..VisualAscanMax, then hands the Y axis its own update.
            /// </summary>
            public void UpdateLimits()
            {
                var unit = AppSettings.Unit;
                XAxis.AbsoluteMaximum = MathHelper.ToMeasureValue(_axisLimits.XAxisAbsoluteMax, unit);
                XAxis.AbsoluteMinimum = MathHelper.ToMeasureValue(_axisLimits.XAxisAbsoluteMin, unit);
                ZoomXTo(AppSettings.VisualAscanMin, AppSettings.VisualAscanMax);
                YAxis.UpdateLimits();
            }

            protected void StoreXAxisTransform()
            {
            }
        }

        /// <summary>
        /// Holds the trace series and the last point list it received.
        /// </summary>
        internal class AscanVector
        {
            #region Fields

            protected LineSeries DataSeries;

            #endregion

            public void InitializeSeries(Dictionary<string, OxyColor> Colors)
            {
                var lineColor = Colors["series"];
                // Filled mode uses AreaSeries, which derives from LineSeries and so fits the same
                // field; every other mode gets a plain LineSeries.
                if (AppSettings.AscanType == PlotType.Filled)
                {
                    DataSeries = new AreaSeries();
                }
                else
                {
                    DataSeries = new LineSeries();
                }
                DataSeries.MarkerType = MarkerType.None;
                DataSeries.Color = lineColor;
                DataSeries.StrokeThickness = 1;
            }

            public void AddSeries(PlotModel model)
            {
                if (model != null)
                {
                    // Index 0 keeps the trace behind every other series, including after it is
                    // rebuilt.
                    model.Series.Insert(0, DataSeries);
                }
            }

            public void RemoveSeries(PlotModel model)
            {
                if (model != null)
                {
                    model.Series.Remove(DataSeries);
                }
            }

            /// <summary>
            /// Stores the caller's list itself, not a copy; changing that list before ApplyVector
            /// changes what gets drawn.
            /// </summary>
            public void SetVectorData(IList<DataPoint> values)
            {
                _rawData = values;
            }

            /// <summary>
            /// Copies the stored points into the series one by one, clearing the old points first.
            /// </summary>
            public void ApplyVector()
            {
                DataSeries.Points.Clear();
                for (int i = 0; i < _rawData.Count; ++i)
                {
                    DataSeries.Points.Add(_rawData[i]);
                }
            }

            /// <summary>
            /// Returns false only when Filled already has an AreaSeries or Empty already has a
            /// plain LineSeries; any other plot type always asks for a rebuild.
            /// </summary>
            public bool NeedToReinitializeSeries()
            {
                if (AppSettings.AscanType == PlotType.Filled && DataSeries is AreaSeries)
                {
                    return false;
                }
                if (AppSettings.AscanType == PlotType.Empty && !(DataSeries is AreaSeries))
                {
                    return false;
                }
                return true;
            }

            #region Fields

            private IList<DataPoint> _rawData = new List<DataPoint>();

            #endregion
        }

        /// <summary>
        /// A strobe is a horizontal segment from StrobeMin to StrobeMax at height StrobeValue.
        /// Subclasses only choose which settings keys it uses, its label and its manual-mode
        /// visibility.
        /// </summary>
        internal abstract class AscanStrobe
        {
            #region Fields

            protected AxisLimits _axisLimits;
            protected LineSeries StrobeSeries;
            protected LineSeries _strobeLabelSeries;
            protected double _strobeValue;
            protected double _strobeMin;
            protected double _strobeMax;
            protected bool _isStrobeSelected;
            protected OxyColor _strobeColor;
            protected OxyColor _selectedStrobeColor;

            #endregion

            protected abstract void WriteValueToSettings();
            protected abstract void WriteMinToSettings();
            protected abstract void WriteMaxToSettings();

            protected abstract void ReadValueFromSettings();
            protected abstract void ReadMinFromSettings();
            protected abstract void ReadMaxFromSettings();

            /// <summary>
            /// Used as the label series format string, so the label text is exactly this value.
            /// </summary>
            protected abstract string _label { get; }

            /// <summary>
            /// Called by EnsureStrobe when the mode is not Auto.
            /// </summary>
            protected abstract void EnsureStrobeInManualMode();

            /// <summary>
            /// Stored clamped to 0..100 and written to settings on every assignment.
            /// </summary>
            public double StrobeValue
            { 
                get
                {
                    return _strobeValue;
                }

                set
                {
                    _strobeValue = MathHelper.Clamp(value, 0, 100);
                    WriteValueToSettings();
                }
            }

            public double StrobeMin
            { 
                get
                {
                    return _strobeMin;
                }

                // Clamped to the absolute range, then capped at the current max. Example with
                // range 0..10 and max 6: assigning 8 gives 6 and assigning -1 gives 0.
                set
                {
                    double absMaximumX = _axisLimits.XAxisAbsoluteMax;
                    double absMinimumX = _axisLimits.XAxisAbsoluteMin;
                    _strobeMin = MathHelper.Clamp(value, absMinimumX, absMaximumX);
                    if (_strobeMin > _strobeMax)
                    {
                        _strobeMin = _strobeMax;
                    }
                    WriteMinToSettings();
                }
            }
            
            public double StrobeMax
            { 
                get
                {
                    return _strobeMax;
                }

                // Clamped the same way, then raised to the current min if it would fall below it;
                // so setting min before max matters when both move.
                set
                {
                    double absMaximumX = _axisLimits.XAxisAbsoluteMax;
                    double absMinimumX = _axisLimits.XAxisAbsoluteMin;
                    _strobeMax = MathHelper.Clamp(value, absMinimumX, absMaximumX);
                    if (_strobeMax < _strobeMin)
                    {
                        _strobeMax = _strobeMin;
                    }
                    WriteMaxToSettings();
                }
            }

            /// <summary>
            /// The line and its label series share one visibility; the getter reads the line's.
            /// </summary>
            public bool StrobeVisible
            {
                get
                {
                    return StrobeSeries.IsVisible;
                }

                set
                {
                    StrobeSeries.IsVisible = _strobeLabelSeries.IsVisible = value;
                }
            }

            public bool IsStrobeSelected 
            { 
                get
                {
                    return _isStrobeSelected;
                }

                // Line color, end markers and label text all switch together between the selected
                // and unselected colors.
                set
                {
                    OxyColor color;
                    _isStrobeSelected = value;
                    if(_isStrobeSelected)
                    {
                        StrobeSeries.MarkerStroke = _strobeLabelSeries.TextColor = color = _selectedStrobeColor;
                    }
                    else 
                    {
                        StrobeSeries.MarkerStroke = _strobeLabelSeries.TextColor = color = _strobeColor;
                    }
                    StrobeSeries.Color = color;
                }
            }

            #region ctor

            public AscanStrobe(AxisLimits axisLimits)
            {
                _axisLimits = axisLimits;
            }

            #endregion

            /// <summary>
            /// Must run before AddSeries or ApplyStrobe, which use the series created here.
            /// </summary>
            public void InitializeSeries(Dictionary<string, OxyColor> Colors)
            {
                var color = Colors["labels"];
                _strobeColor = Colors["strobe-unselected"];
                _selectedStrobeColor = Colors["strobe-selected"];
                // Fills the fields directly, bypassing the setters, so no clamping or write-back
                // happens during initialization.
                ReadValueFromSettings();
                ReadMinFromSettings();
                ReadMaxFromSettings();
                // Two points straight above and below the center, forming the outline set on the
                // end markers.
                var outlinePoints = new ScreenPoint[]
                {
                    new ScreenPoint(0, -1),
                    new ScreenPoint(0, 1),
                };
                StrobeSeries = new LineSeries()
                {
                    Color = _selectedStrobeColor,
                    MarkerType = MarkerType.Triangle,
                    MarkerOutline = outlinePoints,
                    MarkerSize = 4,
                    MarkerStrokeThickness = 2,
                    MarkerStroke = _selectedStrobeColor,
                };
                // A separate series with a single point, so it draws no segment, only its label at
                // that point.
                _strobeLabelSeries = new LineSeries();
                _strobeLabelSeries.IsVisible = StrobeSeries.IsVisible;
                _strobeLabelSeries.TextColor = _selectedStrobeColor;
                _strobeLabelSeries.LabelFormatString = _label;
                _strobeLabelSeries.LabelMargin = 3;
            }

            /// <summary>
            /// The label series is added before the line, so the line draws over it.
            /// </summary>
            public void AddSeries(PlotModel model)
            {
                if (model != null)
                {
                    model.Series.Add(_strobeLabelSeries);
                    model.Series.Add(StrobeSeries);
                }
            }

            /// <summary>
            /// In Auto mode the strobe is deselected if needed and hidden; other modes defer to the
            /// subclass.
            /// </summary>
            public void EnsureStrobe()
            {
                if (AppSettings.Mode == TactMode.Auto)
                {
                    if (_isStrobeSelected)
                    {
                        IsStrobeSelected = false;
                    }
                    StrobeVisible = false;
                }
                else
                {
                    EnsureStrobeInManualMode();
                }
            }

            /// <summary>
            /// Deselecting leaves visibility as it is; only selection can turn a hidden strobe on.
            /// </summary>
            public void SelectStrobe(bool toSelect)
            {
                IsStrobeSelected = toSelect;
                if (!StrobeVisible && IsStrobeSelected)
                {
                    StrobeVisible = true;
                }
            }

            /// <summary>
            /// Accepts points within 5 of the amplitude and within 0.1 beyond either end. Example:
            /// a strobe 2..4 at 50 matches (4.05, 53) but not (4.2, 50).
            /// </summary>
            public bool HitStrobe(double x, double y)
            {
                double deltaX = 0.1;
                double deltaY = 5;
                if (y >= StrobeValue - deltaY && y <= StrobeValue + deltaY && x >= StrobeMin - deltaX && x <= StrobeMax + deltaX)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Moves only the right end; the StrobeMax setter keeps it inside the absolute range
            /// and not below the min.
            /// </summary>
            public bool ZoomStrobe(double maxValueDelta)
            {
                if (IsStrobeSelected)
                {
                    StrobeMax = StrobeMax + maxValueDelta;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Both ends go through their setters, min first.
            /// </summary>
            public bool ZoomStrobe(double minValue, double maxValue)
            {
                if (IsStrobeSelected)
                {
                    StrobeMin = minValue;
                    StrobeMax = maxValue;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Example: 2..6 with factor 0.5 has center 4 and becomes 3..5; factor 2 gives 0..8,
            /// clamped to the absolute range.
            /// </summary>
            public bool ZoomStrobeAt(double zoomFactor)
            {
                if (IsStrobeSelected)
                {
                    var strobeCenter = (StrobeMax + StrobeMin) * 0.5;

                    double minValue = (StrobeMin - strobeCenter) * zoomFactor + strobeCenter;
                    double maxValue = (StrobeMax - strobeCenter) * zoomFactor + strobeCenter;
                    StrobeMin = minValue;
                    StrobeMax = maxValue;

                    return true;
                }
                return false;
            }

            /// <summary>
            /// When not rectified the drawn amplitude is -StrobeValue, so subtracting deltaY still
            /// moves the drawn line by +deltaY.
            /// </summary>
            public bool PanStrobe(double deltaX, double deltaY)
            {
                if (IsStrobeSelected)
                {
                    bool rectified = AppSettings.AscanRectified;
                    if (rectified)
                    {
                        StrobeValue = StrobeValue + deltaY;
                    }
                    else
                    {
                        StrobeValue = StrobeValue - deltaY;
                    }
                    // Shifts the range only when both ends would stay inside the absolute limits;
                    // otherwise the range is left and only the amplitude changes.
                    double absMaximumX = _axisLimits.XAxisAbsoluteMax;
                    double absMinimumX = _axisLimits.XAxisAbsoluteMin;
                    if (StrobeMin + deltaX >= absMinimumX && StrobeMax + deltaX <= absMaximumX)
                    {
                        StrobeMin = StrobeMin + deltaX;
                        StrobeMax = StrobeMax + deltaX;
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Shifts both ends by the distance from the current center to xCenter, then sets them
            /// through the clamping setters.
            /// </summary>
            public bool PanStrobeAt(double xCenter, double yValue)
            {
                if (IsStrobeSelected)
                {
                    double width = StrobeMax - StrobeMin;
                    double strobeCenter = (StrobeMax + StrobeMin) * 0.5;
                    double deltaX = strobeCenter - xCenter;

                    double minValue = StrobeMin - deltaX;
                    double maxValue = StrobeMax - deltaX;

                    StrobeValue = yValue;
                    StrobeMin = minValue;
                    StrobeMax = maxValue;

                    // When clamping changed the width it is rebuilt from the side that hit a
                    // limit. Example with limits 0..10: 2..4 centered at 9.5 gives 8.5..10.5, the
                    // max clamps to 10 and the min becomes 8; 6..8 centered at 0.5 ends as 0..2.
                    if (Math.Abs(StrobeMax - StrobeMin - width) > float.Epsilon)
                    {
                        if (minValue < StrobeMin)
                        {
                            StrobeMax = StrobeMin + width;
                        }
                        else if (maxValue > StrobeMax)
                        {
                            StrobeMin = StrobeMax - width;
                        }
                        else
                        {
                            StrobeMin = StrobeMax - width;
                            if (Math.Abs(StrobeMax - StrobeMin - width) > float.Epsilon)
                            {
                                StrobeMax = StrobeMin + width;
                            }
                        }
                    }

                    return true;
                }
                return false;
            }

            /// <summary>
            /// Turns the stored values into two points in axis units; amplitude is re-clamped to
            /// 0..100 and negated when the trace is not rectified.
            /// </summary>
            public void ApplyStrobe()
            {
                var unit = AppSettings.Unit;
                var rectified = AppSettings.AscanRectified;
                var strobeValue = MathHelper.Clamp(StrobeValue, 0, 100);
                if (!rectified)
                {
                    strobeValue *= -1;
                }
                var strobeMinPoint = new DataPoint(MathHelper.ToMeasureValue(StrobeMin, unit), strobeValue);
                var strobeMaxPoint = new DataPoint(MathHelper.ToMeasureValue(StrobeMax, unit), strobeValue);
                StrobeSeries.Points.Clear();
                StrobeSeries.Points.Add(strobeMinPoint);
                StrobeSeries.Points.Add(strobeMaxPoint);
                // The label is anchored at the right end of the strobe.
                _strobeLabelSeries.Points.Clear();
                _strobeLabelSeries.Points.Add(strobeMaxPoint);
            }
        }

        /// <summary>
        /// Strobe bound to the AscanStrobe1 settings keys, labeled "1".
        /// </summary>
        internal class AscanStrobeOne : AscanStrobe
        {
            public AscanStrobeOne(AxisLimits axisLimits) : base(axisLimits)
            {
            }

            protected override void WriteValueToSettings()
            {
                AppSettings.AscanStrobe1Amplitude = _strobeValue;
            }

            protected override void WriteMinToSettings()
            {
                AppSettings.AscanStrobe1Min = _strobeMin;
            }

            protected override void WriteMaxToSettings()
            {
                AppSettings.AscanStrobe1Max = _strobeMax;
            }

            protected override void ReadValueFromSettings()
            {
                _strobeValue = AppSettings.AscanStrobe1Amplitude;
            }

            protected override void ReadMinFromSettings()
            {
                _strobeMin = AppSettings.AscanStrobe1Min;
            }

            protected override void ReadMaxFromSettings()
            {
                _strobeMax = AppSettings.AscanStrobe1Max;
            }

            protected override string _label { get { return "1"; } }

            /// <summary>
            /// In manual mode strobe 1 is always shown.
            /// </summary>
            protected override void EnsureStrobeInManualMode()
            {
                StrobeVisible = true;
            }
        }

        /// <summary>
        /// Strobe bound to the AscanStrobe2 settings keys, labeled "2".
        /// </summary>
        internal class AscanStrobeTwo : AscanStrobe
        {
            public AscanStrobeTwo(AxisLimits axisLimits) : base(axisLimits)
            {
            }

            protected override void WriteValueToSettings()
            {
                AppSettings.AscanStrobe2Amplitude = _strobeValue;
            }

            protected override void WriteMinToSettings()
            {
                AppSettings.AscanStrobe2Min = _strobeMin;
            }

            protected override void WriteMaxToSettings()
            {
                AppSettings.AscanStrobe2Max = _strobeMax;
            }

            protected override void ReadValueFromSettings()
            {
                _strobeValue = AppSettings.AscanStrobe2Amplitude;
            }

            protected override void ReadMinFromSettings()
            {
                _strobeMin = AppSettings.AscanStrobe2Min;
            }

            protected override void ReadMaxFromSettings()
            {
                _strobeMax = AppSettings.AscanStrobe2Max;
            }

            protected override string _label { get { return "2"; } }

            /// <summary>
            /// In manual mode strobe 2 shows only when the algorithm uses two gates.
            /// </summary>
            protected override void EnsureStrobeInManualMode()
            {
                StrobeVisible = AppSettings.Algorithm == AlgorithmType.TwoGates;
            }
        }

        /// <summary>
        /// Draws the marker points as filled triangles without connecting lines.
        /// </summary>
        internal class AscanMarker
        {
            #region Fields

            protected LineSeries MarkerSeries;

            #endregion

            public void InitializeSeries(Dictionary<string, OxyColor> Colors)
            {
                var color = Colors["markers"];
                var labelColor = Colors["labels"];
                // A closed triangle outline with its tip at the point and its base one unit above
                // it.
                var outlinePoints = new ScreenPoint[]
                {
                    new ScreenPoint(0, 0),
                    new ScreenPoint(0.5, -1),
                    new ScreenPoint(-0.5, -1),
                    new ScreenPoint(0, 0),
                };
                // A transparent line and text color leave only the filled markers visible.
                MarkerSeries = new LineSeries()
                {
                    Color = OxyColors.Transparent,
                    MarkerType = MarkerType.Triangle,
                    MarkerOutline = outlinePoints,
                    MarkerSize = 10,
                    MarkerStrokeThickness = 0,
                    MarkerFill = color,
                    TextColor = OxyColors.Transparent,
                };
            }

            public void AddSeries(PlotModel model)
            {
                if (model != null)
                {
                    model.Series.Add(MarkerSeries);
                }
            }

            /// <summary>
            /// Keeps the caller's list itself; ApplyMarkers copies it into the series.
            /// </summary>
            public void SetMarkerData(List<DataPoint> values)
            {
                _rawMarkers = values;
            }

            public void ApplyMarkers()
            {
                MarkerSeries.Points.Clear();
                for (int i = 0; i < _rawMarkers.Count; ++i)
                {
                    MarkerSeries.Points.Add(_rawMarkers[i]);
                }
            }

            #region Fields

            private IList<DataPoint> _rawMarkers = new List<DataPoint>();

            #endregion
        }

        /// <summary>
        /// Text annotation that prints a strobe's range and amplitude near the top right of the
        /// plot area, reading the values from AppSettings at each render.
        /// </summary>
        internal abstract class StaticStrobeAnnotation : Annotation
        {
            protected abstract double StrobeValue { get; }
            protected abstract double StrobeMin { get; }
            protected abstract double StrobeMax { get; }

            protected abstract double TopOffset(double fontHeight);

            /// <summary>
            /// The text is measured first so its right edge stays 30 px inside the plot area
            /// whatever its length.
            /// </summary>
            public override void Render(IRenderContext rc)
            {
                base.Render(rc);
                string text = CreateText();
                var size = rc.MeasureText(text, Font, FontSize, FontWeight);
                double x = PlotModel.PlotArea.Right - size.Width - 30;
                double y = PlotModel.PlotArea.Top + TopOffset(size.Height);
                rc.DrawText(new ScreenPoint(x, y), text, TextColor, Font, FontSize, FontWeight);
            }

            /// <summary>
            /// Positions are converted to display units and shown with two decimals; amplitude is
            /// negated when not rectified, matching the sign the strobe is drawn at. Example: 1.5,
            /// 3.25 and 40 give "[1.50 - 3.25, 40%]" before any unit change.
            /// </summary>
            protected string CreateText()
            {
                var rectified = AppSettings.AscanRectified;
                var amplitude = StrobeValue;
                if (!rectified)
                {
                    amplitude *= -1;
                }
                var unit = AppSettings.Unit;
                var min = MathHelper.ToMeasureValue(StrobeMin, unit);
                var max = MathHelper.ToMeasureValue(StrobeMax, unit);

                return string.Format("[{0} - {1}, {2}%]", min.ToString("F2"), max.ToString("F2"), amplitude);
            }

            #region ctor

            public StaticStrobeAnnotation()
            {
            }

            #endregion
        }

        /// <summary>
        /// Reads strobe 1 settings and sits 10 px below the plot top.
        /// </summary>
        internal class StrobeOneAnnotation : StaticStrobeAnnotation
        {
            protected override double StrobeValue { get { return AppSettings.AscanStrobe1Amplitude; } }
            
            protected override double StrobeMin { get { return AppSettings.AscanStrobe1Min; } }
            
            protected override double StrobeMax { get { return AppSettings.AscanStrobe1Max; } }

            protected override double TopOffset(double fontHeight) { return 10; }
        }

        internal class StrobeTwoAnnotation : StaticStrobeAnnotation
        {
            protected override double StrobeValue { get { return AppSettings.AscanStrobe2Amplitude; } }
            
            protected override double StrobeMin { get { return AppSettings.AscanStrobe2Min; } }
            
            protected override double StrobeMax { get { return AppSettings.AscanStrobe2Max; } }

            /// <summary>
            /// Places strobe 2's line one text height plus 10 px below strobe 1's, so the two do
            /// not overlap.
            /// </summary>
            protected override double TopOffset(double fontHeight) { return 10 + fontHeight + 10; }
        }

        /// <summary>
        /// Wraps a strobe annotation and shows or hides it by text color.
        /// </summary>
        internal abstract class AscanStrobeDescription
        {
            #region Fields

            protected StaticStrobeAnnotation _annotation;
            protected OxyColor _invisibleColor;
            protected OxyColor _unselectedColor;
            protected OxyColor _selectedColor;

            #endregion

            protected abstract void CreateAnnotation();

            public void InitializeAnnotation(Dictionary<string, OxyColor> Colors, float fontSize)
            {
                _invisibleColor = OxyColors.Transparent;
                _unselectedColor = Colors["strobe-unselected"];
                _selectedColor = Colors["strobe-selected"];
                CreateAnnotation();
                _annotation.FontSize = fontSize;
                _annotation.TextColor = _selectedColor;
            }

            public void AddAnnotation(PlotModel model)
            {
                if (model != null)
                {
                    model.Annotations.Add(_annotation);
                }
            }

            /// <summary>
            /// Hidden strobes get transparent text instead of removing the annotation; visible ones
            /// use the selected or unselected color.
            /// </summary>
            public void SetVisibilityAndSelection(bool isVisible, bool isSelected)
            {
                if (isVisible)
                {
                    if (isSelected)
                    {
                        _annotation.TextColor = _selectedColor;
                    }
                    else
                    {
                        _annotation.TextColor = _unselectedColor;
                    }
                }
                else
                {
                    _annotation.TextColor = _invisibleColor;
                }
            }
        }

        internal class AscanStrobeOneDescription : AscanStrobeDescription
        {
            protected override void CreateAnnotation()
            {
                _annotation = new StrobeOneAnnotation();
            }
        }

        internal class AscanStrobeTwoDescription : AscanStrobeDescription
        {
            protected override void CreateAnnotation()
            {
                _annotation = new StrobeTwoAnnotation();
            }
        }

        /// <summary>
        /// Draws the result value 10 px in from the top left corner of the plot area.
        /// </summary>
        internal class StaticResultAnnotation : Annotation
        {
            public double? ResultValue { get; set; }

            public override void Render(IRenderContext rc)
            {
                base.Render(rc);
                string text = CreateText();
                var size = rc.MeasureText(text, Font, FontSize, FontWeight);
                double x = PlotModel.PlotArea.Left + 10;
                double y = PlotModel.PlotArea.Top + 10;
                rc.DrawText(new ScreenPoint(x, y), text, TextColor, Font, FontSize, FontWeight);
            }

            /// <summary>
            /// Null gives an empty string; otherwise one decimal with a percent sign, negated when
            /// not rectified. Example: 42.36 rectified gives "42.4%".
            /// </summary>
            private string CreateText()
            {
                var rectified = AppSettings.AscanRectified;
                if (ResultValue != null)
                {
                    var result = ResultValue.Value;
                    if (!rectified)
                    {
                        result *= -1;
                    }
                    return result.ToString("F1") + "%";
                }
                return "";
            }
        }

        /// <summary>
        /// Wraps the result annotation, which uses the labels color.
        /// </summary>
        internal class AscanResultDescription
        {
            #region Fields

            protected StaticResultAnnotation _annotation;
            #endregion

            public void InitializeAnnotation(Dictionary<string, OxyColor> Colors, float fontSize)
            {
                var color = Colors["labels"];
                _annotation = new StaticResultAnnotation();
                _annotation.FontSize = fontSize;
                _annotation.TextColor = color;
            }

            public void AddAnnotation(PlotModel model)
            {
                if (model != null)
                {
                    model.Annotations.Add(_annotation);
                }
            }

            /// <summary>
            /// Only the first point's Y is used; an empty list clears the value so nothing is
            /// printed.
            /// </summary>
            public void SetResult(List<DataPoint> values)
            {
                double? result = null;
                if (values.Count > 0)
                {
                    result = values[0].Y;
                }
                _annotation.ResultValue = result;
            }
        }
    }
}
