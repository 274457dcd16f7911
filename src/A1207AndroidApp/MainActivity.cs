/*
 * Hosts the main measuring screen: a pager of five pages switched by tab icons, plus a battery
 * icon, a serial number and a page title. Lifecycle methods load and save the shared MeasureData
 * held in ApplicationCore when storage permission exists. They start the Bluetooth service when
 * the adapter is on, and keep a Bluetooth state receiver registered between OnStart and OnStop.
 * SelectTab tells the service which packet type the chosen page needs and resends parameters. The
 * connection callbacks move their UI work onto the UI thread, and UpdateParameters passes each
 * packet to the visible page.
 */
namespace A1207AndroidApp
{
    using Android.App;
    using Android.Content.PM;
    using Android.Runtime;
    using Android.Widget;
    using AndroidX.AppCompat.Widget;
    using AndroidX.Core.Content;
    using AndroidX.Core.Graphics.Drawable;
    using A1207AndroidApp.Adapters;
    using A1207AndroidApp.Communication;
    using A1207AndroidApp.Controls;
    using A1207AndroidApp.Fragments;
    using A1207AndroidApp.Measures;
    using A1207AndroidApp.Utils;
    using System.Linq;
    using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

    [Activity(MainLauncher = true, ResizeableActivity = false, ConfigurationChanges = ConfigChanges.Locale | ConfigChanges.KeyboardHidden, LaunchMode = LaunchMode.SingleTask,
        ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(actions: new[] { "android.nfc.action.NDEF_DISCOVERED" }, Categories = new[] { "android.intent.category.DEFAULT" }, DataMimeType = "a1207/device")]
    public class MainActivity : ActivityBase
    {
        #region Fields

        private const int MAX_PAIRING_TIME = 10;
        private const int TIME_CHECK = 100;
        // Packet threshold for RegisterPacket: every seventh packet may trigger a parameters
        // request.
        private const int MAX_PACKET_COUNT = 7;
        // Отсчет кол-ва пришедших пакетов, по достижению порога, на устройство отправляется запрос параметров.
        protected int _packetCounter;

        // Created once in OnCreate, registered in OnStart and unregistered in OnStop, so it only
        // listens while the activity is started.
        private BTStateReceiver _btReceiver;

        // Pages are addressed by casting Page to int, both in the pager and in the adapter.
        private DisablableViewPager _viewPager;
        private ViewPagerAdapter _pageAdapter;

        protected ImageView _imageConnection;
        protected ImageView _imageDigit;
        protected ImageView _imageAscan;
        protected ImageView _imageBscan;
        protected ImageView _imageSettings;
        protected ImageView _imageBattery;
        protected TextView _textSerialNumber;
        protected TextView _textCurrentPage;

        #endregion Fields

        #region Properties

        // Saved under the "page" key in OnSaveInstanceState and read back in OnCreate, so the
        // selected tab survives recreation.
        public Page CurrentTab { get; protected set; }

        #endregion Properties

        #region Overridings

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            if (bundle != null)
            {
                CurrentTab = (Page)bundle.GetInt("page");
            }
            else
            {
                CurrentTab = Page.Connectivity;
            }

            SetContentView(Resource.Layout.main);

            var toolbar = FindViewById<Toolbar>(Resource.Id.tool_bar);
            this.SetSupportActionBar(toolbar);

            _imageBattery = FindViewById<ImageView>(Resource.Id.image_battery);

            // This first icon comes from MiscHelper. UpdateParameters later replaces it with the
            // level reported in each device packet.
            _imageBattery.SetImageResource(GuiHelper.GetBatteryIcon(MiscHelper.GetBatteryLevel()));

            _textSerialNumber = FindViewById<TextView>(Resource.Id.text_serial_number);
            _textSerialNumber.Text = "";
            _textCurrentPage = FindViewById<TextView>(Resource.Id.text_current_page);
            _textCurrentPage.Text = "";

            // SetupTabs must run before SetupViewPager. SetupViewPager ends in SelectTab, which
            // tints the tab images and writes the title text, so those views must already be
            // found.
            SetupTabs();
            _viewPager = FindViewById<DisablableViewPager>(Resource.Id.view_pager);
            SetupViewPager();



            _btReceiver = new BTStateReceiver(this);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Data is loaded from file only when none is held yet. If loading is not allowed or
            // returns null, the next step falls back to an empty MeasureData, so CurrentData is
            // never null after OnStart.
            if (PermissionsHelper.CheckStoragePermission(this) && ApplicationCore.CurrentData == null)
            {
                ApplicationCore.CurrentData = FileHelper.LoadDataFromFile();
            }

            if (ApplicationCore.CurrentData == null)
            {
                ApplicationCore.CurrentData = new MeasureData();
            }

            // With Bluetooth off, measuring is not started here. OnActivityResult starts it when
            // request code 1 returns Ok.
            if (BtAdapter.IsEnabled)
            {
                InitMeasuring();
            }

            Android.Content.IntentFilter filter = new Android.Content.IntentFilter();
            filter.AddAction("android.bluetooth.adapter.action.STATE_CHANGED");
            RegisterReceiver(_btReceiver, filter);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The storage permission is only requested once AppSettings reports all other
            // permissions as granted. The outcome arrives in OnRequestPermissionsResult or
            // OnActivityResult, which load the data.
            if (AppSettings.CheckAllPermissions(this) && !PermissionsHelper.CheckStoragePermission(this))
            {
                PermissionsHelper.RequestManageExternalStoragePermission(this);
            }
        }

        protected override void OnStop()
        {
            // Pairs with the registration in OnStart.
            UnregisterReceiver(_btReceiver);

            // Measurement data is written to file on every stop while storage permission is held.
            if (PermissionsHelper.CheckStoragePermission(this) && ApplicationCore.CurrentData != null)
            {
                FileHelper.SaveMeasureData(ApplicationCore.CurrentData);
            }

            base.OnStop();
        }

        protected override void OnDestroy()
        {
            // The Bluetooth service is disposed with this activity, so the connection does not
            // outlive it.
            ApplicationCore.DisposeService();
            base.OnDestroy();
        }

        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Android.Content.Intent data)
        {
            // Request code 1 carries the answer to the Bluetooth enable request. A refusal only
            // shows a toast; the activity keeps running.
            if (requestCode == 1)
            {
                if (resultCode == Result.Ok)
                {
                    InitMeasuring();
                }
                else
                {
                    Toast.MakeText(this, Resource.String.app_not_work_without_bt_error, ToastLength.Long).Show();
                }
            }
            else if (requestCode == (int)PermissionRequest.Storage)
            {
                // A storage grant reloads the data from file and replaces whatever CurrentData
                // held; without the permission the activity closes.
                if (PermissionsHelper.CheckStoragePermission(this))
                {
                    ApplicationCore.CurrentData = FileHelper.LoadDataFromFile();
                }
                else
                {
                    Toast.MakeText(this, Resource.String.no_permission_error, ToastLength.Long).Show();
                    Finish();
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Codes that match no case skip the switch and only reach the base call.
            var request = (PermissionRequest)requestCode;

            switch (request)
            {
                case PermissionRequest.Storage:
                    if (!PermissionsHelper.CheckStoragePermission(this))
                    {
                        PermissionsHelper.RequestManageExternalStoragePermission(this);
                    }
                    else
                    {
                        ApplicationCore.CurrentData = FileHelper.LoadDataFromFile();
                    }
                    break;

                case PermissionRequest.BluetoothDevice:
                    // A single denied permission is enough to show the toast and close the
                    // activity. The return also skips the base call.
                    foreach (Permission grantResult in grantResults)
                    {
                        if (grantResult == Permission.Denied)
                        {
                            Toast.MakeText(this, Resource.String.no_permission_error, ToastLength.Long).Show();
                            Finish();

                            return;
                        }
                    }
                    break;

                case PermissionRequest.All:
                    // The same denial check as for Bluetooth. After it passes, storage is handled
                    // as in the Storage case.
                    foreach (Permission grantResult in grantResults)
                    {
                        if (grantResult == Permission.Denied)
                        {
                            Toast.MakeText(this, Resource.String.no_permission_error, ToastLength.Long).Show();
                            Finish();
                            return;
                        }
                    }

                    if (!PermissionsHelper.CheckStoragePermission(this))
                    {
                        PermissionsHelper.RequestManageExternalStoragePermission(this);
                    }
                    else
                    {
                        ApplicationCore.CurrentData = FileHelper.LoadDataFromFile();
                    }

                    break;
            }

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnSaveInstanceState(Android.OS.Bundle outState)
        {
            outState.PutInt("page", (int)CurrentTab);
            base.OnSaveInstanceState(outState);
        }

        #endregion Overridings

        #region Methods

        // Each tab icon selects its page on click; the tint and pager position follow from
        // SelectTab.
        protected void SetupTabs()
        {
            _imageConnection = FindViewById<ImageView>(Resource.Id.image_tab_connect);
            _imageConnection.Click += (sender, args) => SelectTab(Page.Connectivity);

            _imageDigit = FindViewById<ImageView>(Resource.Id.image_tab_digit);
            _imageDigit.Click += (sender, args) => SelectTab(Page.Digit);

            _imageAscan = FindViewById<ImageView>(Resource.Id.image_tab_ascan);
            _imageAscan.Click += (sender, args) => SelectTab(Page.Ascan);

            _imageBscan = FindViewById<ImageView>(Resource.Id.image_tab_bscan);
            _imageBscan.Click += (sender, args) => SelectTab(Page.Bscan);

            _imageSettings = FindViewById<ImageView>(Resource.Id.image_tab_settings);
            _imageSettings.Click += (sender, args) => SelectTab(Page.Settings);
        }

        protected void SetupViewPager()
        {
            _pageAdapter = new ViewPagerAdapter(SupportFragmentManager);
            _pageAdapter.AddPage(Page.Connectivity, new ViewPageInfo() { Fragment = new PageConnectivity(), TitleID = Resource.String.connection });
            _pageAdapter.AddPage(Page.Digit, new ViewPageInfo() { Fragment = new PageDigit(), TitleID = Resource.String.digital });
            _pageAdapter.AddPage(Page.Ascan, new ViewPageInfo() { Fragment = new PageAscan(), TitleID = Resource.String.a_scan });
            _pageAdapter.AddPage(Page.Bscan, new ViewPageInfo() { Fragment = new PageBscan(), TitleID = Resource.String.b_scan });
            _pageAdapter.AddPage(Page.Settings, new ViewPageInfo() { Fragment = new SettingsFragment(), TitleID = Resource.String.settings });

            // With the offscreen limit equal to the page count, all five pages stay attached while
            // the user switches between them.
            _viewPager.Adapter = _pageAdapter;
            _viewPager.OffscreenPageLimit = _pageAdapter.Count;

            // Applies the tab restored in OnCreate, or Connectivity on a fresh start.
            SelectTab(CurrentTab);
        }

        // Steps run in a fixed order: record the tab, tint the icons, move the pager, set the
        // title, initialise the page, choose the packet type, then send parameters. For example,
        // selecting Ascan asks the service for FullVectorRealMode and Digit asks for NoVectorAuto.
        // Bscan, Connectivity and Settings all use NoVectorRealMode. Without a service, only the
        // UI changes.
        public void SelectTab(Page page)
        {
            CurrentTab = page;
            CheckTabs();

            _viewPager?.SetCurrentItem((int)CurrentTab, true);

            var fragment = _pageAdapter.GetItem((int)CurrentTab);
            int titleId = _pageAdapter.GetTitle((int)CurrentTab);
            _textCurrentPage.Text = GetText(titleId);

            LogHelper.Debug("Page selected: " + fragment?.Class);

            var service = ApplicationCore.Service;

            // Any FragmentBase page is initialised on every selection, not only the first time.
            if (fragment is FragmentBase fragmentBase)
            {
                fragmentBase.Init();

                if (service != null)
                {
                    if (fragment is PageDigit)
                    {
                        service.PacketType = PacketTypeEnum.NoVectorAuto;
                    }

                    if (fragment is PageAscan)
                    {
                        service.PacketType = PacketTypeEnum.FullVectorRealMode;
                    }

                    if (fragment is PageBscan)
                    {
                        service.PacketType = PacketTypeEnum.NoVectorRealMode;
                    }

                    if (fragment is PageConnectivity)
                    {
                        service.PacketType = PacketTypeEnum.NoVectorRealMode;
                    }
                }
            }
            else if (fragment is SettingsFragment settingsFragment)
            {
                settingsFragment.Init();

                if (service != null)
                {
                    service.PacketType = PacketTypeEnum.NoVectorRealMode;
                }
            }

            // Устройству нужно каждый раз заново сообщить свой режим работы, на нажатие кнопки в приложении.
            service?.SendParameters();
        }

        public void CheckTabs()
        {
            CheckTabItem(_imageConnection, CurrentTab == Page.Connectivity);
            CheckTabItem(_imageDigit, CurrentTab == Page.Digit);
            CheckTabItem(_imageAscan, CurrentTab == Page.Ascan);
            CheckTabItem(_imageBscan, CurrentTab == Page.Bscan);
            CheckTabItem(_imageSettings, CurrentTab == Page.Settings);
        }

        // Both colours are looked up on every call, and the tint is applied to the icon's current
        // drawable.
        private void CheckTabItem(ImageView item, bool isChecked)
        {
            int activeColor = ContextCompat.GetColor(this, Resource.Color.tab_checked_color);
            int normalColor = ContextCompat.GetColor(this, Resource.Color.secondary_text);
            DrawableCompat.SetTint(item.Drawable, isChecked ? activeColor : normalColor);
        }

        // Returns early when a service already exists, so repeated OnStart calls do not create a
        // second one. It also returns early in debug mode, so no service is created and no debug
        // toast is shown from here.
        public void InitMeasuring()
        {
            if (ApplicationCore.HasService || AppSettings.IsDebugEnabled)
            {
                return;
            }

            ApplicationCore.InitService(this);

            StartMeasuring();
        }

        public void StartMeasuring()
        {
            if (AppSettings.IsDebugEnabled)
            {
                Toast.MakeText(this, Resource.String.debug_mode_enabled, ToastLength.Short).Show();
                return;
            }

            // An empty target address means no device is chosen, and the user is sent to the
            // Connectivity page instead.
            string address = AppSettings.DeviceToConnect;

            if (!string.IsNullOrEmpty(address))
            {
                // The device object is only used to check whether it is in the bonded set.
                var device = BtAdapter.GetRemoteDevice(address);

                if (!ApplicationCore.HasService)
                {
                    ApplicationCore.InitService(this);
                }

                // Already connected to this same address: nothing to do, and no loading indicator
                // is shown.
                if (ApplicationCore.IsServiceConnected && ApplicationCore.Service.IsConnectedTo(address))
                {
                    return;
                }

                // The loading indicator stays up until HandleDeviceConnected, HandleDeviceFailed
                // or OnConnectionError hides it.
                ShowLoading(GetText(Resource.String.connecting));

                var bondedDevices = BtAdapter.BondedDevices;

                // Bonded devices connect through ConnectBonded; any other address is treated as a
                // Bluetooth LE device.
                if (bondedDevices.Contains(device))
                {
                    ApplicationCore.Service.ConnectBonded(address);
                }
                else
                {
                    ApplicationCore.Service.ConnectLE(address);
                }
            }
            else
            {
                SelectTab(Page.Connectivity);
            }
        }

        // Returns the user to the Connectivity page and clears the loading indicator before
        // reporting the error.
        protected void OnConnectionError()
        {
            SelectTab(Page.Connectivity);
            HideLoading();
            Toast.MakeText(this, Resource.String.connect_device_error, ToastLength.Short).Show();
        }

        public void CancelMeasuring()
        {
            // Only the connection is closed; the service object stays in ApplicationCore.
            if (ApplicationCore.HasService)
            {
                // Минимальный функционал для корректных соединений.
                ApplicationCore.Service.Disconnect();
            }
        }

        public void UpdateConnectivityList()
        {
            // Refreshes the device list only if the Connectivity slot holds a PageConnectivity.
            if (_pageAdapter.GetItem((int)Page.Connectivity) is PageConnectivity page)
            {
                page.UpdateGUIElements();
            }
        }

        // Only the page currently shown receives the packet. Measure runs on the caller's thread,
        // while the battery icon update is posted to the UI thread.
        public void UpdateParameters(Packet packet)
        {
            RegisterPacket();

            if (_pageAdapter.GetItem((int)CurrentTab) is FragmentBase fragment)
            {
                fragment.Measure(packet);
            }

            RunOnUiThread(() =>
            {
                _imageBattery?.SetImageResource(GuiHelper.GetBatteryIcon(packet.BatteryLevel));
            });
        }

        protected void RegisterPacket()
        {
            // Отсчет пакетов от устройства, чтобы не слать запрос параметров после каждого пришедшего пакета, - только раз в MAX_PACKET_COUNT приходов.
            _packetCounter++;

            // Example: packets one to six only raise the counter; the seventh resets it to 0 and
            // requests parameters. The reset happens even when the connection is not a bonded one,
            // so LE connections get no periodic request from here.
            if (_packetCounter == MAX_PACKET_COUNT)
            {
                _packetCounter = 0;

                if (ApplicationCore.IsServiceConnectedBonded)
                {
                    ApplicationCore.Service.SendParameters();
                }
            }
        }

        // The loading indicator is hidden even when the failed address is not the pending one.
        public void HandleDeviceFailed(string address)
        {
            RunOnUiThread(() =>
            {
                Toast.MakeText(this, Resource.String.device_lost, ToastLength.Short).Show();
                SetDeviceFailed(address);
                HideLoading();
            });
        }

        public void HandleDeviceLost(string address)
        {
            RunOnUiThread(() =>
            {
                SetDeviceLost(address);
            });
        }

        // SendParameters runs on the calling thread, so it may run before the queued UI update.
        public void HandleDeviceConnected(string address)
        {
            RunOnUiThread(() =>
            {
                SetDeviceConnected(address);
                HideLoading();
            });

            if (ApplicationCore.HasService)
            {
                ApplicationCore.Service.SendParameters();
            }
        }

        // Ignores failures for any address other than the pending target. Clearing the target
        // stops StartMeasuring from retrying that device on the next start.
        protected void SetDeviceFailed(string address)
        {
            if (address != AppSettings.DeviceToConnect)
            {
                return;
            }

            AppSettings.DeviceToConnect = "";
            _textSerialNumber.Text = "";
            SelectTab(Page.Connectivity);
            UpdateConnectivityList();
        }

        // Matches against the connected device rather than the pending one, so a lost connection
        // to an older device is ignored.
        protected void SetDeviceLost(string address)
        {
            if (address != AppSettings.ConnectedDevice)
            {
                return;
            }

            AppSettings.ConnectedDevice = "";

            _textSerialNumber.Text = "";
            SelectTab(Page.Connectivity);
            UpdateConnectivityList();
        }

        // The pending target is cleared and the address stored as connected. The serial number is
        // then looked up from the Connectivity page and shown with the "SN " prefix, or left blank
        // when none is known.
        protected void SetDeviceConnected(string address)
        {
            AppSettings.DeviceToConnect = "";
            AppSettings.ConnectedDevice = address;
            UpdateConnectivityList();

            if (_pageAdapter.GetItem((int)Page.Connectivity) is PageConnectivity page)
            {
                string sn = page.GetSerialNumber(address);
                if (string.IsNullOrEmpty(sn))
                {
                    _textSerialNumber.Text = "";
                }
                else
                {
                    _textSerialNumber.Text = "SN " + sn;
                }
            }
            else
            {
                _textSerialNumber.Text = "";
            }
        }

        #endregion Methods

        #region Nested class

        // Broadcast receiver for BT state.
        internal class BTStateReceiver : Android.Content.BroadcastReceiver
        {
            /// <summary>
            /// Holds the activity it was created for, so it can ask that activity to re-enable
            /// Bluetooth.
            /// </summary>
            private readonly MainActivity _activity;

            public BTStateReceiver(MainActivity activity)
            {
                _activity = activity;
            }

            /// <summary>
            /// Only the Off state is acted on. Other states, and the -1 default when the extra is
            /// missing, are ignored. When Bluetooth turns off, a toast is shown and the activity is
            /// asked to enable it again.
            /// </summary>
            public override void OnReceive(Android.Content.Context context, Android.Content.Intent intent)
            {
                string action = intent.Action;

                if (action.Equals("android.bluetooth.adapter.action.STATE_CHANGED")) // Bluetooth
                {
                    var state = (BluetoothState)intent.GetIntExtra("android.bluetooth.adapter.extra.STATE", -1);

                    switch (state)
                    {
                        case BluetoothState.Off:
                            Toast.MakeText(context, Resource.String.bt_activation_request, ToastLength.Short).Show();
                            _activity.IntentEnableBT();
                            break;
                    }
                }
            }
        }

        #endregion Nested Classes
    }
}
