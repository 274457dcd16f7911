// Stand-in for the phone: its screen and touch as typed commands (show, tap, type, back, ...), the way tests and the start drive the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Platform;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Preference;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Snackbar;

namespace A1207.Host
{
    public sealed class PhoneHost
    {
        private readonly string _gauges;
        private readonly StringBuilder _out = new StringBuilder();
        private int _crashesShown;

        public PhoneHost(string dataDir = "data", string gaugesFile = null)
        {
            Phone.DataDir = Path.GetFullPath(dataDir);
            _gauges = gaugesFile;
        }

        public bool Quitted { get; private set; }

        // The app's assembly: the one beside the host, built on Mono.Android, whose classes carry [Activity(MainLauncher = true)].
        // Each start loads it afresh, as a new process would, so no static of a former launch (ApplicationCore.CurrentData) is kept.
        private static Assembly FindApp()
        {
            var fresh = new System.Runtime.Loader.AssemblyLoadContext("app");
            return fresh.LoadFromAssemblyPath(FindAppFile());
        }

        private static string FindAppFile()
        {
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                AssemblyName name;
                try
                {
                    name = AssemblyName.GetAssemblyName(file);
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                if (name.Name == "Mono.Android" || name.Name == typeof(PhoneHost).Assembly.GetName().Name)
                    continue;
                var assembly = Assembly.Load(name);
                if (assembly.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android")
                    && assembly.GetTypes().Any(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true))
                    return file;
            }
            throw new InvalidOperationException("no app with an [Activity(MainLauncher = true)] class beside the host");
        }

        public void Start()
        {
            // Crashes of a former launch (its threads ending after quit) are not this launch's.
            lock (Phone.Crashes)
                _crashesShown = Phone.Crashes.Count;
            // A test runner drives the host from a pool thread that sleeps through `wait`; the app's
            // timers and work items need pool threads of their own, as on a phone.
            ThreadPool.GetMinThreads(out int workers, out int io);
            ThreadPool.SetMinThreads(Math.Max(workers, 8), io);
            Gauges.Load(_gauges);
            Phone.Start(FindApp());
            Phone.Settle();
            Crashes();
        }

        // What the last commands printed, cleared by reading.
        public string Output()
        {
            string text = _out.ToString();
            _out.Clear();
            return text;
        }

        // Runs one command line; returns what it printed.
        public string Run(string line)
        {
            var words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "";
            try
            {
                Execute(words, line.Trim());
            }
            catch (Exception ex)
            {
                var inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                _out.AppendLine("error: " + inner.GetType().Name + ": " + inner.Message);
            }
            if (!Quitted)
                Phone.Settle();
            Crashes();
            return Output();
        }

        private static string Rest(string line, int words)
        {
            string rest = line;
            for (int i = 0; i < words; i++)
            {
                rest = rest.TrimStart();
                int space = rest.IndexOfAny(new[] { ' ', '\t' });
                rest = space < 0 ? "" : rest.Substring(space + 1);
            }
            return rest.Trim();
        }

        private void Execute(string[] w, string line)
        {
            switch (w[0])
            {
                case "show":
                    Phone.RunOnUi(() => _out.Append(Screen.Describe()));
                    break;
                case "tap":
                    Tap(Need(w, 2)[1], false);
                    break;
                case "longtap":
                    Tap(Need(w, 2)[1], true);
                    break;
                case "type":
                    Need(w, 2);
                    string text = Rest(line, 2);
                    Phone.RunOnUi(() => Text(w[1]).Replace(text, text.Length));
                    break;
                case "done":
                    Need(w, 2);
                    Phone.RunOnUi(() => Text(w[1]).OnEditorAction(Android.Views.InputMethods.ImeAction.Done));
                    break;
                case "item":
                    Need(w, 3);
                    Phone.RunOnUi(() =>
                    {
                        if (!(Screen.Find(w[1]) is ListView list))
                            throw new ArgumentException(w[1] + " is not a list");
                        list.PerformItemClick(int.Parse(w[2]));
                    });
                    break;
                case "dialog":
                    Need(w, 2);
                    Phone.RunOnUi(() => Dialog(w[1], w.Length > 2 ? int.Parse(w[2]) : -1));
                    break;
                case "pref":
                    Need(w, 2);
                    string value = w.Length > 2 ? Rest(line, 2) : null;
                    Phone.RunOnUi(() =>
                    {
                        var preference = Screen.FindPreference(w[1]) ?? throw new ArgumentException("no preference " + w[1] + " on screen");
                        if (value == null)
                            preference.PerformClick();
                        else
                            preference.Edit(value);
                    });
                    break;
                case "touch":
                    Touch(Need(w, 3));
                    break;
                case "back":
                    Phone.RunOnUi(Back);
                    break;
                case "bluetooth":
                case "gauge":
                    _out.AppendLine(Gauges.Command(w));
                    break;
                case "pick":
                    Need(w, 2);
                    string path = Rest(line, 1);
                    Phone.RunOnUi(() =>
                    {
                        if (Phone.PendingPicker == null)
                            throw new InvalidOperationException("no file picker is open");
                        string sdcard = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                        string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(sdcard, path));
                        Phone.AnswerPicker(System.IO.Path.GetRelativePath(sdcard, full));
                    });
                    break;
                case "wait":
                    Thread.Sleep(int.Parse(Need(w, 2)[1]));
                    break;
                case "screenshot":
                    Need(w, 3);
                    string file = Rest(line, 2);
                    Phone.RunOnUi(() =>
                    {
                        var view = Screen.Find(w[1]);
                        using (var bitmap = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888))
                        {
                            view.Draw(new Canvas(bitmap));
                            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(file)));
                            using (var stream = File.Create(file))
                                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                        }
                    });
                    _out.AppendLine("saved " + file);
                    break;
                case "quit":
                    Phone.Quit();
                    Quitted = true;
                    _out.AppendLine("bye");
                    break;
                default:
                    throw new ArgumentException("unknown command " + w[0]);
            }
        }

        private static string[] Need(string[] w, int count)
        {
            if (w.Length < count)
                throw new ArgumentException("usage: see design.md for " + w[0]);
            return w;
        }

        private static TextView Text(string id) => Screen.Find(id) as TextView ?? throw new ArgumentException(id + " is not a text field");

        // A finger on the view's middle: down, (held for a long tap), up.
        private void Tap(string id, bool longTap)
        {
            View view = null;
            Phone.RunOnUi(() => view = Screen.Find(id));
            // On a phone, a finger in the middle of a Toolbar lands on its title area, not on the
            // navigation button at its start edge; here, any tap on a Toolbar goes straight to
            // PerformNavigationClick, as if that button were pressed.
            if (view is Toolbar toolbar)
            {
                Phone.RunOnUi(() => toolbar.PerformNavigationClick());
                return;
            }
            float x = view.Width / 2f, y = view.Height / 2f;
            long down = Now;
            Phone.RunOnUi(() => view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, down, down, (x, y))));
            if (longTap)
            {
                Thread.Sleep(600);
                Phone.RunOnUi(() => view.LongPressHeld());
            }
            Phone.RunOnUi(() => view.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, down, Now, (x, y))));
        }

        private static long Now => (long)(System.Diagnostics.Stopwatch.GetTimestamp() * 1000.0 / System.Diagnostics.Stopwatch.Frequency);

        // touch ID doubletap X Y | longpress X Y | drag X1 Y1 X2 Y2 | pinch X1 Y1 X2 Y2 SCALE
        private void Touch(string[] w)
        {
            View view = null;
            Phone.RunOnUi(() => view = Screen.Find(w[1]));
            var n = w.Skip(3).Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            long down = Now;
            void Send(MotionEventActions action, params (float X, float Y)[] points)
            {
                var e = new MotionEvent(action, down, Now, points);
                Phone.RunOnUi(() => view.DispatchTouchEvent(e));
            }
            switch (w[2])
            {
                case "doubletap":
                    Send(MotionEventActions.Down, (n[0], n[1]));
                    Send(MotionEventActions.Up, (n[0], n[1]));
                    Thread.Sleep(80);
                    down = Now;
                    Send(MotionEventActions.Down, (n[0], n[1]));
                    Send(MotionEventActions.Up, (n[0], n[1]));
                    break;
                case "longpress":
                    Send(MotionEventActions.Down, (n[0], n[1]));
                    Thread.Sleep(700);
                    Phone.Settle();
                    Send(MotionEventActions.Up, (n[0], n[1]));
                    break;
                case "drag":
                    Send(MotionEventActions.Down, (n[0], n[1]));
                    for (int i = 1; i <= 10; i++)
                    {
                        Thread.Sleep(16);
                        Send(MotionEventActions.Move, (n[0] + (n[2] - n[0]) * i / 10, n[1] + (n[3] - n[1]) * i / 10));
                    }
                    Send(MotionEventActions.Up, (n[2], n[3]));
                    break;
                case "pinch":
                    float cx = (n[0] + n[2]) / 2, cy = (n[1] + n[3]) / 2;
                    (float, float) At(float px, float py, float s) => (cx + (px - cx) * s, cy + (py - cy) * s);
                    Send(MotionEventActions.Down, (n[0], n[1]));
                    Send(MotionEventActions.PointerDown, (n[0], n[1]), (n[2], n[3]));
                    for (int i = 1; i <= 10; i++)
                    {
                        Thread.Sleep(16);
                        float s = 1 + (n[4] - 1) * i / 10;
                        Send(MotionEventActions.Move, At(n[0], n[1], s), At(n[2], n[3], s));
                    }
                    Send(MotionEventActions.PointerUp, At(n[0], n[1], n[4]), At(n[2], n[3], n[4]));
                    Send(MotionEventActions.Up, At(n[0], n[1], n[4]));
                    break;
                default:
                    throw new ArgumentException("gesture is doubletap, longpress, drag or pinch");
            }
        }

        private void Dialog(string what, int index)
        {
            var window = Screen.TopWindow ?? throw new InvalidOperationException("no dialog is open");
            if (window is Snackbar snackbar && what == "positive")
            {
                Phone.RemoveWindow(snackbar);
                snackbar.Action?.Invoke(snackbar.View);
                return;
            }
            var alert = window is Android.App.AlertDialog a ? a.Params : window is AndroidX.AppCompat.App.AlertDialog x ? x.Params : null;
            if (alert == null)
                throw new InvalidOperationException("the top window is not a dialog");
            switch (what)
            {
                case "positive":
                case "negative":
                    int which = what == "positive" ? -1 : -2;
                    if (!alert.ButtonViews.TryGetValue(which, out var button))
                        throw new InvalidOperationException("the dialog has no " + what + " button");
                    button.PerformClick();
                    break;
                case "item":
                    if (alert.ItemList == null)
                        throw new InvalidOperationException("the dialog has no items");
                    alert.ItemList.PerformItemClick(index);
                    break;
                default:
                    throw new ArgumentException("dialog positive|negative|item N");
            }
        }

        // The back key: the picker, then the top dialog or popup, then the activity.
        private static void Back()
        {
            if (Phone.PendingPicker != null)
            {
                Phone.AnswerPicker(null);
                return;
            }
            var window = Screen.TopWindow;
            switch (window)
            {
                case Dialog dialog:
                    if (dialog.Cancelable)
                        dialog.Cancel();
                    return;
                case PopupWindow popup:
                    popup.Dismiss();
                    return;
            }
            var top = Phone.Top ?? throw new InvalidOperationException("no activity");
            top.OnBackPressed();
        }

        private void Crashes()
        {
            lock (Phone.Crashes)
            {
                for (; _crashesShown < Phone.Crashes.Count; _crashesShown++)
                {
                    var ex = Phone.Crashes[_crashesShown];
                    _out.AppendLine("crash: " + ex.GetType().Name + ": " + ex.Message);
                }
            }
        }
    }
}
