// Stand-in for the Xceed.Wpf.Toolkit control library, which no registry here serves: plain WPF
// controls with only the members that FRStack's .cs and .xaml files use.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection { Increase, Decrease }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction) { Direction = direction; }
        public SpinDirection Direction { get; }
    }

    /// <summary>Its content beside an up and a down button; each click raises Spin.</summary>
    public class ButtonSpinner : ContentControl
    {
        public event EventHandler<SpinEventArgs> Spin;

        public ButtonSpinner()
        {
            var buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            foreach (var direction in new[] { SpinDirection.Increase, SpinDirection.Decrease })
            {
                var button = new FrameworkElementFactory(typeof(RepeatButton));
                button.SetValue(ContentProperty, direction == SpinDirection.Increase ? "\u25B2" : "\u25BC");
                button.SetValue(FontSizeProperty, 7.0);
                button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => Spin?.Invoke(this, new SpinEventArgs(direction))));
                buttons.AppendChild(button);
            }
            var root = new FrameworkElementFactory(typeof(DockPanel));
            root.AppendChild(buttons);
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(ButtonSpinner)) { VisualTree = root };
        }
    }

    /// <summary>The selected color as editable text ("#AARRGGBB" or a color name).</summary>
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(nameof(SelectedColor),
            typeof(Color?), typeof(ColorPicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Color? SelectedColor
        {
            get => (Color?)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        public ColorPicker()
        {
            var box = new FrameworkElementFactory(typeof(TextBox));
            box.SetBinding(TextBox.TextProperty, new Binding(nameof(SelectedColor)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            Template = new ControlTemplate(typeof(ColorPicker)) { VisualTree = box };
        }
    }

    /// <summary>
    /// Unlike the toolkit's numeric up-down, with Value, Minimum, Maximum and Increment behind a
    /// text box and spinner, this has no members and no template, so it shows nothing; DoubleUpDown
    /// below is the same.
    /// </summary>
    public class IntegerUpDown : Control { }

    public class DoubleUpDown : Control { }
}
