using System.Collections.Generic;
using A1207AndroidApp.Measures;
using A1207AndroidApp.Utils;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;

namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// A row shows the 1-based cell number, the thickness in the current unit and the probe/method
    /// icon. The row of ApplicationCore.CurrentData.Cell is marked, since ListView.SetSelection
    /// only scrolls.
    /// </summary>
    public class CellAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly LayoutInflater _inflater;
        private readonly IList<MeasureCell> _cells;

        public CellAdapter(Context context, IList<MeasureCell> cells)
        {
            _context = context;
            _inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            _cells = cells;
        }

        public override int Count => _cells.Count;

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? _inflater.Inflate(Resource.Layout.item_cell, parent, false);
            var cell = _cells[position];
            var unit = AppSettings.Unit;

            view.FindViewById<TextView>(Resource.Id.text_cell_number).Text = (position + 1).ToString();
            // Value is stored in mm; FormatThicknessAuto converts it to the current unit.
            view.FindViewById<TextView>(Resource.Id.text_cell_value).Text =
                MathHelper.FormatThicknessAuto(cell.Value, unit) + " " + GuiHelper.GetLengthUnitText(_context, unit);
            GuiHelper.InitPepAndMethodIcon(view.FindViewById<ImageView>(Resource.Id.image_cell_pep_method), cell.PepType, cell.Method);

            view.SetBackgroundColor(position == ApplicationCore.CurrentData.Cell
                ? new Color(ContextCompat.GetColor(_context, Resource.Color.tab_checked_color))
                : Color.Transparent);

            return view;
        }
    }
}
