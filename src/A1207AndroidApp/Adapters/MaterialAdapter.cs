using System.Collections.Generic;
using A1207AndroidApp.Measures;
using A1207AndroidApp.Utils;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// A row shows the translated title and the velocity in the current unit. The row whose Id
    /// matches AppSettings.Material is marked; it is read on each GetView, so a new selection
    /// shows after NotifyDataSetChanged.
    /// </summary>
    public class MaterialAdapter : RowAdapter<Material>
    {
        public MaterialAdapter(Context context, IList<Material> materials) : base(context, materials, Resource.Layout.item_material)
        {
        }

        protected override void Bind(View view, Material material, int position)
        {
            var unit = AppSettings.Unit;

            view.FindViewById<TextView>(Resource.Id.text_material_title).Text = Translator.TranslateMaterial(_context, material.Title);
            view.FindViewById<TextView>(Resource.Id.text_material_value).Text =
                MathHelper.FormatSpeedAuto(material.Value, unit) + " " + GuiHelper.GetSpeedUnitText(_context, unit);
            MarkSelected(view, material.Id == AppSettings.Material.Id);
        }
    }
}
