using Android.Bluetooth;

namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// One gauge in the device list. A class, because the page changes IsConnected on the items of
    /// its lists.
    /// </summary>
    public class Device
    {
        public string Name { get; set; }

        public string Serial { get; set; }

        public string Address { get; set; }

        public bool IsConnected { get; set; }

        public BluetoothDevice Peripheral { get; set; }
    }
}
