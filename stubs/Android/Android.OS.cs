// Stand-in for the Android platform (Mono.Android): Android.OS (looper threads, handlers, bundles, parcels, build, storage, vibrator).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public int GetInt(string key) => Values.TryGetValue(key, out var v) && v is int i ? i : 0;

        public void PutInt(string key, int value) => Values[key] = value;

        public bool GetBoolean(string key) => Values.TryGetValue(key, out var v) && v is bool b && b;

        public void PutBoolean(string key, bool value) => Values[key] = value;
    }

    public enum BuildVersionCodes
    {
        M = 23,
        N = 24,
        O = 26,
        R = 30,
        S = 31,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The version is fixed at 33 (Tiramisu) in this stub, while Android reports the SDK
            /// level of the device it runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                string path = System.IO.Path.Combine(Android.Platform.Phone.DataDir, "sdcard");
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        /// <summary>
        /// This stub always gives true, while Android gives true only when the app holds the
        /// all-files access permission.
        /// </summary>
        public static bool IsExternalStorageManager => true;
    }

    public sealed class Message : Java.Lang.Object
    {
        public int What { get; set; }

        public Java.Lang.Object Obj { get; set; }

        public Handler Target { get; set; }

        internal Action Callback;

        internal long When;

        public void SendToTarget() => Target.SendMessage(this);
    }

    // The message queue of one looper: messages ordered by due time, then by arrival.
    internal sealed class MessageQueue
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private readonly List<Message> _messages = new List<Message>();
        private bool _quit;
        private bool _dispatching;

        internal static long Now => Clock.ElapsedMilliseconds;

        internal void Enqueue(Message msg, long delayMillis)
        {
            lock (_messages)
            {
                msg.When = Now + Math.Max(0, delayMillis);
                int i = _messages.Count;
                while (i > 0 && _messages[i - 1].When > msg.When)
                    i--;
                _messages.Insert(i, msg);
                Monitor.PulseAll(_messages);
            }
        }

        internal Message Next()
        {
            lock (_messages)
            {
                _dispatching = false;
                Monitor.PulseAll(_messages);
                while (true)
                {
                    if (_quit)
                        return null;
                    if (_messages.Count > 0)
                    {
                        long wait = _messages[0].When - Now;
                        if (wait <= 0)
                        {
                            var msg = _messages[0];
                            _messages.RemoveAt(0);
                            _dispatching = true;
                            return msg;
                        }
                        Monitor.Wait(_messages, (int)Math.Min(wait, 1000));
                    }
                    else
                    {
                        Monitor.Wait(_messages, 1000);
                    }
                }
            }
        }

        // Waits until nothing is due and nothing runs; false when that did not happen in time.
        internal bool WaitIdle(int timeoutMillis)
        {
            long end = Now + timeoutMillis;
            lock (_messages)
            {
                while (_dispatching || (_messages.Count > 0 && _messages[0].When <= Now))
                {
                    long left = end - Now;
                    if (left <= 0 || _quit)
                        return false;
                    Monitor.Wait(_messages, (int)Math.Min(left, 50));
                }
                return true;
            }
        }

        internal void Quit()
        {
            lock (_messages)
            {
                _quit = true;
                Monitor.PulseAll(_messages);
            }
        }
    }

    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic]
        private static Looper _mine;
        internal readonly MessageQueue Queue = new MessageQueue();
        private readonly System.Threading.Thread _thread;

        private Looper()
        {
            _thread = System.Threading.Thread.CurrentThread;
            Thread = Java.Lang.Thread.CurrentThread();
        }

        public static Looper MainLooper { get; private set; }

        public Java.Lang.Thread Thread { get; }

        public bool IsCurrentThread => System.Threading.Thread.CurrentThread == _thread;

        internal static void Prepare()
        {
            if (_mine != null)
                throw new InvalidOperationException("Only one Looper may be created per thread");
            _mine = new Looper();
        }

        internal static void PrepareMainLooper()
        {
            Prepare();
            MainLooper = _mine;
        }

        internal static Looper MyLooper() => _mine;

        /// <summary>
        /// An exception thrown while dispatching goes to Phone.Crash, and the loop keeps running.
        /// In Android the exception leaves Loop.
        /// </summary>
        internal static void Loop()
        {
            var queue = _mine.Queue;
            Message msg;
            while ((msg = queue.Next()) != null)
            {
                try
                {
                    msg.Target.DispatchMessage(msg);
                }
                catch (Exception ex)
                {
                    Android.Platform.Phone.Crash(ex);
                }
            }
        }

        internal void Quit() => Queue.Quit();
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// On a thread without a looper this stub falls back to the main looper. Android throws
        /// instead, saying Looper.prepare() was not called.
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public Looper Looper { get; }

        public virtual void HandleMessage(Message msg)
        {
        }

        public void DispatchMessage(Message msg)
        {
            if (msg.Callback != null)
                msg.Callback();
            else
                HandleMessage(msg);
        }

        public Message ObtainMessage(int what, Java.Lang.Object obj) => new Message { What = what, Obj = obj, Target = this };

        public bool SendMessage(Message msg) => SendMessageDelayed(msg, 0);

        /// <summary>
        /// This stub always returns true, even after Quit. Android returns false when the looper is
        /// quitting.
        /// </summary>
        public bool SendMessageDelayed(Message msg, long delayMillis)
        {
            msg.Target = this;
            Looper.Queue.Enqueue(msg, delayMillis);
            return true;
        }

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool PostDelayed(Action action, long delayMillis) => SendMessageDelayed(new Message { Callback = action }, delayMillis);
    }

    public class HandlerThread : Java.Lang.Object
    {
        private readonly string _name;
        private readonly ManualResetEventSlim _ready = new ManualResetEventSlim();
        private Looper _looper;
        private System.Threading.Thread _thread;

        public HandlerThread(string name)
        {
            _name = name;
        }

        public void Start()
        {
            _thread = new System.Threading.Thread(() =>
            {
                Looper.Prepare();
                _looper = Looper.MyLooper();
                _ready.Set();
                Looper.Loop();
            }) { IsBackground = true, Name = _name };
            _thread.Start();
        }

        public Looper Looper
        {
            get
            {
                if (_thread == null)
                    return null;
                _ready.Wait();
                return _looper;
            }
        }
    }

    public interface IParcelable
    {
    }

    public interface IParcelableCreator
    {
        Java.Lang.Object CreateFromParcel(Parcel source);

        Java.Lang.Object[] NewArray(int size);
    }

    public enum ParcelableWriteFlags
    {
        None = 0,
        ReturnValue = 1
    }

    // A parcel keeps the written values in order and reads them back in the same order.
    public sealed class Parcel : Java.Lang.Object
    {
        private readonly List<object> _values = new List<object>();
        private int _read;

        private object Next() => _values[_read++];

        public void WriteBooleanArray(bool[] value) => _values.Add((bool[])value.Clone());

        /// <summary>
        /// A stored array longer than value is cut to value's length without an error. Android
        /// throws on any length mismatch.
        /// </summary>
        public void ReadBooleanArray(bool[] value) => Array.Copy((bool[])Next(), value, value.Length);

        public void WriteInt(int value) => _values.Add(value);

        public int ReadInt() => (int)Next();

        public void WriteByte(sbyte value) => _values.Add(value);

        public sbyte ReadByte() => (sbyte)Next();

        public void WriteValue(Java.Lang.Object value) => _values.Add(value);

        /// <summary>
        /// The loader is ignored, and the very object that was written comes back. Android builds a
        /// new object from the parcel's bytes.
        /// </summary>
        public Java.Lang.Object ReadValue(Java.Lang.ClassLoader loader) => (Java.Lang.Object)Next();
    }

    public sealed class VibrationEffect : Java.Lang.Object
    {
        private VibrationEffect(long millis)
        {
            Millis = millis;
        }

        internal long Millis { get; }

        /// <summary>
        /// The amplitude is ignored and no argument is checked. Android throws for a duration of
        /// zero or less, or for an amplitude outside its range.
        /// </summary>
        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect(milliseconds);
    }

    public sealed class Vibrator : Java.Lang.Object
    {
        internal static int Count;

        /// <summary>
        /// Both overloads only count calls, and Cancel does nothing.
        /// </summary>
        public void Vibrate(VibrationEffect effect) => Interlocked.Increment(ref Count);

        public void Vibrate(long milliseconds) => Interlocked.Increment(ref Count);

        public void Cancel()
        {
        }
    }
}
