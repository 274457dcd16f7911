// Stand-in for the Android platform (AndroidX, Google Material): AppCompat, Core, Fragment, ViewPager and Snackbar.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Platform;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        internal int State;
        internal string Tag;
        internal ViewGroup Container;

        public Fragment()
        {
        }

        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        public View View { get; internal set; }

        public virtual bool UserVisibleHint { get; set; } = true;

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        private Context RequireContext() => Context ?? throw new InvalidOperationException("Fragment " + GetType().Name + " not attached to a context.");

        public string GetText(int resId) => RequireContext().GetText(resId);

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            if (Activity == null)
                throw new InvalidOperationException("Fragment " + GetType().Name + " not attached to Activity");
            Phone.StartActivity(Activity, this, intent, requestCode);
        }
    }

    // Keeps the fragments of one activity and moves them along with the activity's state
    // (1 created, 2 started, 3 resumed; 0 destroyed).
    public class FragmentManager : Java.Lang.Object
    {
        internal readonly List<Fragment> Fragments = new List<Fragment>();
        private readonly FragmentActivity _activity;
        private int _state;

        internal FragmentManager(FragmentActivity activity)
        {
            _activity = activity;
        }

        internal Fragment FindFragmentByTag(string tag) => Fragments.FirstOrDefault(f => f.Tag == tag);

        // Adds the fragment; it follows the activity's state once Commit runs.
        internal void Add(Fragment fragment, ViewGroup container, string tag)
        {
            fragment.Tag = tag;
            fragment.Container = container;
            Fragments.Add(fragment);
        }

        internal void Commit() => MoveTo(_state);

        internal void MoveTo(int state)
        {
            _state = state;
            foreach (var fragment in Fragments.ToList())
                Move(fragment, state);
        }

        internal void Save(Bundle outState)
        {
            // Every created fragment writes into the activity's own bundle here. AndroidX gives
            // each fragment a separate bundle, so keys can collide in this stub but not there.
            foreach (var fragment in Fragments.Where(f => f.State >= 1))
                fragment.OnSaveInstanceState(outState);
        }

        private void Move(Fragment f, int target)
        {
            if (f.State < 1 && target >= 1)
            {
                f.Activity = _activity;
                // Each callback gets null as saved state here, and there is no onAttach or
                // onDestroyView step, whereas AndroidX passes a restored fragment its saved
                // bundle.
                f.OnCreate(null);
                var view = f.OnCreateView(new LayoutInflater(_activity), f.Container, null);
                if (view != null)
                {
                    f.View = view;
                    f.Container?.AddView(view);
                    f.OnViewCreated(view, null);
                }
                f.OnActivityCreated(null);
                f.State = 1;
            }
            if (f.State < 2 && target >= 2)
            {
                f.OnStart();
                f.State = 2;
            }
            if (f.State < 3 && target >= 3)
            {
                f.OnResume();
                f.State = 3;
            }
            if (f.State > 2 && target <= 2)
            {
                f.OnPause();
                f.State = 2;
            }
            if (f.State > 1 && target <= 1)
            {
                f.OnStop();
                f.State = 1;
            }
            if (f.State > 0 && target <= 0)
            {
                if (f.View != null)
                {
                    f.Container?.RemoveView(f.View);
                    f.View = null;
                }
                f.OnDestroy();
                f.State = 0;
                f.Activity = null;
            }
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(this);
        }

        public FragmentManager SupportFragmentManager { get; }

        internal override void AfterCreate() => SupportFragmentManager.MoveTo(1);

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.MoveTo(2);
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();
            SupportFragmentManager.MoveTo(3);
        }

        protected override void OnPause()
        {
            SupportFragmentManager.MoveTo(2);
            base.OnPause();
        }

        protected override void OnStop()
        {
            SupportFragmentManager.MoveTo(1);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.MoveTo(0);
            base.OnDestroy();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            SupportFragmentManager.Save(outState);
        }

        // A result for a fragment goes to that fragment, as FragmentActivity dispatches it.
        internal override void DeliverResult(object fragment, int requestCode, Result resultCode, Intent data)
        {
            if (fragment is Fragment f)
                f.OnActivityResult(requestCode, (int)resultCode, data);
            else
                base.DeliverResult(fragment, requestCode, resultCode, data);
        }
    }

    public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        private readonly FragmentManager _fragmentManager;
        private Fragment _primary;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            _fragmentManager = fm;
        }

        public abstract Fragment GetItem(int position);

        public virtual long GetItemId(int position) => position;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            string tag = "android:switcher:" + container.Id + ":" + GetItemId(position);
            var fragment = _fragmentManager.FindFragmentByTag(tag);
            if (fragment == null)
            {
                fragment = GetItem(position);
                if (fragment != _primary)
                    fragment.UserVisibleHint = false;
                _fragmentManager.Add(fragment, container, tag);
            }
            else if (fragment != _primary)
            {
                fragment.UserVisibleHint = false;
            }
            return fragment;
        }

        public override void FinishUpdate(ViewGroup container) => _fragmentManager.Commit();

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var fragment = (Fragment)@object;
            if (fragment != _primary)
            {
                if (_primary != null)
                    _primary.UserVisibleHint = false;
                fragment.UserVisibleHint = true;
                _primary = fragment;
            }
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object InstantiateItem(ViewGroup container, int position);

        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
        }

        public virtual void FinishUpdate(ViewGroup container)
        {
        }

        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
    }

    // Creates and keeps every page; only the current one is on screen.
    public class ViewPager : ViewGroup
    {
        private PagerAdapter _adapter;
        private Java.Lang.Object[] _items = new Java.Lang.Object[0];

        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewPager(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private bool _laidOut;

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                _items = new Java.Lang.Object[0];
                if (_laidOut)
                    Populate();
            }
        }

        // The pages come at the first layout pass, after the activity has resumed, as a phone's pager makes them.
        internal override void Layout()
        {
            _laidOut = true;
            if (_adapter != null && _items.Length != _adapter.Count)
                Populate();
            base.Layout();
        }

        private void Populate()
        {
            _items = new Java.Lang.Object[_adapter.Count];
            for (int i = 0; i < _items.Length; i++)
                _items[i] = _adapter.InstantiateItem(this, i);
            CurrentItem = Math.Min(CurrentItem, Math.Max(0, _items.Length - 1));
            if (_items.Length > 0)
                _adapter.SetPrimaryItem(this, CurrentItem, _items[CurrentItem]);
            _adapter.FinishUpdate(this);
        }

        internal int CurrentItem { get; private set; }

        /// <summary>
        /// Stored but never read: every page is created, whereas Android's ViewPager keeps only
        /// this many pages on each side of the current one.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;

        internal View CurrentPage => _items.Length == 0 ? null : Children.FirstOrDefault(c => _adapter.IsViewFromObject(c, _items[CurrentItem]));

        /// <summary>
        /// smoothScroll is ignored, and the page changes at once.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (_items.Length == 0)
            {
                CurrentItem = Math.Max(0, item);
                return;
            }
            CurrentItem = Math.Max(0, Math.Min(item, _items.Length - 1));
            _adapter.SetPrimaryItem(this, CurrentItem, _items[CurrentItem]);
        }

        /// <summary>
        /// Both touch handlers return false, so no swipe changes the page here, unlike Android,
        /// where dragging turns the pages.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public override bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>
        /// The direction is ignored, so any pager with more than one page reports it can scroll
        /// either way. Android checks whether a page lies in that direction.
        /// </summary>
        public virtual bool CanScrollHorizontally(int direction) => _items.Length > 1;

        /// <summary>
        /// Keys never move the pager here, while Android turns pages on arrow keys.
        /// </summary>
        public virtual bool ExecuteKeyEvent(KeyEvent @event) => false;
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : FragmentActivity
    {
        internal AndroidX.AppCompat.Widget.Toolbar SupportActionBar;

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => SupportActionBar = toolbar;
    }

    public class AlertDialog : Dialog
    {
        internal AlertParams Params;

        private AlertDialog(Context context) : base(context)
        {
        }

        public Button GetButton(int whichButton) => Params.ButtonViews.TryGetValue(whichButton, out var b) ? b : null;

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private readonly AlertParams _params = new AlertParams();

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder SetCancelable(bool cancelable)
            {
                _params.Cancelable = cancelable;
                return this;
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

            public Builder SetTitle(int titleId) => SetTitle(_context.GetText(titleId));

            public Builder SetView(View view)
            {
                _params.View = view;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _params.Buttons[(int)DialogButtonType.Positive] = (text, handler);
                return this;
            }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(_context.GetText(textId), handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _params.Buttons[(int)DialogButtonType.Negative] = (text, handler);
                return this;
            }

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(_context.GetText(textId), handler);

            public Builder SetSingleChoiceItems(IListAdapter adapter, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                _params.Items = adapter;
                _params.CheckedItem = checkedItem;
                _params.ItemHandler = handler;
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
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal string Title { get; private set; }

        public void SetTitle(int resId) => Title = Context.GetText(resId);

        public event EventHandler<NavigationClickEventArgs> NavigationClick;

        internal bool PerformNavigationClick()
        {
            NavigationClick?.Invoke(this, new NavigationClickEventArgs(this));
            return NavigationClick != null;
        }

        public sealed class NavigationClickEventArgs : EventArgs
        {
            /// <summary>
            /// The view argument is dropped, unlike Android, whose event arguments expose it.
            /// </summary>
            public NavigationClickEventArgs(View view)
            {
            }
        }
    }

    public class AppCompatEditText : EditText
    {
        public AppCompatEditText(Context context) : base(context)
        {
        }

        public AppCompatEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AppCompatEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected AppCompatEditText(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class AppCompatImageButton : ImageButton
    {
        public AppCompatImageButton(Context context) : base(context)
        {
        }

        public AppCompatImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected AppCompatImageButton(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);

        /// <summary>
        /// Every permission is reported as granted here, while Android answers from the permissions
        /// the app actually holds.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// Always false here, whereas Android returns true after the user has denied the permission
        /// before.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;

        /// <summary>
        /// No prompt is shown. Through Phone.Post, every requested permission is later delivered as
        /// granted, unlike Android, which asks the user.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Phone.Post(() => activity.DeliverPermissions(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    public static class DrawableCompat
    {
        public static void SetTint(Android.Graphics.Drawables.Drawable drawable, int tint) => drawable.Tint = tint;
    }
}

namespace Google.Android.Material.Snackbar
{
    public sealed class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;

        private Snackbar(View view, string text)
        {
            View = view;
            Text = text;
        }

        internal View View { get; }

        internal string Text { get; }

        internal string ActionText { get; private set; }

        internal Action<View> Action { get; private set; }

        /// <summary>
        /// The duration is ignored here, while Material keeps a snackbar shown for a short, long or
        /// indefinite time by it.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text);

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            ActionText = text;
            Action = clickHandler;
            return this;
        }

        public void Show() => Phone.ShowWindow(this);
    }
}
