/*
 * Builds and feeds two live OxyPlot strip charts: one for the radio's transmit meters and one for
 * its active amplifier's meters. Each is a PlotModel with one time axis along the bottom and
 * several Y axes stacked in vertical bands. FlexLib meter events arrive through handlers that
 * round each reading, zero some of them outside transmit, and push them into SmoothFilter holds,
 * locking each hold while it is touched. updatePlotX returns the time that RadioPlotValues and
 * AmpPlotValues use as X. Those two methods read the holds, clamp negatives to zero, append one
 * point per series and drop points older than the pan limit. RadioMeterPlots and AmpMeterPlots
 * must both run before a radio is assigned to fradio, since the setter and the value methods write
 * to both models and their axes.
 */
using Flex.Smoothlake.FlexLib;
using FRStack.Properties;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FRStack.Plots
{
	internal class MeterPlots : IDisposable
	{
		/// <summary>
		/// Width of the visible time window in minutes; also the span of sample data, 5 × 60 = 300
		/// one-second points.
		/// </summary>
		int minutesSpan = 5;
		/// <summary>
		/// Right edge of both time axes, always on a whole minute; updatePlotX moves it forward
		/// once the clock passes it.
		/// </summary>
		DateTime maxTimeValue;
		bool disposedValue;
		#region Radio_values
		Radio _fradio = null;
		/// <summary>
		/// Event handlers write each hold and the plot-values methods read it; both sides lock the
		/// hold object itself.
		/// </summary>
		SmoothFilter swrhold = new SmoothFilter(.8f, 8);
		SmoothFilter refpowerhold = new SmoothFilter(.8f, 8);
		SmoothFilter fwdpowerhold = new SmoothFilter(.8f, 8);
		SmoothFilter temphold = new SmoothFilter(1, 0);
		SmoothFilter volthold = new SmoothFilter(1, 0);
		#endregion

		#region Amplifier_values
		/// <summary>
		/// Amplifier currently hooked by UpdateAmplifierMeters, kept so its meter handlers can be
		/// removed by name when the radio or its active amplifier changes.
		/// </summary>
		Amplifier _amplifier = null;
		SmoothFilter ampPowerHold = new SmoothFilter(.8f, 8);
		SmoothFilter ampSwrHold = new SmoothFilter(.8f, 8);
		SmoothFilter ampTempHold = new SmoothFilter(1, 0);
		SmoothFilter ampAmpHold = new SmoothFilter(.8f, 8);
		#endregion

		/// <summary>
		/// Starts the window at the current whole minute plus minutesSpan. At 14:07:30,
		/// maxTimeValue becomes 14:12:00 and the first view runs 14:07 to 14:12.
		/// </summary>
		public MeterPlots()
		{
			var now = DateTime.Now;
			var dt = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
			maxTimeValue = dt.AddMinutes(minutesSpan);
		}

		/// <summary>
		/// Read from settings on each use, so axis bounds and newly arriving temperatures follow
		/// whichever setting is in force at that moment.
		/// </summary>
		public bool useF => !Settings.Default.PlotTempInCelsius;

		/// <summary>
		/// Swaps the radio whose meter events feed the charts. Handlers come off the old radio
		/// before the new one is stored, so the old radio's events stop feeding the holds.
		/// Assigning the same radio again does nothing. radioModel must already exist because its
		/// title is written here.
		/// </summary>
		public Radio fradio
		{
			get => _fradio;
			set
			{
				if (_fradio != value)
				{
					if (_fradio != null)
					{
						_fradio.VoltsDataReady -= _fradio_VoltsDataReady;
						_fradio.PATempDataReady -= _fradio_PATempDataReady;
						_fradio.ForwardPowerDataReady -= _fradio_ForwardPowerDataReady;
						_fradio.ReflectedPowerDataReady -= _fradio_ReflectedPowerDataReady;
						_fradio.SWRDataReady -= _fradio_SWRDataReady;

						radioModel.Title = "Ethernet Radio - Disconnected";
					}

					_fradio = value;

					if (_fradio != null)
					{
						_fradio.VoltsDataReady += _fradio_VoltsDataReady;
						_fradio.PATempDataReady += _fradio_PATempDataReady;
						_fradio.ForwardPowerDataReady += _fradio_ForwardPowerDataReady;
						_fradio.ReflectedPowerDataReady += _fradio_ReflectedPowerDataReady;
						_fradio.SWRDataReady += _fradio_SWRDataReady;

						radioModel.Title = _fradio.Nickname + " - Connected";
					}

					// Runs on both connect and disconnect so the amplifier handlers follow the
					// radio; with a null radio it only unhooks.
					UpdateAmplifierMeters();
				}
			}
		}

		/// <summary>
		/// Appends pdi to the series' list after dropping leading points earlier than the amplifier
		/// axis's AbsoluteMinimum, the 60-minute pan limit. updatePlotX sets both axes to that same
		/// limit, so radio series are trimmed with it too. Trimming assumes time order and stops at
		/// the first point inside the limit: with a limit of 13:08, points at 13:07:59 and 13:08:00
		/// lose only the first. Returns false and changes nothing when the series has no
		/// List&lt;PlotDateItem&gt; source.
		/// </summary>
		bool removeThenAdd(LineSeries ls, PlotDateItem pdi)
		{
			if (ls.ItemsSource is not List<PlotDateItem> points)
				return false;

			double limit = ampXAxis.AbsoluteMinimum;
			while (points.Count > 0 && (DateTimeAxis.ToDouble(points[0].X) < limit))
				points.RemoveAt(0);

			points?.Add(pdi);

			return true;
		}


		#region Radio_plot

		DateTimeAxis radioXAxis { get; set; }
		LineSeries radioPower { get; set; }
		LineSeries radioPowerRef { get; set; }
		LineSeries radioSwr { get; set; }
		LineSeries radioTemp { get; set; }
		LineSeries radioVolt { get; set; }
		PlotModel radioModel { get; set; }

		/// <summary>
		/// Builds the radio chart with five series stacked in bands of the plot height: power
		/// 0.81–1, reflected 0.61–0.79, SWR 0.41–0.59, temperature 0.21–0.39 and volts 0–0.19, with
		/// small gaps between them. Each series gets its own empty list that removeThenAdd later
		/// grows, or random data when sampledata is true. The model is kept in radioModel for the
		/// setter and the value methods.
		/// </summary>
		public PlotModel RadioMeterPlots(bool sampledata = false)
		{
			var sampleStart = DateTime.Now.AddMinutes(-minutesSpan);
			// Sample points cover the past minutesSpan minutes, so the window's right edge is
			// pulled back by the same span before the X axis is built, keeping the sample inside
			// the first view.
			if (sampledata)
				maxTimeValue = maxTimeValue.AddMinutes(-minutesSpan);

			var model = RadioMeterPlot();

			radioPower = radioPowerAxis(model, .810, 1);
			if (sampledata)
				radioSampleData(radioPower, sampleStart, 100);
			else
				radioPower.ItemsSource = new List<PlotDateItem>();

			radioPowerRef = radioPowerRefAxis(model, .61, .79);
			if (sampledata)
				radioSampleData(radioPowerRef, sampleStart, 20);
			else
				radioPowerRef.ItemsSource = new List<PlotDateItem>();

			radioSwr = radioSwrAxis(model, .41, .59);
			if (sampledata)
				radioSampleData(radioSwr, sampleStart, 5, 1);
			else
				radioSwr.ItemsSource = new List<PlotDateItem>();

			radioTemp = radioTempAxis(model, .21, .39);
			if (sampledata)
				radioSampleData(radioTemp, sampleStart, 170, 32);
			else
				radioTemp.ItemsSource = new List<PlotDateItem>();

			radioVolt = radioVoltAxis(model, 0, .19);
			if (sampledata)
				radioSampleData(radioVolt, sampleStart, 15, 12);
			else
				radioVolt.ItemsSource = new List<PlotDateItem>();

			radioModel = model;

			return model;
		}

		/// <summary>
		/// Slides the time window once the clock passes maxTimeValue. The new end is the next whole
		/// minute, the view spans minutesSpan minutes, and the user may pan back 60 minutes. At
		/// 14:07:30 the end becomes 14:08:00, the view runs 14:03 to 14:08, and the pan limit is
		/// 13:08. The amplifier and radio time axes both move here. The returned time is the X for
		/// this tick's points.
		/// </summary>
		public DateTime updatePlotX()
		{
			var now = DateTime.Now;
			if (now > maxTimeValue)
			{
				var dt = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
				maxTimeValue = dt.AddMinutes(1);

				foreach (var xAxis in new[] { ampXAxis, radioXAxis })
				{
					// ActualMaximum equals Maximum only while the view still sits at its default
					// right edge. In that case Reset snaps it to the new range; a user who has
					// panned or zoomed keeps that view while the limits move.
					bool doReset = xAxis.ActualMaximum == xAxis.Maximum;

					xAxis.Minimum = DateTimeAxis.ToDouble(maxTimeValue.AddMinutes(-minutesSpan));
					xAxis.Maximum = DateTimeAxis.ToDouble(maxTimeValue);
					xAxis.AbsoluteMinimum = DateTimeAxis.ToDouble(maxTimeValue.AddMinutes(-60));
					xAxis.AbsoluteMaximum = xAxis.Maximum;
					if (doReset)
						xAxis.Reset();
				}
			}

			return now;
		}

		/// <summary>
		/// Takes the smoothed value from each radio hold, clamps anything negative to zero and
		/// appends it with the given time to its series. Each hold is locked only while it is read,
		/// so the five values are not one snapshot from a single instant.
		/// </summary>
		public void RadioPlotValues(DateTime time)
		{
			bool modified = false;
			double fwdpwr=0, refpwr=0, swr=0, temp=0, volt = 0;

			lock (fwdpowerhold)
				fwdpwr = fwdpowerhold.Value;

			lock (refpowerhold)
				refpwr = refpowerhold.Value;

			lock (swrhold)
				swr = swrhold.Value;

			lock (temphold)
				temp = temphold.Value;

			lock (volthold)
				volt = volthold.Value;

			if (fwdpwr < 0)
				fwdpwr = 0;
			if (refpwr < 0)
				refpwr = 0;
			if (swr < 0)
				swr = 0;
			if (temp < 0)
				temp = 0;
			if (volt < 0)
				volt = 0;

			// The non-short-circuit |= gives every series its point even after an earlier call
			// returned true; the redraw below happens only when at least one list changed.
			modified |= removeThenAdd(radioPower, new PlotDateItem() { X = time, Y = fwdpwr });
			modified |= removeThenAdd(radioPowerRef, new PlotDateItem() { X = time, Y = refpwr });
			modified |= removeThenAdd(radioSwr, new PlotDateItem() { X = time, Y = swr });
			modified |= removeThenAdd(radioTemp, new PlotDateItem() { X = time, Y = temp });
			modified |= removeThenAdd(radioVolt, new PlotDateItem() { X = time, Y = volt });

			// Passing true makes OxyPlot re-read ItemsSource, which is how the appended points
			// reach the chart.
			if (modified)
				radioModel.InvalidatePlot(true);
		}

		/// <summary>
		/// Creates the radio model with its legend and bottom time axis. The axis first shows
		/// minutesSpan minutes ending at maxTimeValue, may pan back to 60 minutes before that and
		/// never past maxTimeValue; series find it by the key "xdatetax".
		/// </summary>
		PlotModel RadioMeterPlot()
		{
			var model = new PlotModel
			{
				Title = "Ethernet Radio - Disconnected",
				Padding = new OxyThickness(.6),
				PlotType = PlotType.XY,
				TitleHorizontalAlignment = TitleHorizontalAlignment.CenteredWithinPlotArea,
				IsLegendVisible = true
			};
			var legend = new Legend
			{
				LegendBorder = OxyColors.Black,
				LegendBackground = OxyColor.FromAColor(200, OxyColors.White),
				LegendPosition = LegendPosition.TopRight,
				LegendPlacement = LegendPlacement.Inside,
				LegendOrientation = LegendOrientation.Vertical,
				LegendItemOrder = LegendItemOrder.Normal,
				LegendItemAlignment = OxyPlot.HorizontalAlignment.Right,
				LegendSymbolPlacement = LegendSymbolPlacement.Right,
			};
			model.Legends.Add(legend);

			var min = DateTimeAxis.ToDouble(maxTimeValue.AddMinutes(-minutesSpan));
			var max = DateTimeAxis.ToDouble(maxTimeValue);
			var absmin = DateTimeAxis.ToDouble(maxTimeValue.AddMinutes(-60));
			radioXAxis = new DateTimeAxis
			{
				Key = "xdatetax",
				Position = AxisPosition.Bottom,
				Minimum = min,
				Maximum = max,
				AbsoluteMinimum = absmin,
				AbsoluteMaximum = max,
				IntervalType = DateTimeIntervalType.Seconds,
				MajorGridlineStyle = LineStyle.Dot,
				Angle = 90,
				StringFormat = "HH:mm",
				IsZoomEnabled = true,
				MaximumPadding = 0.06,
				MinimumPadding = 0.06,
				TickStyle = TickStyle.None,
				IsPanEnabled = true
			};
			model.Axes.Add(radioXAxis);
			return model;
		}

		/// <summary>
		/// Adds the forward-power axis in the band startPos to endPos and a red series bound to it
		/// by key "yLTX". Unlike the other radio axes it keeps zooming, with a default range of
		/// 0–100 that may stretch to 120.
		/// </summary>
		LineSeries radioPowerAxis(PlotModel pm, double startPos = 0, double endPos = 1)
		{
			pm.Axes.Add(new LinearAxis
			{
				Key = "yLTX",
				Position = AxisPosition.Left,
				TickStyle = TickStyle.Outside,
				Minimum = 0,
				Maximum = 100,
				AbsoluteMaximum = 120,
				AbsoluteMinimum = 0,
				StringFormat = "#",
				StartPosition = startPos,
				EndPosition = endPos,
				Title = "Pwr",
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot
			});

			var ls = new LineSeries()
			{
				Title = "Pwr",
				DataFieldX = "X",
				DataFieldY = "Y",
				YAxisKey = "yLTX",
				XAxisKey = "xdatetax",
				TrackerFormatString = "{2:HH:mm:ss}\nPwr: {4:###}",
				Color = OxyColors.Red,
				Background = OxyColors.LightGray
			};
			pm.Series.Add(ls);
			return ls;
		}

		/// <summary>
		/// Reflected power axis fixed to 0–20 with zoom off, bound to its series by key "yLTR".
		/// </summary>
		LineSeries radioPowerRefAxis(PlotModel pm, double startPos = 0, double endPos = 1)
		{
			pm.Axes.Add(new LinearAxis
			{
				Key = "yLTR",
				Position = AxisPosition.Left,
				TickStyle = TickStyle.Outside,
				Minimum = 0,
				Maximum = 20,
				AbsoluteMaximum = 20,
				AbsoluteMinimum = 0,
				StringFormat = "#",
				StartPosition = startPos,
				EndPosition = endPos,
				Title = "Ref",
				IsZoomEnabled = false,
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot
			});
			var ls = new LineSeries()
			{
				Title = "Ref",
				DataFieldX = "X",
				DataFieldY = "Y",
				YAxisKey = "yLTR",
				XAxisKey = "xdatetax",
				TrackerFormatString = "{2:HH:mm:ss}\nPwr: {4:###}",
				Color = OxyColors.Brown,
				Background = OxyColors.LightGray
			};
			pm.Series.Add(ls);
			return ls;
		}

		/// <summary>
		/// Logarithmic SWR axis from 1 to 5. The extra dotted lines from 1.1 to 3.5 add finer steps
		/// in the low range and take the minor gridline color, which is set after construction.
		/// </summary>
		LineSeries radioSwrAxis(PlotModel pm, double startPos = 0, double endPos = 1)
		{
			var la = new LogarithmicAxis
			{
				Key = "yLBSWR",
				Position = AxisPosition.Left,
				TickStyle = TickStyle.Outside,
				Minimum = 1,
				Maximum = 5,
				AbsoluteMaximum = 5,
				AbsoluteMinimum = 1,
				StringFormat = "0.#",
				StartPosition = startPos,
				EndPosition = endPos,
				Title = "SWR",
				IsZoomEnabled = false,
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				ExtraGridlines = new double[]{
					1.1,	1.2,	1.3,	1.4,	1.5,
					1.6,	1.7,	1.8,	1.9,
					2.2,	2.4,	2.6,	2.8,
					3.5
				},
				ExtraGridlineStyle = LineStyle.Dot
			};
			la.ExtraGridlineColor = la.MinorGridlineColor;
			pm.Axes.Add(la);
			var ls = new LineSeries()
			{
				Title = "SWR",
				DataFieldX = "X",
				DataFieldY = "Y",
				YAxisKey = "yLBSWR",
				XAxisKey = "xdatetax",
				TrackerFormatString = "{2:HH:mm:ss}\nMicro: {4:##.0}",
				Color = OxyColors.DarkRed,
				Background = OxyColors.LightGray,
			};
			pm.Series.Add(ls);
			return ls;
		}

		/// <summary>
		/// Temperature axis spans 0–90 in Celsius, or 32–194 when useF is true (CtoF(90) = 90 × 9 /
		/// 5 + 32 = 194), with solid extra lines at both ends. UpdateTempUnits later rewrites these
		/// bounds on the axis it finds by key "yLTMP".
		/// </summary>
		LineSeries radioTempAxis(PlotModel pm, double startPos = 0, double endPos = 1)
		{
			var min = useF ? CtoF(0) : 0;
			var max = useF ? CtoF(90) : 90;
			var la = new LinearAxis
			{
				Key = "yLTMP",
				Position = AxisPosition.Left,
				TickStyle = TickStyle.Outside,
				StringFormat = "#",
				Minimum = min,
				Maximum = max,
				AbsoluteMaximum = max,
				AbsoluteMinimum = min,
				StartPosition = startPos,
				EndPosition = endPos,
				Title = "Temp",
				IsZoomEnabled = false,
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				ExtraGridlines = new double[]{min, max},
				ExtraGridlineStyle = LineStyle.Solid
			};
			la.ExtraGridlineColor = la.MajorGridlineColor;
			pm.Axes.Add(la);
			var ls = new LineSeries()
			{
				Title = "Temp",
				DataFieldX = "X",
				DataFieldY = "Y",
				YAxisKey = "yLTMP",
				XAxisKey = "xdatetax",
				TrackerFormatString = "{2:HH:mm:ss}\nTemp: {4:##.0}C",
				Color = OxyColors.DarkOrange,
				Background = OxyColors.LightGray,
			};
			pm.Series.Add(ls);
			return ls;
		}

		/// <summary>
		/// Supply-voltage axis fixed to 12–15, with solid lines at both limits.
		/// </summary>
		LineSeries radioVoltAxis(PlotModel pm, double startPos = 0, double endPos = 1)
		{
			pm.Axes.Add(new LinearAxis
			{
				Key = "yLV",
				Position = AxisPosition.Left,
				TickStyle = TickStyle.Outside,
				Minimum = 12,
				Maximum = 15,
				AbsoluteMaximum = 15,
				AbsoluteMinimum = 12,
				StartPosition = startPos,
				EndPosition = endPos,
				Title = "Volt",
				StringFormat = "#",
				IsZoomEnabled = false,
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				ExtraGridlines = new double[] { 12, 15 },
				ExtraGridlineStyle = LineStyle.Solid
			});
			var ls = new LineSeries()
			{
				Title = "Volt",
				DataFieldX = "X",
				DataFieldY = "Y",
				YAxisKey = "yLV",
				XAxisKey = "xdatetax",
				TrackerFormatString = "{2:HH:mm:ss}\nVolt: {4:##.#}",
				Color = OxyColors.DarkMagenta,
				Background = OxyColors.LightGray
			};
			pm.Series.Add(ls);
			return ls;
		}

		/// <summary>
		/// Fills a series with one point per second across minutesSpan minutes from start, 300
		/// points with the default span. Random.Next excludes maxv, so the volt sample with 12 and
		/// 15 gives only 12, 13 or 14. Seeding from the title's hash gives each series its own
		/// sequence.
		/// </summary>
		void radioSampleData(LineSeries ls, DateTime start, int maxv = 100, int minv = 0)
		{
			var points = new List<PlotDateItem>();
			var random = new Random(ls.Title.GetHashCode());
			for (int i = 0; i < (minutesSpan * 60); i++)
				points.Add(new PlotDateItem() { X = start.AddSeconds(i), Y = random.Next(minv, maxv) });
			ls.ItemsSource = points;
		}

		/// <summary>
		/// Non-NaN SWR readings are rounded to one decimal before reaching the hold, so 1.46
		/// becomes 1.5.
		/// </summary>
		private void _fradio_SWRDataReady(float data)
		{
			if (!float.IsNaN(data))
			{
				lock (swrhold)
				{
					// The interlock state is checked on every reading. A reading taken while not
					// transmitting goes to ListInit() instead of ListUpdate().
					if (fradio.InterlockState != InterlockState.Transmitting)
					{
						data = 0f;
					}
						float swr = (float)Math.Round(data, 1);
					if (fradio.InterlockState != InterlockState.Transmitting)
					{
						swr = 0;
						swrhold.ListInit();
					}
					else
						swr = swrhold.ListUpdate(swr);
				}
			}
		}

		/// <summary>
		/// Reflected power is rounded to one decimal and negatives are clamped before the interlock
		/// check. Outside transmit the hold is passed to ListInit instead of receiving the value.
		/// </summary>
		private void _fradio_ReflectedPowerDataReady(float data)
		{
			if (!float.IsNaN(data))
			{
				lock (refpowerhold)
				{
					float power = (float)Math.Round(data, 1);
					if (power < 0)
						power = 0;
					if (fradio.InterlockState != InterlockState.Transmitting)
						power = 0;
					if (fradio.InterlockState != InterlockState.Transmitting)
					{
						power = 0;
						refpowerhold.ListInit();
					}
					else
						power = refpowerhold.ListUpdate(power);
				}
			}
		}

		/// <summary>
		/// Same path as reflected power: NaN is dropped, the value is rounded to one decimal,
		/// negatives become zero, and ListUpdate runs only while the interlock reports
		/// Transmitting.
		/// </summary>
		private void _fradio_ForwardPowerDataReady(float data)
		{
			if (!float.IsNaN(data))
			{
				lock (fwdpowerhold)
				{
					float power = (float)Math.Round(data, 1);
					if (power < 0)
						power = 0;
					if (fradio.InterlockState != InterlockState.Transmitting)
					{
						power = 0;
						fwdpowerhold.ListInit();
					}
					else
						power = fwdpowerhold.ListUpdate(power);
				}
			}
		}

		/// <summary>
		/// Temperature is tracked whatever the transmit state. It is converted to Fahrenheit on
		/// arrival when useF is set, so the hold keeps each reading in the unit active when it came
		/// in.
		/// </summary>
		private void _fradio_PATempDataReady(float data)
		{
			if (!float.IsNaN(data))
			{
				lock (temphold)
				{
					var temperature = useF ? (float)CtoF(data) : data;
					temphold.ListUpdate(temperature);
				}
			}
		}

		/// <summary>
		/// Celsius to Fahrenheit: 0 gives 32 and 90 gives 194, the temperature axis bounds.
		/// </summary>
		double CtoF(double data)
		{
			return (data * 9 / 5) + 32;
		}

		/// <summary>
		/// Voltage goes to its hold unrounded and regardless of transmit state.
		/// </summary>
		private void _fradio_VoltsDataReady(float data)
		{
			if (!float.IsNaN(data))
			{
				lock (volthold)
				{
					volthold.ListUpdate(data);
				}
			}
		}

		#endregion

		#region Amplifier_plot
		DateTimeAxis ampXAxis { get; set; }
		LineSeries ampPower { get; set; }
		LineSeries ampSwr { get; set; }
		LineSeries ampTemp { get; set; }
		LineSeries ampAmp { get; set; }
		PlotModel ampModel { get; set; }

		/// <summary>
		/// Builds the amplifier chart with four series in bands: power 0.67–1, SWR 0.45–0.65,
		/// temperature 0.23–0.43 and current 0–0.21, each with its own empty list and no
		/// sample-data option. removeThenAdd reads its trim limit from this chart's X axis, so this
		/// must run before either value method.
		/// </summary>
		public PlotModel AmpMeterPlots()
		{
			var sampleStart = DateTime.Now.AddMinutes(-minutesSpan);

			var model = AmpMeterPlot();

			ampPower = ampPowerAxis(model, .670, 1);
			ampPower.ItemsSource = new List<PlotDateItem>();

			ampSwr = ampSwrAxis(model, .450, .650);
			ampSwr.ItemsSource = new List<PlotDateItem>();

			ampTemp = ampTempAxis(model, .230, .430);
			ampTemp.ItemsSource = new List<PlotDateItem>();

			ampAmp = ampAmpAxis(model, 0, .210);
			ampAmp.ItemsSource = new List<PlotDateItem>();

			ampModel = model;

			return model;
		}

		/// <summary>
		/// Amplifier counterpart of RadioPlotValues. It reads four holds, each under its own lock,
		/// clamps negatives, appends one point per series at the given time, and redraws only if a
		/// list changed.
		/// </summary>
		public void AmpPlotValues(DateTime time)
		{
			bool modified = false;
			double power=0, swr=0, temp=0, amp=0;

			lock (ampPowerHold)
				power = ampPowerHold.Value;

			lock (ampSwrHold)
				swr = ampSwrHold.Value;

			lock (ampTempHold)
				temp = ampTempHold.Value;

			lock (ampAmpHold)
				amp = ampAmpHold.Value;

			if (power < 0)
				power = 0;
			if (swr < 0)
				swr = 0;
			if (temp < 0)
				temp = 0;
			if (amp < 0)
				amp = 0;

			modified |= removeThenAdd(ampPower, new PlotDateItem() { X = time, Y = power });
			modified |= removeThenAdd(ampSwr, new PlotDateItem() { X = time, Y = swr });
			modified |= removeThenAdd(ampTemp, new PlotDateItem() { X = time, Y = temp });
			modified |= removeThenAdd(ampAmp, new PlotDateItem() { X = time, Y = amp });

			if (modified)
				ampModel.InvalidatePlot(true);
		}

		/// <summary>
		/// Same layout as the radio model; the time axis is kept in ampXAxis, which updatePlotX
		/// slides together with radioXAxis.
		/// </summary>
		PlotModel AmpMeterPlot()
		{
			var model = new PlotModel
			{
				Title = "Ethernet Amplifier - Disconnected",
				Padding = new OxyThickness(.6),
				PlotType = PlotType.XY,
				TitleHorizontalAlignment = TitleHorizontalAlignment.CenteredWithinPlotArea,
				IsLegendVisible = true
			};
			var legend = new Legend
			{
				LegendBorder = OxyColors.Black,
				LegendBackground = OxyColor.FromAColor(200, OxyColors.White),
				LegendPosition = LegendPosition.TopRight,
				LegendPlacement = LegendPlacement.Inside,
				LegendOrientation = LegendOrientation.Vertical,
				LegendItemOrder = LegendItemOrder.Normal,
				LegendItemAlignment = OxyPlot.HorizontalAlignment.Right,
				LegendSymbolPlacement = LegendSymbolPlacement.Right,
			};
			model.Legends.Add(legend);

			var min = DateTimeAxis.ToDouble(maxTimeValue.AddMinutes(-minutesSpan));
			var max = DateTimeAxis.ToDouble(maxTimeValue);
			var absmin = DateTimeAxis.ToDouble(maxTimeValue.AddMinutes(-60));
			ampXAxis = new DateTimeAxis
			{
				Key = "xdatetax",
				Position = AxisPosition.Bottom,
				Minimum = min,
				Maximum = max,
				AbsoluteMinimum = absmin,
				AbsoluteMaximum = max,
				IntervalType = DateTimeIntervalType.Seconds,
				MajorGridlineStyle = LineStyle.Dot,
				Angle = 90,
				StringFormat = "HH:mm",
				IsZoomEnabled = true,
				MaximumPadding = 0.06,
				MinimumPadding = 0.06,
				TickStyle = TickStyle.None,
				IsPanEnabled = true
			};
			model.Axes.Add(ampXAxis);
			return model;
		}

		/// <summary>
		/// Amplifier power axis shows 0–1500 by default and allows zooming up to 1800, with
		/// whole-number labels.
		/// </summary>
		LineSeries ampPowerAxis(PlotModel pm, double startPos = 0, double endPos = 1)
		{
			pm.Axes.Add(new LinearAxis
			{
				Key = "yLTX",
				Position = AxisPosition.Left,
				TickStyle = TickStyle.Outside,
				Minimum = 0,
				Maximum = 1500,
				AbsoluteMaximum = 1800,
				AbsoluteMinimum = 0,
				StringFormat = "##0",
				StartPosition = startPos,
				EndPosition = endPos,
				Title = "Pwr",
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot
			});

			var ls = new LineSeries()
			{
				Title = "Pwr",
				DataFieldX = "X",
				DataFieldY = "Y",
				YAxisKey = "yLTX",
				XAxisKey = "xdatetax",
				TrackerFormatString = "{2:HH:mm:ss}\nPwr: {4:###}",
				Color = OxyColors.Red,
				Background = OxyColors.LightGray
			};
			pm.Series.Add(ls);
			return ls;
		}

		/// <summary>
		/// Current axis fixed to 0–70 with zoom off; values arrive already rounded to whole units.
		/// </summary>
		LineSeries ampAmpAxis(PlotModel pm, double startPos = 0, double endPos = 1)
		{
			pm.Axes.Add(new LinearAxis
			{
				Key = "yLVI",
				Position = AxisPosition.Left,
				TickStyle = TickStyle.Outside,
				Minimum = 0,
				Maximum = 70,
				AbsoluteMaximum = 70,
				AbsoluteMinimum = 0,
				StringFormat = "#",
				StartPosition = startPos,
				EndPosition = endPos,
				Title = "Amp",
				IsZoomEnabled = false,
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot
			});
			var ls = new LineSeries()
			{
				Title = "Amp",
				DataFieldX = "X",
				DataFieldY = "Y",
				YAxisKey = "yLVI",
				XAxisKey = "xdatetax",
				TrackerFormatString = "{2:HH:mm:ss}\nCurrent: {4:##.#}",
				Color = OxyColors.Blue,
				Background = OxyColors.LightGray
			};
			pm.Series.Add(ls);
			return ls;
		}

		/// <summary>
		/// Same logarithmic 1–5 SWR axis and extra gridlines as the radio chart.
		/// </summary>
		LineSeries ampSwrAxis(PlotModel pm, double startPos = 0, double endPos = 1)
		{
			var la = new LogarithmicAxis
			{
				Key = "yLBSWR",
				Position = AxisPosition.Left,
				TickStyle = TickStyle.Outside,
				Minimum = 1,
				Maximum = 5,
				AbsoluteMaximum = 5,
				AbsoluteMinimum = 1,
				StringFormat = "0.#",
				StartPosition = startPos,
				EndPosition = endPos,
				Title = "SWR",
				IsZoomEnabled = false,
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				ExtraGridlines = new double[]{
					1.1,	1.2,	1.3,	1.4,	1.5,
					1.6,	1.7,	1.8,	1.9,
					2.2,	2.4,	2.6,	2.8,
					3.5
				},
				ExtraGridlineStyle = LineStyle.Dot
			};
			la.ExtraGridlineColor = la.MinorGridlineColor;
			pm.Axes.Add(la);
			var ls = new LineSeries()
			{
				Title = "SWR",
				DataFieldX = "X",
				DataFieldY = "Y",
				YAxisKey = "yLBSWR",
				XAxisKey = "xdatetax",
				TrackerFormatString = "{2:HH:mm:ss}\nMicro: {4:##.0}",
				Color = OxyColors.DarkRed,
				Background = OxyColors.LightGray,
			};
			pm.Series.Add(ls);
			return ls;
		}

		/// <summary>
		/// Same temperature bounds as the radio axis, so UpdateTempUnits can apply one pair of
		/// limits to both.
		/// </summary>
		LineSeries ampTempAxis(PlotModel pm, double startPos = 0, double endPos = 1)
		{
			var min = useF ? CtoF(0) : 0;
			var max = useF ? CtoF(90) : 90;
			var la = new LinearAxis
			{
				Key = "yLTMP",
				Position = AxisPosition.Left,
				TickStyle = TickStyle.Outside,
				StringFormat = "#",
				Minimum = min,
				Maximum = max,
				AbsoluteMaximum = max,
				AbsoluteMinimum = min,
				StartPosition = startPos,
				EndPosition = endPos,
				Title = "Temp",
				IsZoomEnabled = false,
				MajorGridlineStyle = LineStyle.Solid,
				MinorGridlineStyle = LineStyle.Dot,
				ExtraGridlines = new double[]{min, max},
				ExtraGridlineStyle = LineStyle.Solid
			};
			la.ExtraGridlineColor = la.MajorGridlineColor;
			pm.Axes.Add(la);
			var ls = new LineSeries()
			{
				Title = "Temp",
				DataFieldX = "X",
				DataFieldY = "Y",
				YAxisKey = "yLTMP",
				XAxisKey = "xdatetax",
				TrackerFormatString = "{2:HH:mm:ss}\nTemp: {4:##.0}C",
				Color = OxyColors.DarkOrange,
				Background = OxyColors.LightGray,
			};
			pm.Series.Add(ls);
			return ls;
		}

		#endregion

		/// <summary>
		/// Unhooks the meters of the stored amplifier, then hooks the radio's current
		/// ActiveAmplifier, if any, and updates the chart title. Meters are looked up by name on
		/// each call, and a name the amplifier lacks is skipped. Because handlers are removed
		/// before being added, calling it twice with the same amplifier leaves each handler
		/// attached once. ampModel must exist whenever an amplifier is present.
		/// </summary>
		public void UpdateAmplifierMeters()
		{
			//remove event handlers from original radio amp and stop monitoring
			if (_amplifier != null)
			{
				Meter meter = _amplifier.FindMeterByName("FWD_PWR");
				if (meter != null)
				{
					meter.DataReady -= amp_ForwardPowerDataReady;
				}
				meter = _amplifier.FindMeterByName("SWR");
				if (meter != null)
				{
					meter.DataReady -= amp_SWRDataReady;
				}
				meter = _amplifier.FindMeterByName("TEMP");
				if (meter != null)
				{
					meter.DataReady -= amp_TempDataReady;
				}
				meter = _amplifier.FindMeterByName("AMP");
				if (meter != null)
				{
					meter.DataReady -= amp_AmpDataReady;
				}

				ampModel.Title = "Ethernet Amplifier - Disconnected";
			}

			// Cleared before the lookup, so a radio without an active amplifier leaves nothing
			// hooked.
			_amplifier = null;

			if (_fradio != null && _fradio.ActiveAmplifier != null)
			{
				_amplifier = _fradio.ActiveAmplifier;
				Meter meter = _amplifier.FindMeterByName("FWD_PWR");
				if (meter != null)
				{
					meter.DataReady += amp_ForwardPowerDataReady;
				}
				meter = _amplifier.FindMeterByName("SWR");
				if (meter != null)
				{
					meter.DataReady += amp_SWRDataReady;
				}
				meter = _amplifier.FindMeterByName("TEMP");
				if (meter != null)
				{
					meter.DataReady += amp_TempDataReady;
				}
				meter = _amplifier.FindMeterByName("AMP");
				if (meter != null)
				{
					meter.DataReady += amp_AmpDataReady;
				}

				ampModel.Title = _amplifier.Model + " - Connected";
			}

		}

		/// <summary>
		/// Converts dBm readings to watts with 10^((dBm − 30) / 10): 60 dBm gives 10^3 = 1000,
		/// rounded to whole watts. Readings in other units are used as given. It reads fradio's
		/// interlock state, so a radio must be assigned while this handler is hooked, which the
		/// fradio setter and UpdateAmplifierMeters arrange.
		/// </summary>
		void amp_ForwardPowerDataReady(Meter meter, float data)
		{
			if (!float.IsNaN(data))
			{
				lock (ampPowerHold)
				{
					double watts = meter.Units == MeterUnits.dBm ? Math.Pow(10, (double)((data - 30) / 10f)) : data;
					var power = (float)Math.Round(watts, 0);
					if (power < 0)
						power = 0;
					if (fradio.InterlockState != InterlockState.Transmitting)
					{
						power = 0;
						ampPowerHold.ListInit();
					}
					else
						power = ampPowerHold.ListUpdate(power);
				}
			}
		}

		/// <summary>
		/// The meter reports return loss, converted to SWR before rounding: 20 dB gives about 1.22,
		/// stored as 1.2. Outside transmit the hold goes through ListInit instead.
		/// </summary>
		void amp_SWRDataReady(Meter meter, float data)
		{
			if (!float.IsNaN(data))
			{
				var ratio = ConvertReturnLossToSWR(data);
				lock (ampSwrHold)
				{
					if (fradio.InterlockState != InterlockState.Transmitting)
						ratio = 0;
					var swr = (float)Math.Round(ratio, 1);
					if (fradio.InterlockState != InterlockState.Transmitting)
					{
						swr = 0;
						ampSwrHold.ListInit();
					}
					else
						swr = ampSwrHold.ListUpdate(swr);
				}
			}
		}

		/// <summary>
		/// The reflection coefficient is 10^(−RL/20) and SWR is (1 + Γ) / (1 − Γ). For RL = 20 dB,
		/// Γ = 0.1 and SWR = 1.1 / 0.9 ≈ 1.22. A return loss of exactly 0 gives Γ = 1, where the
		/// formula would divide by zero, so 0 is returned instead.
		/// </summary>
		double ConvertReturnLossToSWR(double return_loss)
		{
			double reflection_coefficient = Math.Pow(10.0, -return_loss / 20.0);
			double result;
			if (reflection_coefficient == 1f)
			{
				//prevent divide by zero
				result = 0.0;
			}
			else
			{
				result = (1.0 + reflection_coefficient) / (1.0 - reflection_coefficient);
			}
			return result;
		}

		/// <summary>
		/// Amplifier temperature follows the same unit conversion as the radio's and ignores
		/// transmit state.
		/// </summary>
		void amp_TempDataReady(Meter meter, float data)
		{
			if (!float.IsNaN(data))
			{
				lock (ampTempHold)
				{
					var temperature = useF ? (float)CtoF(data) : data;
					ampTempHold.ListUpdate(temperature);
				}
			}
		}

		void amp_AmpDataReady(Meter meter, float data)
		{
			if (!float.IsNaN(data))
			{
				lock (ampAmpHold)
				{
					// Rounded to a whole number, so 12.6 is stored as 13.
					var current = (float)Math.Round(data, 0);
					ampAmpHold.ListUpdate(current);
				}
			}
		}


		/// <summary>
		/// Applies a change of the temperature unit setting. Both temperature lists are emptied
		/// because their points are in the old unit, and both "yLTMP" axes get the bounds for the
		/// new unit. Nothing is redrawn here; the next InvalidatePlot from a value method shows the
		/// change. The radio chart must already be built, while the amplifier chart may be missing.
		/// </summary>
		public void UpdateTempUnits()
		{
			(ampTemp?.ItemsSource as List<PlotDateItem>)?.Clear();
			(radioTemp.ItemsSource as List<PlotDateItem>)?.Clear();

			var min = useF ? CtoF(0) : 0;
			var max = useF ? CtoF(90) : 90;

			if (radioModel.Axes.Where(x => x.Key == "yLTMP").FirstOrDefault() is LinearAxis la)
			{
				la.Minimum = min;
				la.Maximum = max;
				la.AbsoluteMaximum = max;
				la.AbsoluteMinimum = min;
				la.ExtraGridlines = new double[] { min, max };
			}
			if (ampModel?.Axes.Where(x => x.Key == "yLTMP").FirstOrDefault() is LinearAxis ampAxis)
			{
				ampAxis.Minimum = min;
				ampAxis.Maximum = max;
				ampAxis.AbsoluteMaximum = max;
				ampAxis.AbsoluteMinimum = min;
				ampAxis.ExtraGridlines = new double[] { min, max };
			}
		}
		/// <summary>
		/// Only the first call does anything; later calls find disposedValue set.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// Unhooks the radio's and the amplifier's meter handlers.
					fradio = null;
					// These references are cleared only after fradio is set to null, because the
					// setter writes radioModel.Title while disconnecting.
					radioModel = null;
					radioPower = null;
					radioPowerRef = null;
					radioSwr = null;
					radioTemp = null;
				}
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
