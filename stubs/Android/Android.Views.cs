// Stand-in for the Android platform (Mono.Android): Android.Views (views, view groups, inflater, touch, gestures, window).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Platform;
using Android.Util;
using SkiaSharp;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        internal Action InternalClick;
        internal ViewGroup ParentGroup;
        internal int LayoutWidth = ViewGroup.LayoutParams.MatchParent;
        internal int LayoutHeight = ViewGroup.LayoutParams.MatchParent;
        internal string Background;
        internal int[] DrawableState = new int[0];
        private bool _longPressed;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
            if (attrs is XmlAttributeSet xml)
            {
                string id = xml.GetAndroid("id");
                if (id != null && id.Contains("/"))
                    Id = ResourceTable.Id("id", id.Substring(id.IndexOf('/') + 1));
                switch (xml.GetAndroid("visibility"))
                {
                    case "gone":
                        Visibility = ViewStates.Gone;
                        break;
                    case "invisible":
                        Visibility = ViewStates.Invisible;
                        break;
                }
                if (xml.GetAndroid("enabled") == "false")
                    Enabled = false;
                LayoutWidth = Size(xml.GetAndroid("layout_width"));
                LayoutHeight = Size(xml.GetAndroid("layout_height"));
                Background = xml.GetAndroid("background");
            }
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        /// <summary>
        /// A view made through this constructor has a null Context and default fields. In
        /// Mono.Android the Java peer would supply these.
        /// </summary>
        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        private static int Size(string value)
        {
            switch (value)
            {
                case null:
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
                default:
                    return (int)ResourceTable.Dimension(ResourceTable.Resolve(value, Java.Util.Locale.Default));
            }
        }

        public Context Context { get; }

        public Android.Content.Res.Resources Resources => Context.Resources;

        public int Id { get; set; } = NoId;

        public ViewStates Visibility { get; set; }

        public virtual bool Enabled { get; set; } = true;

        public bool Pressed { get; set; }

        // Sizes come from a fixed screen: a size in dp applies, anything else takes the parent's size.
        public int Width => LayoutWidth >= 0 ? LayoutWidth : ParentGroup?.Width ?? Phone.ScreenWidth;

        public int Height => LayoutHeight >= 0 ? LayoutHeight : ParentGroup?.Height ?? Phone.ScreenHeight;

        public View RootView
        {
            get
            {
                View v = this;
                while (v.ParentGroup != null)
                    v = v.ParentGroup;
                return v;
            }
        }

        public bool DrawingCacheEnabled { get; set; }

        public Bitmap DrawingCache
        {
            get
            {
                if (!DrawingCacheEnabled)
                    return null;
                var bitmap = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
                Draw(new Canvas(bitmap));
                return bitmap;
            }
        }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;

        public virtual bool PerformClick() => CallOnClick();

        public bool Post(Action action)
        {
            Phone.Post(action);
            return true;
        }

        public bool CallOnClick()
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
                return true;
            }
            if (InternalClick != null)
            {
                InternalClick();
                return true;
            }
            return false;
        }

        public bool PerformLongClick()
        {
            if (LongClick == null)
                return false;
            var args = new LongClickEventArgs(true);
            LongClick(this, args);
            return args.Handled;
        }

        public bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch != null && Enabled)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        // Press on down; the click on up, unless a long press took the gesture.
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled)
                return Click != null;
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    Pressed = true;
                    _longPressed = false;
                    break;
                case MotionEventActions.Up:
                    if (Pressed && !_longPressed)
                        PerformClick();
                    Pressed = false;
                    break;
                case MotionEventActions.Cancel:
                    Pressed = false;
                    break;
            }
            return Click != null || InternalClick != null || LongClick != null;
        }

        // The host's long press: the press has been held long enough.
        internal void LongPressHeld()
        {
            if (Pressed && PerformLongClick())
                _longPressed = true;
        }

        protected virtual Android.OS.IParcelable OnSaveInstanceState() => EmptyState.Instance;

        protected virtual void OnRestoreInstanceState(Android.OS.IParcelable state)
        {
        }

        /// <summary>
        /// Only object references are stored in the bundle, so a restore hands back the same
        /// instances that were saved. Android keeps parceled copies instead.
        /// </summary>
        internal virtual void SaveHierarchyState(Bundle bundle)
        {
            if (Id != NoId)
                States(bundle)[Id] = OnSaveInstanceState();
        }

        internal virtual void RestoreHierarchyState(Bundle bundle)
        {
            if (Id != NoId && States(bundle).TryGetValue(Id, out var state))
                OnRestoreInstanceState(state);
        }

        private static Dictionary<int, Android.OS.IParcelable> States(Bundle bundle)
        {
            if (!bundle.Values.TryGetValue("android:viewHierarchyState", out var states))
                bundle.Values["android:viewHierarchyState"] = states = new Dictionary<int, Android.OS.IParcelable>();
            return (Dictionary<int, Android.OS.IParcelable>)states;
        }

        /// <summary>
        /// This stub returns extraSpace zeros, with no entries for pressed, enabled or focused. In
        /// Android the array begins with the view's own states.
        /// </summary>
        public virtual int[] OnCreateDrawableState(int extraSpace) => new int[extraSpace];

        public static int[] MergeDrawableStates(int[] baseState, int[] additionalState)
        {
            int i = baseState.Length - 1;
            while (i >= 0 && baseState[i] == 0)
                i--;
            Array.Copy(additionalState, 0, baseState, i + 1, additionalState.Length);
            return baseState;
        }

        public void SetBackgroundColor(Color color) => Background = "#" + ((int)color).ToString("X8");

        public void RefreshDrawableState() => DrawableState = OnCreateDrawableState(0);

        public void Draw(Canvas canvas)
        {
            if (Background != null)
            {
                string value = ResourceTable.Resolve(Background, Java.Util.Locale.Default);
                if (value.StartsWith("#") || value.StartsWith("color/"))
                    canvas.Sk.DrawColor(new SKColor((uint)ResourceTable.ParseColor(value)));
                else if (value.StartsWith("@"))
                    new Android.Graphics.Drawables.Drawable(value.Substring(value.IndexOf('/') + 1)).Draw(canvas.Sk, Width, Height);
            }
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        internal virtual void DispatchDraw(Canvas canvas)
        {
        }

        // The layout pass: sizes come from the fixed screen, so only what a layout creates happens here.
        internal virtual void Layout()
        {
        }

        internal sealed class EmptyState : Java.Lang.Object, Android.OS.IParcelable
        {
            internal static readonly EmptyState Instance = new EmptyState();
        }

        public sealed class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public sealed class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// A child that already has a parent is silently moved here. Android's addView throws
        /// IllegalStateException for such a child.
        /// </summary>
        internal void AddView(View child)
        {
            child.ParentGroup?.RemoveView(child);
            child.ParentGroup = this;
            Children.Add(child);
        }

        internal void RemoveView(View view)
        {
            if (Children.Remove(view))
                view.ParentGroup = null;
        }

        internal void RemoveAllViews()
        {
            foreach (var child in Children)
                child.ParentGroup = null;
            Children.Clear();
        }

        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        internal override void SaveHierarchyState(Bundle bundle)
        {
            base.SaveHierarchyState(bundle);
            foreach (var child in Children)
                child.SaveHierarchyState(bundle);
        }

        internal override void RestoreHierarchyState(Bundle bundle)
        {
            base.RestoreHierarchyState(bundle);
            foreach (var child in Children)
                child.RestoreHierarchyState(bundle);
        }

        internal override void Layout()
        {
            foreach (var child in Children.ToList())
                child.Layout();
        }

        /// <summary>
        /// Every visible child draws onto the same canvas with no translation or clipping, so all
        /// children start at the origin. Android offsets and clips the canvas for each child.
        /// </summary>
        internal override void DispatchDraw(Canvas canvas)
        {
            foreach (var child in Children.Where(c => c.Visibility == ViewStates.Visible))
                child.Draw(canvas);
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
        }
    }

    public sealed class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
    }

    // The window of an activity: a decor view that holds the content view.
    public sealed class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            Decor = new Android.Widget.FrameLayout(context);
            Content = new Android.Widget.FrameLayout(context);
            Decor.AddView(Content);
        }

        internal ViewGroup Decor { get; }

        public View DecorView => Decor;

        internal ViewGroup Content { get; }

        internal WindowManagerFlags Flags;

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private readonly Context _context;

        internal LayoutInflater(Context context)
        {
            _context = context;
        }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var element = ResourceTable.Xml(resource, "layout").Root;
            // The children of a merge element go into root even when attachToRoot is false, and
            // root is returned. Android throws InflateException unless a root is given with
            // attachToRoot true.
            if (element.Name.LocalName == "merge")
            {
                foreach (var child in element.Elements())
                    AddChild(root, child);
                return root;
            }
            var view = Create(element);
            if (attachToRoot && root != null)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private void AddChild(ViewGroup parent, XElement element)
        {
            if (element.Name.LocalName == "include")
            {
                string layout = (string)element.Attribute("layout");
                // From the include tag only android:id is applied. Android also applies the tag's
                // android:layout_* attributes to the included view.
                var included = Inflate(ResourceTable.Id("layout", layout.Substring(layout.IndexOf('/') + 1)), parent, false);
                if (included != parent)
                {
                    string id = (string)element.Attribute(AndroidNs + "id");
                    if (id != null)
                        included.Id = ResourceTable.Id("id", id.Substring(id.IndexOf('/') + 1));
                    parent.AddView(included);
                }
                return;
            }
            parent.AddView(Create(element));
        }

        private View Create(XElement element)
        {
            var type = ViewType(element.Name.LocalName);
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })
                ?? throw new InflateException("Error inflating class " + element.Name.LocalName + ": no (Context, IAttributeSet) constructor");
            View view;
            try
            {
                view = (View)ctor.Invoke(new object[] { _context, new XmlAttributeSet(element) });
            }
            catch (TargetInvocationException ex)
            {
                throw new InflateException("Error inflating class " + element.Name.LocalName + ": " + ex.InnerException.Message, ex.InnerException);
            }
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                    AddChild(group, child);
            }
            return view;
        }

        // Framework widgets by simple name; AndroidX, Material and the app's controls by full class name.
        internal static Type ViewType(string name)
        {
            var stub = typeof(View).Assembly;
            Type type;
            if (!name.Contains("."))
                type = name == "view" ? typeof(View) : stub.GetType("Android.Widget." + name) ?? stub.GetType("Android.Views." + name);
            else
                type = stub.GetTypes().Concat(Phone.App.GetTypes()).FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
            if (type == null || !typeof(View).IsAssignableFrom(type))
                throw new InflateException("Error inflating class " + name);
            return type;
        }
    }

    public class InflateException : Exception
    {
        public InflateException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        PointerDown = 5,
        PointerUp = 6
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly (float X, float Y)[] _points;

        internal MotionEvent(MotionEventActions action, long downTime, long eventTime, params (float X, float Y)[] points)
        {
            Action = action;
            DownTime = downTime;
            EventTime = eventTime;
            _points = points;
        }

        public MotionEventActions Action { get; }

        public long DownTime { get; }

        public long EventTime { get; }

        public int PointerCount => _points.Length;

        public float GetX() => _points[0].X;

        public float GetY() => _points[0].Y;

        public float GetX(int pointerIndex) => _points[pointerIndex].X;

        public float GetY(int pointerIndex) => _points[pointerIndex].Y;
    }

    public sealed class KeyEvent : Java.Lang.Object
    {
    }

    // Gestures from the motion events it is given: down, scroll (one or more pointers), long press, double tap.
    public class GestureDetector : Java.Lang.Object
    {
        /// <summary>
        /// These values are fixed here. Android's detector takes its timeouts and slop from
        /// ViewConfiguration for the device.
        /// </summary>
        private const int LongPressMillis = 500;
        private const int DoubleTapMillis = 300;
        private const float TouchSlop = 16f;

        private readonly IOnGestureListener _listener;
        private MotionEvent _down;
        private MotionEvent _previousUp;
        private MotionEvent _previousDown;
        private float _lastX;
        private float _lastY;
        private bool _scrolling;
        private bool _inLongPress;
        private int _gesture;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            _listener = listener;
        }

        private static (float X, float Y) Focus(MotionEvent e)
        {
            float x = 0, y = 0;
            for (int i = 0; i < e.PointerCount; i++)
            {
                x += e.GetX(i);
                y += e.GetY(i);
            }
            return (x / e.PointerCount, y / e.PointerCount);
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            var focus = Focus(e);
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    bool handled = false;
                    if (_previousUp != null && _previousDown != null && e.EventTime - _previousUp.EventTime <= DoubleTapMillis
                        && Math.Abs(e.GetX() - _previousDown.GetX()) < 100 && Math.Abs(e.GetY() - _previousDown.GetY()) < 100)
                    {
                        handled = _listener is IOnDoubleTapListener doubleTap && doubleTap.OnDoubleTap(_previousDown);
                        _previousUp = null;
                    }
                    _down = e;
                    _previousDown = e;
                    _scrolling = false;
                    _inLongPress = false;
                    (_lastX, _lastY) = focus;
                    int gesture = ++_gesture;
                    Phone.PostDelayed(() =>
                    {
                        if (gesture == _gesture && _down != null && !_scrolling)
                        {
                            _inLongPress = true;
                            _listener.OnLongPress(_down);
                        }
                    }, LongPressMillis);
                    return _listener.OnDown(e) | handled;
                case MotionEventActions.PointerDown:
                case MotionEventActions.PointerUp:
                    (_lastX, _lastY) = focus;
                    _gesture++;
                    return true;
                case MotionEventActions.Move:
                    if (_down == null || _inLongPress)
                        return false;
                    float dx = _lastX - focus.X, dy = _lastY - focus.Y;
                    if (!_scrolling && Math.Abs(focus.X - _down.GetX()) < TouchSlop && Math.Abs(focus.Y - _down.GetY()) < TouchSlop && e.PointerCount == 1)
                        return false;
                    _scrolling = true;
                    _gesture++;
                    (_lastX, _lastY) = focus;
                    return _listener.OnScroll(_down, e, dx, dy);
                case MotionEventActions.Up:
                    _gesture++;
                    bool tap = !_scrolling && !_inLongPress;
                    _previousUp = tap ? e : null;
                    _down = null;
                    return tap && _listener.OnSingleTapUp(e);
                default:
                    _gesture++;
                    _down = null;
                    return false;
            }
        }

        /// <summary>
        /// Android's listener also declares OnShowPress and OnFling, and its double-tap listener
        /// adds OnSingleTapConfirmed and OnDoubleTapEvent. None of these is ever called here.
        /// </summary>
        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

            void OnLongPress(MotionEvent e);

            bool OnSingleTapUp(MotionEvent e);
        }

        public interface IOnDoubleTapListener
        {
            bool OnDoubleTap(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
            public virtual bool OnDown(MotionEvent e) => false;

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;

            public virtual void OnLongPress(MotionEvent e)
            {
            }

            public virtual bool OnSingleTapUp(MotionEvent e) => false;

            public virtual bool OnDoubleTap(MotionEvent e) => false;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6
    }
}
