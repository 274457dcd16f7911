/*
 * Base of the list adapters: it holds the item list and the row layout. GetView inflates a row
 * only when the ListView offers none to reuse, then hands it to the subclass's Bind with the item
 * at the same index. Because rows are recycled, Bind must set every view it touches on each call,
 * including the background through MarkSelected.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;

namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// A list of items, each shown by one row layout; the row index is the item's index.
    /// </summary>
    public abstract class RowAdapter<T> : BaseAdapter
    {
        protected readonly Context _context;
        private readonly LayoutInflater _inflater;
        private readonly IList<T> _items;
        private readonly int _layoutId;

        protected RowAdapter(Context context, IList<T> items, int layoutId)
        {
            _context = context;
            _inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            _items = items;
            _layoutId = layoutId;
        }

        /// <summary>
        /// Read from the list each time, so changes to it show after NotifyDataSetChanged.
        /// </summary>
        public override int Count => _items.Count;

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
            var view = convertView ?? _inflater.Inflate(_layoutId, parent, false);
            Bind(view, _items[position], position);
            return view;
        }

        protected abstract void Bind(View view, T item, int position);

        /// <summary>
        /// Marks the selected row, since ListView.SetSelection only scrolls.
        /// </summary>
        protected void MarkSelected(View view, bool selected)
        {
            // Both branches set a colour, so a recycled row that was marked before loses the mark.
            view.SetBackgroundColor(selected ? new Color(ContextCompat.GetColor(_context, Resource.Color.tab_checked_color)) : Color.Transparent);
        }
    }
}
