/*
 * Provides small Android helpers. One tells whether code runs on the main thread. One reads the
 * battery percentage from the sticky battery broadcast. One stops an ongoing Bluetooth device
 * scan, but only when scan permission is granted.
 */
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.App;

namespace A1207AndroidApp.Utils
{
    public class MiscHelper
    {
        public static bool IsUIThread()
        {
            // Looper.IsCurrentThread exists only from API 23, so older versions compare the main
            // looper's thread with the current thread.
            if (!BuildHelper.IsAtLeastAPI23())
            {
                return Java.Lang.Thread.CurrentThread() == Looper.MainLooper.Thread;
            }

            // M = API 23
            return Looper.MainLooper.IsCurrentThread;
        }

        public static int GetBatteryLevel()
        {
            var filter = new IntentFilter("android.intent.action.BATTERY_CHANGED");
            // Registering a null receiver for this sticky broadcast returns the last battery
            // intent without subscribing to updates.
            Intent batteryIntent = Android.App.Application.Context.RegisterReceiver(null, filter);

            int level = batteryIntent.GetIntExtra("level", -1);
            int scale = batteryIntent.GetIntExtra("scale", -1);
            // Level over scale as a floored percentage: level 37 on a scale of 50 gives 74.
            int batteryPct = (int)System.Math.Floor(level * 100f / scale);

            return batteryPct;
        }

        public static void CancelBluetoothDiscovering(Context context)
        {
            if (!PermissionsHelper.CheckPermission(context, Android.Manifest.Permission.BluetoothScan))
            {
                return;
            }

            // The default adapter is null on devices without Bluetooth; discovery is cancelled
            // only while the adapter is enabled and scanning.
            var bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (bluetoothAdapter == null) return;

            if (bluetoothAdapter.IsEnabled)
            {
                if (bluetoothAdapter.IsDiscovering)
                {
                    bluetoothAdapter.CancelDiscovery();
                }
            }
        }
    }
}
