using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

using System;

namespace A1207AndroidApp.Controls
{
    public class ShapedImageButton : RepeatImageButton
    {
        protected ShapedImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ShapedImageButton(Context context) : base(context)
        {
        }

        public ShapedImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// A press on a transparent pixel returns true, consuming the event before the base sees
        /// it, so no press or click follows. Later events of a press always reach the base, so a
        /// release anywhere stops the repeat.
        /// </summary>
        public override bool OnTouchEvent(Android.Views.MotionEvent e) => (e.Action == Android.Views.MotionEventActions.Down
                && IsPixelTransparent((int)e.GetX(), (int)e.GetY())) || base.OnTouchEvent(e);

        private bool IsPixelTransparent(int x, int y)
        {
            var bitmap = Bitmap.CreateBitmap(this.Width, this.Height, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            this.Draw(canvas);

            int pixel = (int)Color.Transparent;

            try
            {

                pixel = bitmap.GetPixel(x, y);
            }
            catch (Java.Lang.IllegalArgumentException)
            {
                // Coordinates outside the bitmap land here; pixel stays transparent, so the event
                // is also swallowed.
                Pressed = false;
            }

            bitmap.Recycle();

            return pixel == (int)Color.Transparent;
        }
    }
}
