// Stand-in for the Android platform (Mono.Android): Android.Widget (text, images, buttons, layouts, lists, popups, toasts).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Platform;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public interface ICheckable
    {
        bool Checked { get; set; }

        void Toggle();
    }

    public class TextView : View
    {
        private string _text = "";

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is XmlAttributeSet xml)
            {
                _text = ResourceTable.Resolve(xml.GetAndroid("text"), context.Resources.Locale) ?? "";
                Hint = ResourceTable.Resolve(xml.GetAndroid("hint"), context.Resources.Locale);
                InputType = xml.GetAndroid("inputType");
            }
        }

        /// <summary>
        /// The defStyleAttr argument is ignored here, so no style default is applied, unlike
        /// Android, which takes default attribute values from that style.
        /// </summary>
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        protected TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal string Hint { get; }

        internal string InputType { get; }

        // Setting the text runs the text watchers, as setText does.
        public string Text
        {
            get => _text;
            set => Replace(value ?? "", 0);
        }

        public string Error { get; set; }

        public int SelectionStart { get; private set; }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        internal void Replace(string text, int selection)
        {
            string old = _text;
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old));
            _text = text;
            SelectionStart = Math.Min(selection, text.Length);
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(_text)));
        }

        public void SetSelection(int index)
        {
            if (index < 0 || index > _text.Length)
                throw new IndexOutOfRangeException("setSelection " + index + " out of bounds for length " + _text.Length);
            SelectionStart = index;
        }

        // The keyboard's action key (Done) on this field.
        internal bool OnEditorAction(ImeAction action)
        {
            if (EditorAction == null)
                return false;
            var args = new EditorActionEventArgs(true, action, null);
            EditorAction(this, args);
            return args.Handled;
        }

        public sealed class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }

            public ImeAction ActionId { get; }

            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected EditText(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected Button(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            string src = (attrs as XmlAttributeSet)?.GetAndroid("src") ?? (attrs as XmlAttributeSet)?.GetCustom("srcCompat");
            if (src != null && src.StartsWith("@"))
                Drawable = new Android.Graphics.Drawables.Drawable(src.Substring(src.IndexOf('/') + 1));
        }

        protected ImageView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }

        public void SetImageBitmap(Bitmap bitmap) => Drawable = bitmap == null ? null : new Android.Graphics.Drawables.Drawable("bitmap") { Bitmap = bitmap.Sk };

        public void SetImageResource(int resId)
        {
            var entry = ResourceTable.Name(resId);
            Drawable = new Android.Graphics.Drawables.Drawable(entry.Name);
        }

        protected override void OnDraw(Canvas canvas) => Drawable?.Draw(canvas.Sk, Width, Height);
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ImageButton(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Space : View
    {
        public Space(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public interface IListAdapter
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public sealed class ItemClickEventArgs : EventArgs
        {
            internal ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    // Asks its adapter for each row view when the rows are needed (shown, or a row tapped).
    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public IListAdapter Adapter { get; set; }

        public int Count => Adapter?.Count ?? 0;

        internal int Selection { get; private set; } = -1;

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal View RowView(int position) => Adapter.GetView(position, null, this);

        internal bool PerformItemClick(int position)
        {
            if (position < 0 || position >= Count)
                throw new ArgumentOutOfRangeException(nameof(position), "row " + position + " of " + Count);
            if (ItemClick == null)
                return false;
            ItemClick(this, new ItemClickEventArgs(position));
            return true;
        }

        public void SetSelection(int position) => Selection = position;

        /// <summary>
        /// This only records the position here. On Android it scrolls the list smoothly and leaves
        /// the selection as it was.
        /// </summary>
        public void SmoothScrollToPosition(int position) => Selection = position;
    }

    public class PopupWindow : Java.Lang.Object
    {
        /// <summary>
        /// Width and height are ignored in this stub, while Android sizes the popup window by them.
        /// </summary>
        public PopupWindow(View contentView, int width, int height)
        {
            ContentView = contentView;
        }

        internal View ContentView { get; }

        public bool OutsideTouchable { get; set; }

        internal Android.App.Activity Owner { get; private set; }

        internal View Anchor { get; private set; }

        public void ShowAsDropDown(View anchor)
        {
            Anchor = anchor;
            Owner = anchor.Context as Android.App.Activity;
            Phone.ShowWindow(this);
        }

        public void Dismiss() => Phone.RemoveWindow(this);
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public sealed class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        /// <summary>
        /// The duration argument is ignored here, whereas Android keeps the toast on screen for a
        /// short or long time by it.
        /// </summary>
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetText(resId));

        public void Show() => Phone.Toast(_text);
    }
}
