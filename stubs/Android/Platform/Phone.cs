// Stand-in for the Android platform: the phone's system side (UI thread, activity manager, windows, broadcasts, system screens).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;

namespace Android.Platform
{
    public static class Phone
    {
        /// <summary>
        /// Fixed here at 1280 by 800 pixels at density 2, that is 640 by 400 units, rather than a
        /// real device's metrics.
        /// </summary>
        public const int ScreenWidth = 1280;
        public const int ScreenHeight = 800;
        public const float Density = 2f;

        internal static readonly List<Activity> Activities = new List<Activity>();
        internal static readonly List<object> Windows = new List<object>();
        internal static readonly List<string> Toasts = new List<string>();
        internal static readonly List<string> LoadingTexts = new List<string>();
        internal static readonly List<Exception> Crashes = new List<Exception>();
        private static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
        private static Handler _ui;

        public static string DataDir { get; set; } = "data";

        // The phone's language and country, as set in its system settings; each launch of the app starts with it.
        // The machine's LANG (e.g. ru_RU.UTF-8) sets it; without one the phone speaks en_US.
        public static Java.Util.Locale SystemLocale { get; set; } = LocaleOf(System.Environment.GetEnvironmentVariable("LANG"));

        private static Java.Util.Locale LocaleOf(string lang)
        {
            var parts = (lang ?? "").Split('.')[0].Split('_');
            return parts.Length == 2 && parts[0].Length == 2 ? new Java.Util.Locale(parts[0], parts[1]) : new Java.Util.Locale("en", "US");
        }

        internal static Assembly App { get; private set; }

        internal static string PackageName { get; private set; } = "app";

        internal static string VersionName { get; private set; } = "1.0";

        internal static Android.App.Application Application { get; private set; }

        internal static Activity Top => Activities.LastOrDefault();

        // A system screen (file picker) that waits for the user: who asked, with which request code.
        internal static (Activity Caller, object Fragment, int Code)? PendingPicker;

        // Starts the UI thread, creates the [Application] class, then the [Activity(MainLauncher = true)] activity.
        // A second start is a new launch of the app: the phone's state (files, paired peers) stays, the rest is new.
        public static void Start(Assembly app)
        {
            if (_ui != null)
            {
                Quit();
                lock (Receivers)
                    Receivers.Clear();
                lock (Toasts)
                    Toasts.Clear();
                lock (LoadingTexts)
                    LoadingTexts.Clear();
                PendingPicker = null;
                SharedPreferences.Reset();
                Android.Bluetooth.BluetoothAdapter.DefaultAdapter.IsEnabled = true;
                Android.Bluetooth.RemotePeers.RefuseNextEnable = false;
            }
            Java.Util.Locale.Default = SystemLocale;
            App = app;
            Directory.CreateDirectory(DataDir);
            ResourceTable.Load(app);
            string manifest = Path.Combine(ResourceTable.Root, "Properties", "AndroidManifest.xml");
            if (File.Exists(manifest))
            {
                var root = XDocument.Load(manifest).Root;
                PackageName = (string)root.Attribute("package") ?? PackageName;
                VersionName = (string)root.Attributes().FirstOrDefault(a => a.Name.LocalName == "versionName") ?? VersionName;
            }
            if (_ui == null)
            {
                var ready = new ManualResetEventSlim();
                var thread = new Thread(() =>
                {
                    Looper.PrepareMainLooper();
                    _ui = new Handler(Looper.MainLooper);
                    ready.Set();
                    Looper.Loop();
                }) { IsBackground = true, Name = "main" };
                thread.Start();
                ready.Wait();
            }
            var types = app.GetTypes();
            var appType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var mainType = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No [Activity(MainLauncher = true)] class");
            RunOnUi(() =>
            {
                var application = appType == null ? new Android.App.Application()
                    : (Android.App.Application)(appType.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(appType)
                        : Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer));
                application.Attach(new ConfiguredContext(new Resources(new Configuration())));
                Application = application;
                Android.App.Application.Context = application;
                StartActivity(null, null, new Intent(application, mainType) { Action = "android.intent.action.MAIN" }, -1);
            });
        }

        public static void Post(Action action) => _ui.Post(action);

        internal static void PostDelayed(Action action, long delayMillis) => _ui.PostDelayed(action, delayMillis);

        // Runs action on the UI thread and waits for it; an exception it throws comes back to the caller.
        public static void RunOnUi(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
                return;
            }
            Exception error = null;
            var done = new ManualResetEventSlim();
            _ui.Post(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                done.Set();
            });
            done.Wait();
            if (error != null)
                throw new TargetInvocationException(error);
        }

        // Lets the UI thread run what is due now (posted work, delayed work that has come due).
        public static void Settle(int timeoutMillis = 3000) => Looper.MainLooper.Queue.WaitIdle(timeoutMillis);

        /// <summary>
        /// Records and logs the exception and leaves the app running, where Android would end the
        /// app's process.
        /// </summary>
        internal static void Crash(Exception ex)
        {
            lock (Crashes)
                Crashes.Add(ex);
            Console.Error.WriteLine("FATAL EXCEPTION: " + ex);
        }

        internal static void Loading(string message)
        {
            lock (LoadingTexts)
                LoadingTexts.Add(message);
        }

        internal static void Toast(string text)
        {
            lock (Toasts)
                Toasts.Add(text);
        }

        internal static void ShowWindow(object window)
        {
            Windows.Remove(window);
            Windows.Add(window);
            if (window is ProgressDialog progress)
                Loading(progress.Message);
        }

        internal static void RemoveWindow(object window) => Windows.Remove(window);

        // ---- activity manager ----

        internal static void StartActivity(Activity caller, object fragment, Intent intent, int requestCode)
        {
            if (intent.Component != null)
            {
                Launch(intent.Component, intent, caller, fragment, requestCode, null);
                return;
            }
            switch (intent.Action)
            {
                case Android.Bluetooth.BluetoothAdapter.ActionRequestEnable:
                    // Answered at once with no dialog: Bluetooth is switched on and Ok is
                    // delivered, unless RefuseNextEnable was set, which leaves the adapter off,
                    // delivers Canceled and holds for that one request only.
                    Post(() =>
                    {
                        bool refuse = Android.Bluetooth.RemotePeers.RefuseNextEnable;
                        Android.Bluetooth.RemotePeers.RefuseNextEnable = false;
                        Pause(caller);
                        if (!refuse)
                            Android.Bluetooth.RemotePeers.SetEnabled(true);
                        if (requestCode >= 0)
                            caller.DeliverResult(fragment, requestCode, refuse ? Result.Canceled : Result.Ok, null);
                        Resume(caller);
                    });
                    break;
                case "android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION":
                    // No settings screen appears: the caller is stopped, gets Ok, then starts and
                    // resumes again, with no choice by the user.
                    Post(() =>
                    {
                        Pause(caller);
                        Stop(caller);
                        if (requestCode >= 0)
                            caller.DeliverResult(fragment, requestCode, Result.Ok, null);
                        Start(caller);
                        Resume(caller);
                    });
                    break;
                case Intent.ActionOpenDocument:
                    // The picker stays open, with the caller paused and stopped, until
                    // AnswerPicker gives the user's choice.
                    PendingPicker = (caller, fragment, requestCode);
                    Pause(caller);
                    Stop(caller);
                    break;
                default:
                    // Android throws ActivityNotFoundException here; this stub throws
                    // InvalidOperationException with the same message.
                    throw new InvalidOperationException("No Activity found to handle Intent { act=" + intent.Action + " }");
            }
        }

        // The file picker's answer: a content URI whose path ends in ':<path relative to sdcard>', or Canceled for null.
        internal static void AnswerPicker(string relativePath)
        {
            var pending = PendingPicker.Value;
            PendingPicker = null;
            Intent data = null;
            if (relativePath != null)
            {
                data = new Intent();
                data.SetData(Android.Net.Uri.Parse("content://com.android.externalstorage.documents/document/primary:" + Uri.EscapeDataString(relativePath.Replace('\\', '/')).Replace("%2F", "/")));
            }
            if (pending.Code >= 0)
                pending.Caller.DeliverResult(pending.Fragment, pending.Code, data != null ? Result.Ok : Result.Canceled, data);
            Start(pending.Caller);
            Resume(pending.Caller);
        }

        private static void Launch(Type type, Intent intent, Activity caller, object fragment, int requestCode, Bundle saved, int index = -1)
        {
            var previous = Top;
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            activity.CallerFragment = fragment;
            activity.Attach(Application);
            if (index < 0)
                Pause(previous);
            if (index < 0)
                Activities.Add(activity);
            else
                Activities.Insert(index, activity);
            activity.PerformCreate(saved);
            activity.State = 1;
            activity.AfterCreate();
            if (!activity.IsFinishing)
            {
                Start(activity);
                if (saved != null)
                    activity.PerformRestore(saved);
                Resume(activity);
                if (!activity.IsFinishing)
                    activity.Window.Decor.Layout();
            }
            if (index < 0 && previous != null)
            {
                // The bundle is dropped after saving, where Android keeps it to restore the
                // activity later.
                previous.PerformSave(new Bundle());
                Stop(previous);
            }
        }

        internal static void Start(Activity activity)
        {
            if (activity != null && activity.State == 1)
            {
                activity.PerformStart();
                activity.State = 2;
            }
        }

        internal static void Resume(Activity activity)
        {
            if (activity != null && activity.State == 2 && !activity.IsFinishing)
            {
                activity.PerformResume();
                activity.State = 3;
            }
        }

        internal static void Pause(Activity activity)
        {
            if (activity != null && activity.State == 3)
            {
                activity.PerformPause();
                activity.State = 2;
            }
        }

        internal static void Stop(Activity activity)
        {
            if (activity != null && activity.State == 2)
            {
                activity.PerformStop();
                activity.State = 1;
            }
        }

        internal static void Destroy(Activity activity)
        {
            if (!Activities.Contains(activity))
                return;
            bool top = activity == Top;
            Pause(activity);
            Activities.Remove(activity);
            Windows.RemoveAll(w => Owner(w) == activity);
            var caller = activity.Caller;
            if (top)
            {
                var below = Top;
                if (caller != null && activity.RequestCode >= 0 && Activities.Contains(caller))
                    caller.DeliverResult(activity.CallerFragment, activity.RequestCode, activity.ResultCode, activity.ResultData);
                Start(below);
                Resume(below);
            }
            Stop(activity);
            activity.PerformDestroy();
            activity.State = 0;
        }

        internal static void Recreate(Activity activity)
        {
            int index = Activities.IndexOf(activity);
            if (index < 0)
                return;
            var saved = new Bundle();
            int state = activity.State;
            Pause(activity);
            activity.PerformSave(saved);
            Stop(activity);
            Activities.RemoveAt(index);
            Windows.RemoveAll(w => Owner(w) == activity);
            activity.PerformDestroy();
            activity.State = 0;
            Launch(activity.GetType(), activity.Intent, activity.Caller, activity.CallerFragment, activity.RequestCode, saved, index);
            if (state < 3)
                Pause(Activities[index]);
            if (state < 2)
                Stop(Activities[index]);
        }

        // Stops everything, as the system does when the app is closed.
        public static void Quit()
        {
            RunOnUi(() =>
            {
                while (Activities.Count > 0)
                {
                    var activity = Top;
                    Pause(activity);
                    Stop(activity);
                    activity.PerformDestroy();
                    Activities.Remove(activity);
                }
                Windows.Clear();
            });
        }

        internal static Activity Owner(object window)
        {
            switch (window)
            {
                case Dialog d:
                    return d.Context as Activity;
                case Android.Widget.PopupWindow p:
                    return p.Owner;
                case Google.Android.Material.Snackbar.Snackbar s:
                    return s.View.Context as Activity;
                default:
                    return null;
            }
        }

        // ---- broadcasts ----

        internal static Intent RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver != null)
            {
                lock (Receivers)
                    Receivers.Add((context, receiver, filter));
            }
            // The sticky battery intent always reports level 100 of scale 100, a full battery,
            // whatever the machine's own state.
            if (filter.Actions.Contains("android.intent.action.BATTERY_CHANGED"))
                return new Intent("android.intent.action.BATTERY_CHANGED").PutExtra("level", 100).PutExtra("scale", 100);
            return null;
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
            {
                if (Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }

        // Delivers intent to every receiver registered for its action, on the UI thread.
        internal static void Broadcast(Intent intent)
        {
            Post(() =>
            {
                List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> targets;
                lock (Receivers)
                    targets = Receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).ToList();
                foreach (var target in targets)
                    target.Receiver.OnReceive(target.Context, intent);
            });
        }
    }
}
