/*
 * Maps a System.Drawing rectangle in device pixels to a WPF Rect using the visual's
 * TransformFromDevice. For example, at 144 DPI a width of 300 becomes 200.
 */
using System.Windows;
using System.Windows.Media;

public sealed class VisualRectMapper
{
    private Matrix _matrix;
    public bool IsTransformReady;

    public VisualRectMapper(Visual visual)
    {
        PresentationSource source = PresentationSource.FromVisual(visual);
        if ((source != null) && (source.CompositionTarget != null))
        {
            _matrix = source.CompositionTarget.TransformFromDevice;
            IsTransformReady = true;
        }
    }

    public Rect ToWpfRect(System.Drawing.Rectangle rectangle)
    {
        Rect rect = new Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        // With no presentation source, the rectangle is returned unscaled.
        if (IsTransformReady)
        {
            rect.Transform(_matrix);
        }
        return rect;
    }
}
