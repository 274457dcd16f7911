using AndroidX.ViewPager.Widget;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace A1207AndroidApp.Controls
{
  /// <summary>
  /// ViewPager whose pages change only from code, for example through CurrentItem. Touch, key and
  /// scroll input are all refused.
  /// </summary>
  public class DisablableViewPager : ViewPager
  {
    public DisablableViewPager(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    public DisablableViewPager(Context context) : base (context) { }

    public DisablableViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
    {
      // The styled attributes are obtained but never used; they are recycled at once.
      var styledAttributes = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.ViewPager, 0, 0);
      styledAttributes.Recycle();
    }

    public override bool OnInterceptTouchEvent(MotionEvent ev)
    {
      // Doesn't allow pass touch event to ViewPager
      return false;
    }

    public override bool OnTouchEvent(MotionEvent e)
    {
      // Never allow swiping to switch between pages
      return false;
    }

    public override bool CanScrollHorizontally(int direction)
    {
      // Doesn't allow manual scrolling of the ViewPager
      return false;
    }

    public override bool ExecuteKeyEvent(KeyEvent @event)
    {
      // Doesn't handle navigation keys to switch between pages
      return false;
    }
  }
}
