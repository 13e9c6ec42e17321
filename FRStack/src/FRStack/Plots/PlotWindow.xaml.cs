/*
 * Shows live radio and amplifier meter charts in two tabs, fed by a MeterPlots instance that
 * builds both plot models and supplies their values. A half-second dispatcher timer, started when
 * the window loads, asks that instance for one shared time stamp per tick and pushes radio and amp
 * values against it. Assigning the radio passes it on to the same MeterPlots. The selected tab
 * decides which chart the Save and Reset buttons act on. Closing stops the timer before releasing
 * the MeterPlots.
 */
using Flex.Smoothlake.FlexLib;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.SkiaSharp;
using OxyPlot.Wpf;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace FRStack.Plots
{
    public partial class PlotWindow : Window
    {
        Radio _fradio;
        /// <summary>
        /// Stopped before the MeterPlots is released on close, so no tick reaches a nulled field.
        /// </summary>
        DispatcherTimer timer;
        MeterPlots mp = new MeterPlots();

        public PlotWindow()
        {
            InitializeComponent();

            // The models are built before DataContext is set because these are plain properties
            // with no change notification, so the XAML bindings read them only once.
            this.myModel = mp.RadioMeterPlots(false);
            this.myAmpModel = mp.AmpMeterPlots();

            DataContext = this;

            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(dispatcherTimer_Tick);
            // A DispatcherTimer ticks on the UI thread, so plot updates here need no marshalling.
            timer.Interval = TimeSpan.FromSeconds(0.5);

        }
        public Radio fradio
        {
            get { return _fradio; }
            set
            {
                // The radio is forwarded only when it changes, so assigning the same radio again
                // leaves MeterPlots untouched.
                if (value != _fradio)
                {
                    _fradio = value;
                    mp.fradio = _fradio;
                }
            }
        }

        public OxyPlot.PlotModel myModel { get; set; }
        public OxyPlot.IPlotController myController { get; set; }
        public OxyPlot.PlotModel myAmpModel { get; set; }
        public OxyPlot.IPlotController myAmpController { get; set; }

        private void dispatcherTimer_Tick(Object sender, EventArgs e)
        {
            // One time stamp is taken per tick and shared, so radio and amp points from the same
            // tick line up on the time axis.
            var plotDateTime = mp.updatePlotX();
            mp.RadioPlotValues(plotDateTime);
            mp.AmpPlotValues(plotDateTime);
        }


        private void PlotWin_Closing(object sender, CancelEventArgs e)
        {
            timer.Stop();
            // The null-conditional lets this handler run a second time after mp has already been
            // cleared.
            mp?.Dispose();
            mp = null;
        }

        private void PlotWin_Loaded(object sender, RoutedEventArgs e)
        {
            // Sampling starts only once the window is loaded, not in the constructor.
            timer.Start();
        }
        public void CloseWnd()
        {
            // Releases the timer and plots first, then closes the window.
            PlotWin_Closing(this, null);
            Close();
        }

        private void SavePlot_Click(object sender, RoutedEventArgs e)
        {
            // save the selected tab
            if (myTabCtl.SelectedIndex == 0)
            {
                SaveRadioPlot_Click();
            }
            else
            {
                SaveAmpPlot_Click();
            }
        }

        private void SaveRadioPlot_Click()
        {
            var sfd = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "Raster bitmap (*.png)|*.png|Vector graphics (*.pdf or *.svg or *.xaml)|*.pdf;*.svg;*.xaml",
                DefaultExt = ".png"
            };
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The extension is lower-cased so a name such as "Plot.PNG" still picks the PNG
                // branch.
                switch (Path.GetExtension(sfd.FileName).ToLower())
                {
                    case ".png":
                        this.RadioPlotView.SaveBitmap(sfd.FileName, 0, 0);
                        break;
                    case ".svg":
                        // The canvas render context is used only to measure text, so the SVG
                        // layout matches the on-screen fonts.
                        var rc = new CanvasRenderContext(new Canvas());
                        var svgString = OxyPlot.SvgExporter.ExportToString(this.myModel, this.RadioPlotView.ActualWidth,
                            this.RadioPlotView.ActualHeight, false, rc);
                        File.WriteAllText(sfd.FileName, svgString);
                        break;
                    case ".pdf":
                        // The using block closes the file even if the export throws.
                        using (var stream = File.Create(sfd.FileName))
                        {
                            // Export the plot to the stream
                            OxyPlot.SkiaSharp.PdfExporter.Export(this.myModel, stream, (float)this.RadioPlotView.ActualWidth, (float)this.RadioPlotView.ActualHeight);
                        }
                        break;
                    case ".xaml":
                        this.RadioPlotView.SaveXaml(sfd.FileName);
                        break;
                }
                // Explorer opens with the saved file highlighted.
                OpenContainingFolder(sfd.FileName);
            }
        }

        private void SaveAmpPlot_Click()
        {
            var sfd = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "Raster bitmap (*.png)|*.png|Vector graphics (*.pdf or *.svg or *.xaml)|*.pdf;*.svg;*.xaml",
                DefaultExt = ".png"
            };
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Same dispatch as the radio save, but using the amp model and view.
                switch (Path.GetExtension(sfd.FileName).ToLower())
                {
                    case ".png":
                        this.AmpPlotView.SaveBitmap(sfd.FileName, 0, 0);
                        break;
                    case ".svg":
                        var rc = new CanvasRenderContext(new Canvas());
                        var svgString = OxyPlot.SvgExporter.ExportToString(this.myAmpModel, this.AmpPlotView.ActualWidth,
                            this.AmpPlotView.ActualHeight, false, rc);
                        File.WriteAllText(sfd.FileName, svgString);
                        break;
                    case ".pdf":
                        using (var stream = File.Create(sfd.FileName))
                        {
                            // Export the plot to the stream
                            OxyPlot.SkiaSharp.PdfExporter.Export(this.myAmpModel, stream, (float)this.AmpPlotView.ActualWidth, (float)this.AmpPlotView.ActualHeight);
                        }
                        break;
                    case ".xaml":
                        this.AmpPlotView.SaveXaml(sfd.FileName);
                        break;
                }
                OpenContainingFolder(sfd.FileName);
            }
        }
        private void OpenContainingFolder(string fileName)
        {
            // Quoting the path keeps names that contain spaces or commas as a single /select
            // argument.
            var processStartInfo = new ProcessStartInfo("explorer.exe", "/select," + "\"" + fileName + "\"");
            Process.Start(processStartInfo);
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            if (myTabCtl.SelectedIndex == 0)
            {
                // Restores every axis of the visible chart to its automatic range after the user
                // has zoomed or panned.
                this.RadioPlotView.ResetAllAxes();
            }
            else
            {
                this.AmpPlotView.ResetAllAxes();
            }
        }

        private void TempUnitsItem_Click(object sender, RoutedEventArgs e)
        {
            // Skipped once the window has closed and mp has been cleared.
            mp?.UpdateTempUnits();
        }

    }
}
