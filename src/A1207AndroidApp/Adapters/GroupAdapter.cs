using System.Collections.Generic;
using A1207AndroidApp.Measures;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// A row shows the 1-based group number and its cell count; the row of
    /// ApplicationCore.CurrentData.Group is marked.
    /// </summary>
    public class GroupAdapter : RowAdapter<MeasureGroup>
    {
        public GroupAdapter(Context context, IList<MeasureGroup> groups) : base(context, groups, Resource.Layout.item_group)
        {
        }

        protected override void Bind(View view, MeasureGroup group, int position)
        {
            view.FindViewById<TextView>(Resource.Id.text_group_number).Text = (position + 1).ToString();
            view.FindViewById<TextView>(Resource.Id.text_group_cells).Text = group.Cells.Count.ToString();
            MarkSelected(view, position == ApplicationCore.CurrentData.Group);
        }
    }
}
