using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FRStack.Plots;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xunit;

namespace FRStack.Tests
{
    [Collection(StandInRadio.Name)]
    public class MeterPlotsTests
    {
        static double LastY(PlotModel model, string title) =>
            ((List<PlotDateItem>)model.Series.OfType<LineSeries>().Single(s => s.Title == title).ItemsSource).Last().Y;

        // As PlotWindow does it: both models built, the radio handed on, one plot tick while the
        // radio transmits; then the PDF export PlotWindow uses (its PNG and SVG exports go through WPF).
        [Fact]
        public void MeterReadingsArePlottedAndThePlotExportsToPdf()
        {
            var radio = StandInRadio.Connected();
            using (var mp = new MeterPlots())
            {
                var radioModel = mp.RadioMeterPlots(false);
                var ampModel = mp.AmpMeterPlots();
                mp.fradio = radio;
                Assert.Equal(radio.Nickname + " - Connected", radioModel.Title);
                Assert.Equal(radio.ActiveAmplifier.Model + " - Connected", ampModel.Title);

                radio.MoxRadio = true;
                var now = mp.updatePlotX();
                mp.RadioPlotValues(now);
                mp.AmpPlotValues(now);
                radio.MoxRadio = false;

                Assert.True(LastY(radioModel, "Pwr") > 0);
                Assert.True(LastY(radioModel, "Volt") > 0);
                Assert.True(LastY(ampModel, "Pwr") > 0);
                Assert.InRange(LastY(ampModel, "SWR"), 1, 1.5); // read as a return loss

                var pdf = new MemoryStream();
                OxyPlot.SkiaSharp.PdfExporter.Export(radioModel, pdf, 800, 450);
                Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf.ToArray(), 0, 4));
            }
        }

        // Sample data pulls the window end back to this minute, so the next tick slides the time axes.
        [Fact]
        public void RadioTimeAxisSlidesWithTheAmplifiers()
        {
            using (var mp = new MeterPlots())
            {
                var radioAxis = mp.RadioMeterPlots(true).Axes.OfType<DateTimeAxis>().Single();
                var ampAxis = mp.AmpMeterPlots().Axes.OfType<DateTimeAxis>().Single();
                double end = radioAxis.Maximum;
                mp.updatePlotX();
                Assert.True(radioAxis.Maximum > end);
                Assert.Equal(ampAxis.Maximum, radioAxis.Maximum);
            }
        }
    }
}
