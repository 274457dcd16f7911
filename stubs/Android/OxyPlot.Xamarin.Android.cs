// Stand-in for the Android platform (OxyPlot.Xamarin.Android): PlotView renders its OxyPlot model over SkiaSharp.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Platform;
using Android.Util;
using Android.Views;
using SkiaSharp;

namespace OxyPlot.Xamarin.Android
{
    public class PlotView : View, IPlotView
    {
        private PlotModel _model;
        private bool _layoutPending;

        public PlotView(Context context) : base(context)
        {
        }

        public PlotView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// defStyle is dropped here, while the real view passes it on to View.
        /// </summary>
        public PlotView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs)
        {
        }

        public PlotModel Model
        {
            get => _model;
            set
            {
                if (_model == value)
                    return;
                if (_model != null)
                    ((IPlotModel)_model).AttachPlotView(null);
                _model = value;
                if (value != null)
                    ((IPlotModel)value).AttachPlotView(this);
                InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Fixed at the phone's density of 2 here rather than read from the display metrics.
        /// </summary>
        public double Scale => Phone.Density;

        // Updates the model and lays it out on the UI thread, as the next draw would (axis transforms follow).
        public void InvalidatePlot(bool updateData = true)
        {
            // Besides updating, this posts a measuring render with no canvas, so axis transforms
            // are set without any draw; further calls before it runs share that one post through
            // _layoutPending, and it renders whichever model is current by then.
            var model = _model;
            if (model == null)
                return;
            lock (model.SyncRoot)
                ((IPlotModel)model).Update(updateData);
            if (_layoutPending)
                return;
            _layoutPending = true;
            Phone.Post(() =>
            {
                _layoutPending = false;
                var current = _model;
                if (current == null)
                    return;
                lock (current.SyncRoot)
                    ((IPlotModel)current).Render(new SkiaRenderContext(null, Scale), Width / Scale, Height / Scale);
            });
        }

        protected override void OnDraw(Canvas canvas)
        {
            var model = _model;
            if (model == null)
                return;
            canvas.Sk.Save();
            canvas.Sk.Scale((float)Scale);
            lock (model.SyncRoot)
                ((IPlotModel)model).Render(new SkiaRenderContext(canvas.Sk, Scale), Width / Scale, Height / Scale);
            canvas.Sk.Restore();
        }

        Model IView.ActualModel => _model;

        PlotModel IPlotView.ActualModel => _model;

        /// <summary>
        /// No controller here, so touches and mouse input never reach the model, unlike the real
        /// view, which falls back to a default PlotController.
        /// </summary>
        IController IView.ActualController => null;

        OxyRect IView.ClientArea => new OxyRect(0, 0, Width / Scale, Height / Scale);

        /// <summary>
        /// Tracker, zoom rectangle, clipboard and cursor requests all do nothing in this stub.
        /// </summary>
        void IPlotView.HideTracker()
        {
        }

        void IView.HideZoomRectangle()
        {
        }

        void IPlotView.SetClipboardText(string text)
        {
        }

        void IView.SetCursorType(CursorType cursorType)
        {
        }

        void IPlotView.ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        void IView.ShowZoomRectangle(OxyRect rectangle)
        {
        }
    }

    public static class ExtensionMethods
    {
        public static ScreenPoint[] GetTouchPoints(this MotionEvent e, double scale) =>
            Enumerable.Range(0, e.PointerCount).Select(i => new ScreenPoint(e.GetX(i) / scale, e.GetY(i) / scale)).ToArray();

        public static OxyTouchEventArgs ToTouchEventArgs(this MotionEvent e, double scale) => new OxyTouchEventArgs
        {
            Position = new ScreenPoint(e.GetX() / scale, e.GetY() / scale),
            DeltaTranslation = new ScreenVector(0, 0),
            DeltaScale = new ScreenVector(1, 1)
        };
    }

    // OxyPlot's drawing calls on an SKCanvas, in device-independent units; a null canvas only measures (layout pass).
    internal sealed class SkiaRenderContext : RenderContextBase
    {
        private readonly SKCanvas _canvas;
        private readonly double _scale;

        internal SkiaRenderContext(SKCanvas canvas, double scale)
        {
            _canvas = canvas;
            _scale = scale;
            RendersToScreen = true;
        }

        private static SKColor Sk(OxyColor c) => new SKColor(c.R, c.G, c.B, c.A);

        private static SKPath Path(IList<ScreenPoint> points, bool close)
        {
            var path = new SKPath();
            for (int i = 0; i < points.Count; i++)
            {
                if (i == 0)
                    path.MoveTo((float)points[i].X, (float)points[i].Y);
                else
                    path.LineTo((float)points[i].X, (float)points[i].Y);
            }
            if (close)
                path.Close();
            return path;
        }

        private SKPaint Stroke(OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = Sk(stroke),
                StrokeWidth = (float)thickness,
                IsAntialias = !aliased,
                StrokeJoin = lineJoin == LineJoin.Round ? SKStrokeJoin.Round : lineJoin == LineJoin.Bevel ? SKStrokeJoin.Bevel : SKStrokeJoin.Miter
            };
            if (dashArray != null && dashArray.Length >= 2)
                paint.PathEffect = SKPathEffect.CreateDash(dashArray.Select(d => (float)(d * thickness)).ToArray(), 0);
            return paint;
        }

        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            if (_canvas == null || points.Count < 2 || stroke.A == 0 || thickness <= 0)
                return;
            using (var path = Path(points, false))
            using (var paint = Stroke(stroke, thickness, dashArray, lineJoin, aliased))
                _canvas.DrawPath(path, paint);
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            if (_canvas == null || points.Count < 2)
                return;
            using (var path = Path(points, true))
            {
                if (fill.A != 0)
                {
                    using (var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = Sk(fill), IsAntialias = !aliased })
                        _canvas.DrawPath(path, paint);
                }
                if (stroke.A != 0 && thickness > 0)
                {
                    using (var paint = Stroke(stroke, thickness, dashArray, lineJoin, aliased))
                        _canvas.DrawPath(path, paint);
                }
            }
        }

        private static SKPaint TextPaint(OxyColor fill, string fontFamily, double fontSize, double fontWeight) => new SKPaint
        {
            Color = Sk(fill),
            TextSize = (float)fontSize,
            IsAntialias = true,
            Typeface = SKTypeface.FromFamilyName(fontFamily, fontWeight >= 700 ? SKFontStyle.Bold : SKFontStyle.Normal)
        };

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate,
            HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (_canvas == null || string.IsNullOrEmpty(text) || fill.A == 0)
                return;
            using (var paint = TextPaint(fill, fontFamily, fontSize, fontWeight))
            {
                var size = MeasureText(text, fontFamily, fontSize, fontWeight);
                float dx = halign == HorizontalAlignment.Center ? -(float)size.Width / 2 : halign == HorizontalAlignment.Right ? -(float)size.Width : 0;
                float dy = valign == VerticalAlignment.Middle ? -(float)size.Height / 2 : valign == VerticalAlignment.Bottom ? -(float)size.Height : 0;
                _canvas.Save();
                _canvas.Translate((float)p.X, (float)p.Y);
                _canvas.RotateDegrees((float)rotate);
                _canvas.DrawText(text, dx, dy - paint.FontMetrics.Ascent, paint);
                _canvas.Restore();
            }
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text))
                return OxySize.Empty;
            using (var paint = TextPaint(OxyColors.Black, fontFamily, fontSize, fontWeight))
                return new OxySize(paint.MeasureText(text), paint.FontMetrics.Descent - paint.FontMetrics.Ascent);
        }

        public override bool SetClip(OxyRect clippingRect)
        {
            if (_canvas == null)
                return true;
            _canvas.Save();
            _canvas.ClipRect(new SKRect((float)clippingRect.Left, (float)clippingRect.Top, (float)clippingRect.Right, (float)clippingRect.Bottom));
            return true;
        }

        public override void ResetClip() => _canvas?.Restore();
    }
}
