using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// A row shows the gauge's name, its serial and, for the connected gauge, a status text.
    /// </summary>
    public class DeviceAdapter : RowAdapter<Device>
    {
        public DeviceAdapter(Context context, List<Device> devices) : base(context, devices, Resource.Layout.item_device)
        {
        }

        protected override void Bind(View view, Device device, int position)
        {
            view.FindViewById<TextView>(Resource.Id.text_device_name).Text = device.Name;
            view.FindViewById<TextView>(Resource.Id.text_device_serial).Text = "SN " + device.Serial;
            view.FindViewById<TextView>(Resource.Id.text_device_status).Text =
                device.IsConnected ? _context.GetText(Resource.String.device_connected) : "";
        }
    }
}
