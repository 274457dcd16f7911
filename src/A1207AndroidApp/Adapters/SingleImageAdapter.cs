using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// Each row is one image, the selected or the unselected drawable of its item. Row index equals
    /// list index, so a dialog's Which indexes the list given here.
    /// </summary>
    public class SingleImageAdapter : BaseAdapter
    {
        private readonly LayoutInflater _inflater;
        private readonly List<SingleImageAdapterItem> _items;

        public SingleImageAdapter(Context context, List<SingleImageAdapterItem> items)
        {
            _inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            _items = items;
        }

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
            var view = convertView ?? _inflater.Inflate(Resource.Layout.item_single_image, parent, false);
            var item = _items[position];

            view.FindViewById<ImageView>(Resource.Id.image_single).SetImageResource(item.IsSelected ? item.SelectedDrawableId : item.UnselectedDrawableId);

            return view;
        }
    }
}
