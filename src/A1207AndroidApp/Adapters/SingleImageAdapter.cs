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
    public class SingleImageAdapter : RowAdapter<SingleImageAdapterItem>
    {
        public SingleImageAdapter(Context context, List<SingleImageAdapterItem> items) : base(context, items, Resource.Layout.item_single_image)
        {
        }

        protected override void Bind(View view, SingleImageAdapterItem item, int position)
        {
            view.FindViewById<ImageView>(Resource.Id.image_single).SetImageResource(item.IsSelected ? item.SelectedDrawableId : item.UnselectedDrawableId);
        }
    }
}
