// Stand-in for the Android platform (Mono.Android): Android.App (application, activities, dialogs, attributes).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Platform;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool AllowBackup { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }

        public bool ResizeableActivity { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataMimeType { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Application : ContextWrapper
    {
        public Application()
        {
        }

        protected Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public static Context Context { get; internal set; }
    }

    public class Activity : ContextWrapper
    {
        internal readonly Window Window_;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal object CallerFragment;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal int State;

        public Activity()
        {
            Window_ = new Window(this);
        }

        public Intent Intent { get; set; }

        public Window Window => Window_;

        public bool IsFinishing { get; internal set; }

        public ScreenOrientation RequestedOrientation { get; set; }

        /// <summary>
        /// Each read makes a new inflater, where Android returns the one inflater of the activity's
        /// window every time.
        /// </summary>
        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        public override Java.Lang.Object GetSystemService(string name) => name == LayoutInflaterService ? new LayoutInflater(this) : base.GetSystemService(name);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) => Window_.DecorView.RestoreHierarchyState(savedInstanceState);

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPostResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState) => Window_.DecorView.SaveHierarchyState(outState);

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed() => Finish();

        // Calls for the activity manager (Phone), which drives the lifecycle.
        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal virtual void AfterCreate()
        {
        }
        internal void PerformStart() => OnStart();
        internal void PerformRestore(Bundle state) => OnRestoreInstanceState(state);
        internal void PerformResume()
        {
            OnResume();
            OnPostResume();
        }
        internal void PerformPause() => OnPause();
        internal void PerformSave(Bundle state) => OnSaveInstanceState(state);
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal virtual void DeliverResult(object fragment, int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
        internal void DeliverPermissions(int requestCode, string[] permissions, Permission[] results) => OnRequestPermissionsResult(requestCode, permissions, results);

        public void SetContentView(int layoutResID)
        {
            Window_.Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window_.Content, true);
        }

        public T FindViewById<T>(int id) where T : View => Window_.DecorView.FindViewById<T>(id);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Phone.Post(() => Phone.Destroy(this));
        }

        public void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivity(this, null, intent, requestCode);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Phone.Post(action);
        }

        public void Recreate() => Phone.Post(() => Phone.Recreate(this));
    }

    public class Dialog : Java.Lang.Object
    {
        internal bool Cancelable = true;

        protected Dialog(Context context)
        {
            Context = context;
        }

        internal Context Context { get; }

        internal bool IsShowing => Phone.Windows.Contains(this);

        public void Show() => Phone.ShowWindow(this);

        /// <summary>
        /// Hide removes the window just as Dismiss does, so IsShowing turns false; on Android a
        /// hidden dialog stays alive and Show makes it visible again.
        /// </summary>
        public void Hide() => Phone.RemoveWindow(this);

        public void Dismiss() => Phone.RemoveWindow(this);

        /// <summary>
        /// Cancel only dismisses here; Android also calls the dialog's cancel listener before
        /// dismissing.
        /// </summary>
        public void Cancel() => Dismiss();

        public void SetCancelable(bool flag) => Cancelable = flag;

        /// <summary>
        /// The flag is ignored and not stored, unlike Android, which cancels the dialog on a touch
        /// outside it when this is true.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }
    }

    // What an alert dialog shows and which handler each of its parts calls; both AlertDialog kinds use it.
    internal sealed class AlertParams
    {
        internal string Title;
        internal string Message;
        internal View View;
        internal bool Cancelable = true;
        internal IListAdapter Items;
        internal int CheckedItem = -1;
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        internal readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        internal readonly Dictionary<int, Button> ButtonViews = new Dictionary<int, Button>();
        internal ListView ItemList;

        // Builds the dialog's buttons and item list, as the dialog's own layout would hold them.
        internal void Build(Dialog dialog, Context context)
        {
            foreach (var entry in Buttons)
            {
                int which = entry.Key;
                var handler = entry.Value.Handler;
                var button = new Button(context) { Text = entry.Value.Text };
                button.InternalClick = () =>
                {
                    handler?.Invoke(dialog, new DialogClickEventArgs(which));
                    dialog.Dismiss();
                };
                ButtonViews[which] = button;
            }
            if (Items != null)
            {
                ItemList = new ListView(context) { Adapter = Items };
                ItemList.ItemClick += (s, e) =>
                {
                    CheckedItem = e.Position;
                    ItemHandler?.Invoke(dialog, new DialogClickEventArgs(e.Position));
                };
            }
            dialog.SetCancelable(Cancelable);
        }
    }

    public class AlertDialog : Dialog
    {
        internal AlertParams Params;

        protected AlertDialog(Context context) : base(context)
        {
        }

        public Button GetButton(int whichButton) => Params != null && Params.ButtonViews.TryGetValue(whichButton, out var b) ? b : null;

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private readonly AlertParams _params = new AlertParams();

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder SetMessage(string message)
            {
                _params.Message = message;
                return this;
            }

            public Builder SetTitle(string title)
            {
                _params.Title = title;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                _params.Cancelable = cancelable;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _params.Buttons[(int)DialogButtonType.Positive] = (text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _params.Buttons[(int)DialogButtonType.Negative] = (text, handler);
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context) { Params = _params };
                _params.Build(dialog, _context);
                return dialog;
            }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        internal string Message { get; private set; } = "";

        public bool Indeterminate { get; set; }

        /// <summary>
        /// The style is ignored, unlike Android, where Horizontal shows a progress bar instead of
        /// the spinner.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style)
        {
        }

        public void SetMessage(string message)
        {
            Message = message ?? "";
            if (IsShowing)
                Phone.Loading(Message);
        }
    }
}
