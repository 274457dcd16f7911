// Stand-in for the Android platform (Mono.Android): Android.Graphics over SkiaSharp (Bitmap, Canvas, Color) and Drawables.
using System;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color Transparent => new Color(0);

        public static explicit operator int(Color color) => color._argb;
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Sk;

        private Bitmap(SKBitmap bitmap)
        {
            Sk = bitmap;
        }

        /// <summary>
        /// The config is ignored: every bitmap is 32-bit BGRA premultiplied, cleared to
        /// transparent.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            var bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul));
            bitmap.Erase(SKColors.Transparent);
            return new Bitmap(bitmap);
        }

        internal static Bitmap Wrap(SKBitmap bitmap) => new Bitmap(bitmap);

        public static Bitmap CreateBitmap(Bitmap source) => new Bitmap(source.Sk.Copy());

        internal int Width => Sk.Width;

        internal int Height => Sk.Height;

        public int GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Sk.Width || y >= Sk.Height)
                throw new Java.Lang.IllegalArgumentException("x and y must be inside the bitmap");
            return unchecked((int)(uint)Sk.GetPixel(x, y));
        }

        /// <summary>
        /// The format is ignored and PNG is always written; the result is always true, where
        /// Android returns false when it cannot compress.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, System.IO.Stream stream)
        {
            using (var image = SKImage.FromBitmap(Sk))
            using (var data = image.Encode(SKEncodedImageFormat.Png, quality))
                data.SaveTo(stream);
            return true;
        }

        public void Recycle()
        {
            Sk?.Dispose();
            Sk = null;
        }

        protected override void Dispose(bool disposing) => Recycle();

        public sealed class Config : Java.Lang.Object
        {
            private Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat()
            {
            }

            public static CompressFormat Png { get; } = new CompressFormat();
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName)
        {
            var bitmap = System.IO.File.Exists(pathName) ? SKBitmap.Decode(pathName) : null;
            return bitmap == null ? null : Bitmap.Wrap(bitmap);
        }
    }

    public sealed class Canvas : Java.Lang.Object
    {
        internal readonly SKCanvas Sk;

        public Canvas(Bitmap bitmap)
        {
            Sk = new SKCanvas(bitmap.Sk);
            Width = bitmap.Width;
            Height = bitmap.Height;
        }

        internal int Width { get; }

        internal int Height { get; }

        protected override void Dispose(bool disposing) => Sk.Dispose();
    }
}

namespace Android.Graphics.Drawables
{
    // A drawable resource: its name, its tint, and how it paints (a PNG file, a solid colour, or an opaque placeholder).
    public class Drawable : Java.Lang.Object
    {
        internal Drawable(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        internal int? Tint;

        internal SKBitmap Bitmap;

        internal void Draw(SKCanvas canvas, int width, int height)
        {
            var source = Bitmap != null ? (Bitmap: Bitmap, Color: 0) : Android.Platform.Drawables.Load(Name);
            if (source.Bitmap != null)
            {
                using (var paint = new SKPaint { FilterQuality = SKFilterQuality.Medium })
                {
                    if (Tint.HasValue)
                        paint.ColorFilter = SKColorFilter.CreateBlendMode(new SKColor((uint)Tint.Value), SKBlendMode.SrcIn);
                    canvas.DrawBitmap(source.Bitmap, new SKRect(0, 0, width, height), paint);
                }
            }
            else
            {
                using (var paint = new SKPaint { Color = new SKColor((uint)(Tint ?? source.Color)) })
                    canvas.DrawRect(0, 0, width, height, paint);
            }
        }
    }
}
