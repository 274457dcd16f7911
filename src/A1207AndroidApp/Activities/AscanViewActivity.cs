using System.Collections.Generic;
using System.Linq;
using A1207AndroidApp.Communication;
using A1207AndroidApp.Controls;
using A1207AndroidApp.Fragments;
using A1207AndroidApp.Measures;
using A1207AndroidApp.Utils;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using OxyPlot;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace A1207AndroidApp.Activities
{
    /// <summary>
    /// Shows the saved A-scan of the selected cell, with its thickness and velocity. The group and
    /// cell lists can only select; the selection stays in ApplicationCore.CurrentData, and the
    /// caller rebuilds its lists on return.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden | ConfigChanges.Locale)]
    public class AscanViewActivity : ActivityBase
    {
        protected GroupCellModel _groupCellModel;
        protected AscanPlotView _plot;
        protected TextView _textThicknessValue;
        protected TextView _textVelocityValue;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_ascan_view);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            toolbar.SetTitle(Resource.String.a_scan);
            SetSupportActionBar(toolbar);
            toolbar.NavigationClick += (s, e) =>
            {
                OnBackPressed();
            };

            var unit = AppSettings.Unit;
            FindViewById<TextView>(Resource.Id.TextViewSignalLengthUnit).Text = GuiHelper.GetLengthUnitText(this, unit);
            FindViewById<TextView>(Resource.Id.TextViewSetUpSpeedUnit).Text = GuiHelper.GetSpeedUnitText(this, unit);
            _textThicknessValue = FindViewById<TextView>(Resource.Id.textResultValue);
            _textVelocityValue = FindViewById<TextView>(Resource.Id.textSpeedValue);
            _plot = FindViewById<AscanPlotView>(Resource.Id.plot_ascan);
            // As on the A-scan page: gates hidden in auto mode, shown by the settings in manual mode.
            _plot.EnsureStrobe1();
            _plot.EnsureStrobe2();

            var groupCellView = FindViewById<LinearLayout>(Resource.Id.layout_group_cell);
            _groupCellModel = new GroupCellModel(this, groupCellView, LayoutInflater, ascanView: true);
            _groupCellModel.GroupCellChangedEvent += ShowSelectedCell;

            ShowSelectedCell();
        }

        /// <summary>
        /// With no cell selected both values show "-". A cell without a readable packet file shows
        /// its values over an empty plot.
        /// </summary>
        private void ShowSelectedCell()
        {
            var data = ApplicationCore.CurrentData;
            var unit = AppSettings.Unit;
            // Cell is -1 whenever Group is, so a cell index implies a group index.
            var cell = data.Cell < 0 ? null : data.Items[data.Group].Cells[data.Cell];

            IList<DataPoint> points = new List<DataPoint>();
            var markers = new List<DataPoint>();

            if (cell == null)
            {
                _textThicknessValue.Text = "-";
                _textVelocityValue.Text = "-";
            }
            else
            {
                _textThicknessValue.Text = MathHelper.FormatThicknessAuto(cell.Value, unit);
                _textVelocityValue.Text = MathHelper.FormatSpeedAuto(cell.Velocity, unit);

                var packet = LoadPacket(cell);
                if (packet != null)
                {
                    // The packet gives x in the unit it was saved in; the axis is in the current unit.
                    DataPoint InUnit(DataPoint p) => new DataPoint(p.X.ToMeasureValueRevert(packet.Unit).ToMeasureValue(unit), p.Y);
                    _plot.SetVectorOffset(packet.Offset_Old);
                    points = packet.GetAscanPoints(double.MinValue, double.MaxValue).Select(InUnit).ToList();

                    var marker = packet.GetVisualThickness(cell.Value);
                    if (!marker.Equals(DataPoint.Undefined))
                    {
                        markers.Add(InUnit(marker));
                    }
                }
            }

            // The view shows the A-scan range from the settings.
            _plot.UpdateLimits();
            _plot.SetData(points);
            _plot.SetMarkers(markers);
            _plot.Refresh(true);
        }

        /// <summary>
        /// Returns null when the cell has no packet file or the file is not a packet.
        /// </summary>
        private Packet LoadPacket(MeasureCell cell)
        {
            if (string.IsNullOrEmpty(cell.Packet))
            {
                return null;
            }

            var path = FileHelper.GetAscanFilePath(cell.Packet);
            if (!System.IO.File.Exists(path))
            {
                return null;
            }

            return Packet.CreateFromBytes(System.IO.File.ReadAllBytes(path));
        }
    }
}
