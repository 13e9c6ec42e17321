// Stand-in for the OxyPlot.Wpf control library, which no registry here serves: a plain PlotView that
// draws its OxyPlot.Core PlotModel on a Canvas (through CanvasRenderContext), with only the members that
// FRStack uses.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(PlotModel),
            typeof(PlotView), new PropertyMetadata(null, (d, e) => ((PlotView)d).OnModelChanged((PlotModel)e.OldValue)));

        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register(nameof(Controller),
            typeof(IPlotController), typeof(PlotView));

        readonly Canvas canvas = new Canvas { ClipToBounds = true };

        public PlotView()
        {
            AddVisualChild(canvas);
        }

        public PlotModel Model { get => (PlotModel)GetValue(ModelProperty); set => SetValue(ModelProperty, value); }
        public IPlotController Controller { get => (IPlotController)GetValue(ControllerProperty); set => SetValue(ControllerProperty, value); }

        public PlotModel ActualModel => Model;
        Model IView.ActualModel => Model;
        public IController ActualController => Controller;
        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        protected override int VisualChildrenCount => 1;
        protected override Visual GetVisualChild(int index) => canvas;

        void OnModelChanged(PlotModel old)
        {
            ((IPlotModel)old)?.AttachPlotView(null);
            ((IPlotModel)Model)?.AttachPlotView(this);
            InvalidatePlot(true);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            InvalidatePlot(false);
        }

        /// <summary>Updates the model (its data too when updateData) and draws it anew, on the UI thread.</summary>
        public void InvalidatePlot(bool updateData = true)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                canvas.Children.Clear();
                var model = (IPlotModel)Model;
                if (model == null) return;
                model.Update(updateData);
                if (ActualWidth > 0 && ActualHeight > 0)
                    model.Render(new CanvasRenderContext(canvas), ClientArea);
            }));
        }

        public void ResetAllAxes()
        {
            Model?.ResetAllAxes();
            InvalidatePlot(false);
        }

        /// <summary>Saves the plot as PNG; a width or height of 0 takes the view's current size.</summary>
        public void SaveBitmap(string fileName, int width, int height)
        {
            width = width > 0 ? width : (int)ActualWidth;
            height = height > 0 ? height : (int)ActualHeight;
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(RenderToCanvas(width, height, Brushes.White));
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(fileName))
                encoder.Save(stream);
        }

        /// <summary>Saves the plot, at the view's current size, as a XAML Canvas.</summary>
        public void SaveXaml(string fileName)
        {
            File.WriteAllText(fileName, XamlWriter.Save(RenderToCanvas(ActualWidth, ActualHeight, null)));
        }

        Canvas RenderToCanvas(double width, double height, Brush background)
        {
            var target = new Canvas { Width = width, Height = height, Background = background };
            ((IPlotModel)Model).Render(new CanvasRenderContext(target), new OxyRect(0, 0, width, height));
            target.Measure(new Size(width, height));
            target.Arrange(new Rect(0, 0, width, height));
            target.UpdateLayout();
            InvalidatePlot(false);
            return target;
        }

        // IPlotView members that only a mouse controller calls; this view takes no mouse input.
        public void HideTracker() { }
        public void ShowTracker(TrackerHitResult trackerHitResult) { }
        public void HideZoomRectangle() { }
        public void ShowZoomRectangle(OxyRect rectangle) { }
        public void SetCursorType(CursorType cursorType) { }
        public void SetClipboardText(string text) { }
    }
}
