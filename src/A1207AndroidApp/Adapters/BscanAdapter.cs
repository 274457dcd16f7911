using System.IO;
using A1207AndroidApp.Utils;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// A row shows a saved B-scan's date, taken from its file name in Unix seconds, and the minimum
    /// and maximum from its csv file in the current unit. The selected row is marked.
    /// </summary>
    public class BscanAdapter : RowAdapter<FileInfo>
    {
        private readonly int _selectedIndex;

        public BscanAdapter(Context context, FileInfo[] files, int selectedIndex) : base(context, files, Resource.Layout.item_bscan)
        {
            _selectedIndex = selectedIndex;
        }

        protected override void Bind(View view, FileInfo file, int position)
        {
            var name = Path.GetFileNameWithoutExtension(file.Name);
            var unit = AppSettings.Unit;

            view.FindViewById<TextView>(Resource.Id.text_bscan_date).Text = long.TryParse(name, out long seconds)
                ? DateTimeHelper.TimestampToDatetime(seconds).ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss")
                : name;

            // A missing or unreadable csv gives null, shown as "-".
            var description = FileHelper.LoadMinMaxFromFile(name);
            var unitText = " " + GuiHelper.GetLengthUnitText(_context, unit);
            view.FindViewById<TextView>(Resource.Id.text_bscan_min).Text = description == null
                ? "-"
                : MathHelper.FormatThicknessAuto(description.MinValue, unit) + unitText;
            view.FindViewById<TextView>(Resource.Id.text_bscan_max).Text = description == null
                ? "-"
                : MathHelper.FormatThicknessAuto(description.MaxValue, unit) + unitText;

            MarkSelected(view, position == _selectedIndex);
        }
    }
}
