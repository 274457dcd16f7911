using System.IO;
using A1207AndroidApp.Utils;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Color = Android.Graphics.Color;

namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// A row shows a saved B-scan's date, taken from its file name in Unix seconds, and the minimum
    /// and maximum from its csv file in the current unit. The selected row is marked.
    /// </summary>
    public class BscanAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly LayoutInflater _inflater;
        private readonly FileInfo[] _files;
        private readonly int _selectedIndex;

        public BscanAdapter(Context context, FileInfo[] files, int selectedIndex)
        {
            _context = context;
            _inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            _files = files;
            _selectedIndex = selectedIndex;
        }

        public override int Count => _files.Length;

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
            var view = convertView ?? _inflater.Inflate(Resource.Layout.item_bscan, parent, false);
            var name = Path.GetFileNameWithoutExtension(_files[position].Name);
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

            view.SetBackgroundColor(position == _selectedIndex
                ? new Color(ContextCompat.GetColor(_context, Resource.Color.tab_checked_color))
                : Color.Transparent);

            return view;
        }
    }
}
