using System.Collections.Generic;
using A1207AndroidApp.Measures;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;

namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// A row shows the 1-based group number and its cell count. The row of
    /// ApplicationCore.CurrentData.Group is marked, since ListView.SetSelection only scrolls.
    /// </summary>
    public class GroupAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly LayoutInflater _inflater;
        private readonly IList<MeasureGroup> _groups;

        public GroupAdapter(Context context, IList<MeasureGroup> groups)
        {
            _context = context;
            _inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            _groups = groups;
        }

        public override int Count => _groups.Count;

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
            var view = convertView ?? _inflater.Inflate(Resource.Layout.item_group, parent, false);

            view.FindViewById<TextView>(Resource.Id.text_group_number).Text = (position + 1).ToString();
            view.FindViewById<TextView>(Resource.Id.text_group_cells).Text = _groups[position].Cells.Count.ToString();

            view.SetBackgroundColor(position == ApplicationCore.CurrentData.Group
                ? new Color(ContextCompat.GetColor(_context, Resource.Color.tab_checked_color))
                : Color.Transparent);

            return view;
        }
    }
}
