using System.Collections.Generic;
using A1207AndroidApp.Measures;
using A1207AndroidApp.Utils;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// A row shows the 1-based cell number, the thickness in the current unit and the probe/method
    /// icon; the row of ApplicationCore.CurrentData.Cell is marked.
    /// </summary>
    public class CellAdapter : RowAdapter<MeasureCell>
    {
        public CellAdapter(Context context, IList<MeasureCell> cells) : base(context, cells, Resource.Layout.item_cell)
        {
        }

        protected override void Bind(View view, MeasureCell cell, int position)
        {
            var unit = AppSettings.Unit;

            view.FindViewById<TextView>(Resource.Id.text_cell_number).Text = (position + 1).ToString();
            // Value is stored in mm; FormatThicknessAuto converts it to the current unit.
            view.FindViewById<TextView>(Resource.Id.text_cell_value).Text =
                MathHelper.FormatThicknessAuto(cell.Value, unit) + " " + GuiHelper.GetLengthUnitText(_context, unit);
            GuiHelper.InitPepAndMethodIcon(view.FindViewById<ImageView>(Resource.Id.image_cell_pep_method), cell.PepType, cell.Method);
            MarkSelected(view, position == ApplicationCore.CurrentData.Cell);
        }
    }
}
