using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// A row shows the gauge's name, its serial and, for the connected gauge, a status text.
    /// </summary>
    public class DeviceAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly LayoutInflater _inflater;
        private readonly List<Device> _devices;

        public DeviceAdapter(Context context, List<Device> devices)
        {
            _context = context;
            _inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            _devices = devices;
        }

        public override int Count => _devices.Count;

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
            var view = convertView ?? _inflater.Inflate(Resource.Layout.item_device, parent, false);
            var device = _devices[position];

            view.FindViewById<TextView>(Resource.Id.text_device_name).Text = device.Name;
            view.FindViewById<TextView>(Resource.Id.text_device_serial).Text = "SN " + device.Serial;
            view.FindViewById<TextView>(Resource.Id.text_device_status).Text =
                device.IsConnected ? _context.GetText(Resource.String.device_connected) : "";

            return view;
        }
    }
}
