/*
 * Lists paired and nearby Bluetooth devices whose name has the form "A1207:serial" and lets the
 * user pick one to measure with. Update checks that Bluetooth is on and that the scan and connect
 * permissions are granted. It then reloads the paired devices, keeps at most one known LE entry,
 * and starts a low-latency LE scan that a one-shot timer stops after 3 seconds. Each device found
 * goes through AddItem into one of two lists, and UpdateGUIElements merges them into _devices,
 * marks the connected one and rebinds the list view. A list click stores the chosen address and
 * asks the main activity to start measuring.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using A1207AndroidApp.Adapters;
using A1207AndroidApp.Utils;
using Timer = System.Timers.Timer;

namespace A1207AndroidApp.Fragments
{
    /// <summary>
    /// The "Devices" page.
    /// </summary>
    public class PageConnectivity : FragmentBase
    {
        protected override void AfterInit()
        {
            // Skips the refresh when the fragment has no view, because the views and lists set up
            // in OnViewCreated would not exist.
            if (View == null)
            {
                return;
            }

            Update();

            base.AfterInit();
        }

        /// <summary>
        /// Empties and refills only the bonded list; LE entries found by scanning are left as they
        /// are.
        /// </summary>
        protected void UpdateBondedDevices()
        {
            if (BtAdapter == null || !BtAdapter.IsEnabled)
            {
                return;
            }

            if (BtAdapter.IsDiscovering)
            {
                BtAdapter.CancelDiscovery();
            }

            _devicesBonded.Clear();

            var pairedDevices = BtAdapter.BondedDevices;
            foreach (var device in pairedDevices)
            {
                // Paired devices pass the same name filter and duplicate check as scan results, so
                // an address already in the LE list is not added again as bonded.
                AddItem(device, false);
            }
        }

        /// <summary>
        /// Returns early until OnViewCreated has created the lists. It rebuilds _devices as the
        /// bonded entries followed by the LE entries, and ListDevices_ItemClick indexes this order
        /// by list position.
        /// </summary>
        public void UpdateGUIElements()
        {
            if (_devicesBonded == null || _devicesLE == null)
            {
                return;
            }
            
            if (_devices == null)
            {
                return;
            }

            var connectedDevice = AppSettings.ConnectedDevice;

            _devices.Clear();
            _devices.AddRange(_devicesBonded);
            _devices.AddRange(_devicesLE);
            foreach (var device in _devices)
            {
                // An entry is marked connected only while the service is connected and its address
                // equals the stored connected address; all other entries are reset to false.
                if (ApplicationCore.IsServiceConnected && connectedDevice == device.Address)
                {
                    device.IsConnected = true;
                }
                else
                {
                    device.IsConnected = false;
                }
            }
            
            // Activity is null while the fragment is not attached; in that case only the lists are
            // updated and the list view is not rebound.
            var context = Activity;
            if (context != null)
            {
                _listDevices.Adapter = new DeviceAdapter(context, _devices);
            }
        }

        /// <summary>
        /// Example: the name " A1207:0123 " is trimmed and split into "A1207" and "0123", giving
        /// Name "A1207" and Serial "0123". A bare "A1207" or any other prefix is skipped, as are
        /// devices with no name or with an address already in either list.
        /// </summary>
        protected void AddItem(BluetoothDevice device, bool isLE)
        {
            if (string.IsNullOrEmpty(device.Name))
            {
                return;
            }
            
            var item = GetDeviceByAddress(device.Address);
            if (item != null)
            {
                return;
            }
        
            var nameParts = device.Name.Trim().Split(':');
            var devName = nameParts[0];
            if (nameParts.Length < 2 || devName != "A1207")
            {
                return;
            }
        
            var devSerial = nameParts[1];
            var newItem = new Device
            {
                Name = devName,
                Serial = devSerial,
                Address = device.Address,
                IsConnected = false,
                Peripheral = device,
            };

            if (isLE)
            {
                _devicesLE.Add(newItem);
            }
            else
            {
                _devicesBonded.Add(newItem);
            }
        }

        /// <summary>
        /// Searches the bonded devices before the LE devices and returns the first address match,
        /// or null if there is none.
        /// </summary>
        protected Device GetDeviceByAddress(string address)
        {
            for (var i = 0; i < _devicesBonded.Count; i++)
            {
                var device = _devicesBonded[i];
                if (device.Address == address)
                {
                    return device;
                }
            }
            for (var i = 0; i < _devicesLE.Count; i++)
            {
                var device = _devicesLE[i];
                if (device.Address == address)
                {
                    return device;
                }
            }

            return null;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.FragmentConnectivity, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _refresh = view.FindViewById<ImageView>(Resource.Id.image_refresh);
            _refresh.Click += (sender, args) => { Update(); };

            _listDevices = view.FindViewById<ListView>(Resource.Id.listview_devices_list);
            _listDevices.Adapter = new DeviceAdapter(Activity, new List<Device>());
            _listDevices.ItemClick += ListDevices_ItemClick;

            // DefaultAdapter can be null on hardware without Bluetooth, which is why BtAdapter is
            // null-checked where it is used.
            BtAdapter = BluetoothAdapter.DefaultAdapter;

            _scanCallback = new BleScanCallback();
            _scanCallback.DeviceFound += ScanCallbackOnDeviceFound;

            _scanTimer = new Timer();
            _scanTimer.Enabled = false;
            // With AutoReset false the timer fires once per Start, so each Update gets a single
            // 3-second scan window.
            _scanTimer.AutoReset = false;
            _scanTimer.Interval = 3 * 1000; // 3 seconds
            _scanTimer.Elapsed += ScanTimerOnElapsed;

            // The lists are created at the end of the view setup, and UpdateGUIElements returns
            // until they exist.
            _devicesBonded = new List<Device>();
            _devicesLE = new List<Device>();
            _devices = new List<Device>();
        }

        public override void OnStart()
        {
            base.OnStart();
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        /// <summary>
        /// Update all available devices.
        /// </summary>
        public void Update()
        {
            // When Bluetooth is off, the activity is asked to enable it and this call ends without
            // scanning.
            if (BtAdapter != null && !BtAdapter.IsEnabled)
            {
                ((ActivityBase)Activity).IntentEnableBT();
                return;
            }
            
            if (!PermissionsHelper.CheckPermission(Context, Android.Manifest.Permission.BluetoothScan))
            {
                return;
            }
            
            if (!PermissionsHelper.CheckPermission(Context, Android.Manifest.Permission.BluetoothConnect))
            {
                return;
            }
            
            // This first UpdateGUIElements refreshes IsConnected on all entries, so the loop below
            // sees the current connection state.
            UpdateBondedDevices();
            UpdateGUIElements();
            _scanner = BtAdapter?.BluetoothLeScanner;
            if (_scanner == null)
            {
                return;
            }
            
            // Stopping the timer first means a refresh during a running scan restarts the 3-second
            // window, instead of the old timer stopping the new scan early.
            _scanTimer.Stop();
            
            // If several LE entries match, the last one wins in each loop, and a connected entry
            // is preferred over the one stored as DeviceToConnect.
            Device device = null;
            foreach (var item in _devicesLE)
            {
                if (item.IsConnected)
                {
                    device = item;
                }
            }

            if (device == null)
            {
                foreach (var item in _devicesLE)
                {
                    if (item.Address == AppSettings.DeviceToConnect)
                    {
                        device = item;
                    }
                }
            }

            // All other LE entries are dropped so the list is refilled only from this scan, while
            // the chosen device stays visible.
            _devicesLE.Clear();
            LogHelper.Debug("Clear LE devices");
            if (device != null)
            {
                _devicesLE.Add(device);
            }
            
            UpdateGUIElements();
            
            var settings = new ScanSettings.Builder()
                .SetScanMode(ScanMode.LowLatency)
                .SetCallbackType(ScanCallbackType.AllMatches)
                .SetMatchMode(BluetoothScanMatchMode.Aggressive)
                .SetReportDelay(0)
                .Build();
            
            // A null filter list reports every advertiser, and AddItem does the filtering by name.
            // A report delay of 0 delivers each result at once through OnScanResult rather than in
            // batches.
            _scanner.StartScan(null, settings, _scanCallback);
            _scanTimer.Start();
        }

        /// <summary>
        /// Returns an empty string, not null, when the address is in neither list.
        /// </summary>
        public string GetSerialNumber(string address)
        {
            var device = GetDeviceByAddress(address);
            if (device != null)
            {
                return device.Serial;
            }

            return "";
        }

        private class BleScanCallback : ScanCallback
        {
            public event Action<BluetoothDevice> DeviceFound;

            public override void OnBatchScanResults(IList<ScanResult> results)
            {
            }

            public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
            {
                DeviceFound?.Invoke(result.Device);
            }

            public override void OnScanFailed([GeneratedEnum] ScanFailure errorCode)
            {
            }
        }

        private void ScanCallbackOnDeviceFound(BluetoothDevice device)
        {
            // Only devices reported as LE type are added, so dual-mode devices are ignored here;
            // each accepted result rebinds the list at once.
            if (device != null && device.Type == BluetoothDeviceType.Le)
            {
                AddItem(device, true);
                UpdateGUIElements();
            }
        }
        
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread; this handler only stops the
        /// scan and does not touch any views.
        /// </summary>
        private void ScanTimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            if (_scanner == null)
            {
                return;
            }
            
            _scanner.StopScan(_scanCallback);
        }
        
        private void ListDevices_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The pending address is cleared and the list rebuilt before the clicked entry is
            // read, so e.Position indexes the rebuilt _devices.
            AppSettings.DeviceToConnect = "";
            UpdateGUIElements();
            
            var index = e.Position;
            var item = _devices[index];
            if (item == null)
            {
                return;
            }

            var address = item.Address;
            if (string.IsNullOrEmpty(address))
            {
                return;
            }
            
            LogHelper.Debug("Switch to device: " + address);
            // The address is stored first so that it is already set when StartMeasuring runs.
            AppSettings.DeviceToConnect = address;
            var activity = (MainActivity)Activity;
            activity.StartMeasuring();
        }
        
        protected BluetoothAdapter BtAdapter;
        protected ImageView _refresh;
        protected ListView _listDevices;
        protected List<Device> _devicesBonded;
        protected List<Device> _devicesLE;
        protected List<Device> _devices;
        private BluetoothLeScanner _scanner;
        private BleScanCallback _scanCallback;
        private Timer _scanTimer;
    }
}
