// Stand-in for the OxyPlot.Wpf control library, which no registry here serves: an OxyPlot render
// context that draws on a WPF Canvas (lines, polygons, text) and measures text with FormattedText.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// The library's context also overrides ellipses, rectangles and images and has settings such
    /// as UseStreamGeometry and TextMeasurementMethod; this one adds a new Shape or TextBlock to
    /// the canvas for each line, polygon or text.
    /// </summary>
    public class CanvasRenderContext : RenderContextBase
    {
        readonly Canvas canvas;
        readonly Stack<Rect> clips = new Stack<Rect>();

        public CanvasRenderContext(Canvas canvas)
        {
            this.canvas = canvas;
            RendersToScreen = true;
        }

        public override int ClipCount => clips.Count;
        public override void PushClip(OxyRect r) => clips.Push(new Rect(r.Left, r.Top, r.Width, r.Height));
        public override void PopClip() => clips.Pop();

        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            if (stroke.IsVisible() && thickness > 0)
                AddShape(new Polyline { Points = ToPoints(points) }, OxyColors.Undefined, stroke, thickness,
                    ShouldUseAntiAliasingForLine(edgeRenderingMode, points), dashArray, lineJoin);
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, EdgeRenderingMode edgeRenderingMode, double[] dashArray, LineJoin lineJoin)
        {
            AddShape(new Polygon { Points = ToPoints(points) }, fill, stroke, thickness,
                ShouldUseAntiAliasingForLine(edgeRenderingMode, points), dashArray, lineJoin);
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text) || !fill.IsVisible()) return;
            var block = new TextBlock { Text = text, Foreground = ToBrush(fill), FontWeight = FontWeight.FromOpenTypeWeight((int)fontWeight) };
            if (fontFamily != null) block.FontFamily = new FontFamily(fontFamily);
            if (fontSize > 0) block.FontSize = fontSize;
            if (maxSize.HasValue) { block.MaxWidth = maxSize.Value.Width; block.MaxHeight = maxSize.Value.Height; block.ClipToBounds = true; }
            block.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var size = block.DesiredSize;
            var dx = halign == HorizontalAlignment.Center ? -size.Width / 2 : halign == HorizontalAlignment.Right ? -size.Width : 0;
            var dy = valign == VerticalAlignment.Middle ? -size.Height / 2 : valign == VerticalAlignment.Bottom ? -size.Height : 0;
            var transform = new TransformGroup();
            transform.Children.Add(new TranslateTransform(dx, dy));
            transform.Children.Add(new RotateTransform(rotate));
            transform.Children.Add(new TranslateTransform(p.X, p.Y));
            block.RenderTransform = transform;
            Add(block);
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text)) return OxySize.Empty;
            var typeface = new Typeface(fontFamily != null ? new FontFamily(fontFamily) : SystemFonts.MessageFontFamily,
                FontStyles.Normal, FontWeight.FromOpenTypeWeight((int)fontWeight), FontStretches.Normal);
            var formatted = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface,
                fontSize > 0 ? fontSize : SystemFonts.MessageFontSize, Brushes.Black, 1.0);
            return new OxySize(formatted.WidthIncludingTrailingWhitespace, formatted.Height);
        }

        void AddShape(Shape shape, OxyColor fill, OxyColor stroke, double thickness, bool antiAlias, double[] dashArray, LineJoin lineJoin)
        {
            shape.Fill = ToBrush(fill);
            shape.Stroke = ToBrush(stroke);
            shape.StrokeThickness = thickness;
            if (dashArray != null) shape.StrokeDashArray = new DoubleCollection(dashArray);
            shape.StrokeLineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter;
            if (!antiAlias) RenderOptions.SetEdgeMode(shape, EdgeMode.Aliased);
            Add(shape);
        }

        // The current clip rectangle is in canvas coordinates; an element's Clip is taken before its RenderTransform.
        void Add(UIElement element)
        {
            if (clips.Count > 0)
            {
                var clip = new RectangleGeometry(clips.Peek());
                var inverse = element.RenderTransform.Value;
                if (inverse.HasInverse && !inverse.IsIdentity) { inverse.Invert(); clip.Transform = new MatrixTransform(inverse); }
                element.Clip = clip;
            }
            canvas.Children.Add(element);
        }

        static PointCollection ToPoints(IList<ScreenPoint> points) => new PointCollection(points.Select(p => new Point(p.X, p.Y)));

        /// <summary>
        /// A new brush is made on each call, where the library's context reuses cached brushes per
        /// color.
        /// </summary>
        static Brush ToBrush(OxyColor c) => c.IsVisible() ? new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B)) : null;
    }
}
