/*
 * Provides a base activity that logs each lifecycle step, checks for a Bluetooth adapter and owns
 * one reusable spinner dialog for loading states. OnCreate builds the dialog, reads the default
 * adapter, and either finishes the activity when there is none or initialises AppSettings from the
 * preferences XML. Derived activities call ShowLoading and HideLoading around long work; both do
 * nothing once the activity is finishing, and ShowLoading rebuilds the dialog if an earlier hide
 * failure dropped it.
 */
using System;

using Android.App;
using Android.Bluetooth;
using Android.Widget;
using AndroidX.AppCompat.App;

using A1207AndroidApp.Utils;
using Android.Content;
using Android.Media;

namespace A1207AndroidApp
{
    public abstract class ActivityBase : AppCompatActivity
    {
        /// <summary>
        /// The one dialog for this activity; it is null only after HideLoading caught an
        /// IllegalArgumentException.
        /// </summary>
        private ProgressDialog _loader;

        /// <summary>
        /// Null when the device reports no default Bluetooth adapter; set once in OnCreate.
        /// </summary>
        public Android.Bluetooth.BluetoothAdapter BtAdapter { private set; get; }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            LogHelper.Debug(this.Class.SimpleName + " - OnCreate");

            // The dialog is built before the Bluetooth check, so OnDestroy always has one to
            // dismiss, even when the activity finishes right away.
            InitLoader();

            // Checking if has hardware bluetooth
            BtAdapter = BluetoothAdapter.DefaultAdapter;
            // Finish only queues the close; code in a derived OnCreate after base.OnCreate still
            // runs, but AppSettings.Init is skipped on this path.
            if (HasBluetooth() == false)
            {
                Toast.MakeText(this, Resource.String.cannot_find_bluetooth_device, ToastLength.Long).Show();
                this.Finish();
                return;
            }

            AppSettings.Init(this, Resource.Xml.preferences);
        }

        protected override void AttachBaseContext(Context newBase)
        {
            // Every activity runs on the context that LocaleHelper.OnAttach returns in place of
            // the one Android supplies.
            base.AttachBaseContext(LocaleHelper.OnAttach(newBase));
        }

        protected override void OnStart()
        {
            base.OnStart();
            LogHelper.Debug(this.Class.SimpleName + " - OnStart");
        }

        protected override void OnResume()
        {
            base.OnResume();
            LogHelper.Debug(this.Class.SimpleName + " - OnResume");
        }

        protected override void OnPause()
        {
            LogHelper.Debug(this.Class.SimpleName + " - OnPause");
            base.OnPause();
        }

        protected override void OnStop()
        {
            LogHelper.Debug(this.Class.SimpleName + " - OnStop");
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            LogHelper.Debug(this.Class.SimpleName + " - OnDestroy");

            // The dialog is dismissed here so it is not left open on a destroyed activity.
            _loader?.Dismiss();

            base.OnDestroy();
        }

        /// <summary>
        /// A null or empty message keeps whatever text the dialog has; after HideLoading that text
        /// is empty.
        /// </summary>
        public void ShowLoading(string message = null)
        {
            if (this.IsFinishing == true)
                return;

            if (_loader == null)
                InitLoader();

            if (string.IsNullOrEmpty(message) == false)
            {
                _loader.SetMessage(message);
            }
            _loader.Show();
        }

        /// <summary>
        /// The message is cleared before hiding, so the next ShowLoading with no message shows a
        /// bare spinner.
        /// </summary>
        public void HideLoading()
        {
            if (this.IsFinishing == true)
                return;

            if (_loader == null)
                return;

            try
            {
                _loader.SetMessage("");
                _loader.Hide();
            }
            catch (Java.Lang.IllegalArgumentException ex)
            {
                // Dropping the reference makes the next ShowLoading build a new dialog.
                this._loader = null;
                LogHelper.Error(ex.Message);
            }
        }

        public void IntentEnableBT()
        {
            var enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
            // The result comes back to OnActivityResult with request code 1.
            this.StartActivityForResult(enableBtIntent, 1);
        }

        public bool HasBluetooth()
        {
            return (BtAdapter != null);
        }

        /// <summary>
        /// The dialog is indeterminate and cannot be dismissed by the back key or an outside tap;
        /// only HideLoading or OnDestroy closes it.
        /// </summary>
        private void InitLoader()
        {
            _loader = new ProgressDialog(this);
            _loader.SetProgressStyle(ProgressDialogStyle.Spinner);
            _loader.SetCancelable(false);
            _loader.SetCanceledOnTouchOutside(false);
            _loader.SetMessage("");
            _loader.Indeterminate = true;
        }
    }
}
