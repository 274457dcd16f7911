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
    /// A row shows the translated title and the velocity in the current unit. The row whose Id
    /// matches AppSettings.Material is marked; it is read on each GetView, so a new selection
    /// shows after NotifyDataSetChanged.
    /// </summary>
    public class MaterialAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly LayoutInflater _inflater;
        private readonly IList<Material> _materials;

        public MaterialAdapter(Context context, IList<Material> materials)
        {
            _context = context;
            _inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            _materials = materials;
        }

        public override int Count => _materials.Count;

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
            var view = convertView ?? _inflater.Inflate(Resource.Layout.item_material, parent, false);
            var material = _materials[position];
            var unit = AppSettings.Unit;

            view.FindViewById<TextView>(Resource.Id.text_material_title).Text = Translator.TranslateMaterial(_context, material.Title);
            view.FindViewById<TextView>(Resource.Id.text_material_value).Text =
                MathHelper.FormatSpeedAuto(material.Value, unit) + " " + GuiHelper.GetSpeedUnitText(_context, unit);

            view.SetBackgroundColor(material.Id == AppSettings.Material.Id
                ? new Color(ContextCompat.GetColor(_context, Resource.Color.tab_checked_color))
                : Color.Transparent);

            return view;
        }
    }
}
