using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace FRStack
{
    /// <summary>
    /// Heading display of the rotor link: the map image named in RotorSettings (an embedded
    /// resource), with a line from its centre out to the radius in the direction of the heading.
    /// </summary>
    public sealed partial class RotorWindow : Window
    {
        private readonly RotorSettings settings;
        private int heading;

        public RotorWindow(RotorSettings settings)
        {
            InitializeComponent();
            this.settings = settings;

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(settings.image ?? string.Empty))
            {
                if (stream != null)
                {
                    mapImage.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
            }
            mapCanvas.Width = Math.Max(mapImage.Source?.Width ?? 0, settings.centerX + settings.radius);
            mapCanvas.Height = Math.Max(mapImage.Source?.Height ?? 0, settings.centerY + settings.radius);
            rangeCircle.Width = rangeCircle.Height = 2 * settings.radius;
            Canvas.SetLeft(rangeCircle, settings.centerX - settings.radius);
            Canvas.SetTop(rangeCircle, settings.centerY - settings.radius);
            Heading = 0;
        }

        /// <summary>
        /// Heading in degrees clockwise from north (0 at the top of the map).
        /// </summary>
        public int Heading
        {
            get => heading;
            set
            {
                heading = value;
                double rad = value * Math.PI / 180.0;
                headingLine.X1 = settings.centerX;
                headingLine.Y1 = settings.centerY;
                headingLine.X2 = settings.centerX + settings.radius * Math.Sin(rad);
                headingLine.Y2 = settings.centerY - settings.radius * Math.Cos(rad);
                headingText.Text = value.ToString("000") + "\u00b0";
            }
        }
    }
}
