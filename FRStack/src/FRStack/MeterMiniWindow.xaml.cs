/*
 * Shows a small draggable meter window for a radio's supply voltage, PA temperature, forward and
 * reflected power and SWR, plus the active amplifier's power, current, SWR and temperature.
 * Meter_Loaded builds a fixed list of nine MeterViewModel rows, and each data handler writes into
 * its row by a hard-coded index into that list. Setting fradio subscribes the radio's meter events
 * and then calls RewireAmplifierMeters to hook the amplifier's meters, found by name. Which meters
 * are enabled lives as bit flags in the MiniMeters setting. Transparency, the temperature unit and
 * the window position are persisted when the window closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;
using Flex.UiWpfFramework.Utils;
using Flex.Smoothlake.FlexLib;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace FRStack
{
  public sealed partial class MeterMiniWindow : Window, INotifyPropertyChanged
  {
    /// <summary>
    /// Backing field for MeterTransparent; the setter also repaints text, background and border, so
    /// set it through the property.
    /// </summary>
    private bool _meterTransparent = false;
    private bool _tempUnitInF = false;
    /// <summary>
    /// Full bar length in the view; every handler scales bars to BarMaxWidth - 10 (110), leaving a
    /// margin.
    /// </summary>
    public readonly double BarMaxWidth = 120;
    private SolidColorBrush _textForeground;
    /// <summary>
    /// The amplifier whose meters are currently hooked, kept so RewireAmplifierMeters can unhook
    /// the same meters later even after fradio has changed.
    /// </summary>
    private Amplifier amp = null;
    /// <summary>
    /// Ordered rows: 0 Volts, 1 PA Temp, 2 Fwd Power, 3 Rev Power, 4 SWR, 5 Amp Fwd Power, 6 Amp
    /// Current, 7 Amp SWR, 8 Amp Temp. The data handlers rely on this order, so changing it in
    /// Meter_Loaded changes which row each handler writes.
    /// </summary>
    private ObservableCollection<MeterViewModel> _meters;

    /// <summary>
    /// One smoothing filter per transmit-related reading, so a reading's history never mixes with
    /// another's; volts and both temperatures are shown unsmoothed.
    /// </summary>
    private SmoothFilter _swrFilter = new SmoothFilter(0.8f, 8);
    private SmoothFilter _reflectedPowerFilter = new SmoothFilter(0.8f, 8);
    private SmoothFilter _forwardPowerFilter = new SmoothFilter(0.8f, 8);
    private SmoothFilter _ampCurrentFilter = new SmoothFilter(0.8f, 8);
    private SmoothFilter _ampSwrFilter = new SmoothFilter(0.8f, 8);
    private SmoothFilter _ampForwardPowerFilter = new SmoothFilter(0.8f, 8);

    public MeterMiniWindow()
    {
      this.InitializeComponent();
      DataContext = this;

      // Use the position saved from previous run if available.
      if (!string.IsNullOrEmpty(Properties.Settings.Default.MeterWndPosition) && !Properties.Settings.Default.MeterWndPosition.StartsWith("INVALID"))
      {
        string[] point = Properties.Settings.Default.MeterWndPosition.Split(',');
        if (point.Length == 2)
        {
          Left = Convert.ToDouble(point[0], NumberFormatInfo.InvariantInfo);
          Top = Convert.ToDouble(point[1], NumberFormatInfo.InvariantInfo);
        }
      }

    }

    /// <summary>
    /// Exposes the application's static MainWindow.Instance, so bindings can reach it through this
    /// window's DataContext.
    /// </summary>
    public MainWindow mainWindow
    {
      get
      {
        return MainWindow.Instance;
      }
    }

    Radio _fradio = null;

    public Radio fradio
    {
      get { return _fradio; }
      // Skipping an equal value avoids subscribing the same handlers twice. The old radio is
      // unhooked before the field is replaced, so its events no longer reach this window, and null
      // is accepted to detach completely.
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
          }
          _fradio = value;

          if (_fradio != null)
          {
            _fradio.VoltsDataReady += _fradio_VoltsDataReady;
            _fradio.PATempDataReady += _fradio_PATempDataReady;
            _fradio.ForwardPowerDataReady += _fradio_ForwardPowerDataReady;
            _fradio.ReflectedPowerDataReady += _fradio_ReflectedPowerDataReady;
            _fradio.SWRDataReady += _fradio_SWRDataReady;
          }

          // Hide/Show Amp Meters after receipt of new Radio.
          RewireAmplifierMeters();
          // Force a "change notification".
          NotifyPropertyChanged("meters");
        }
      }
    }

    /// <summary>
    /// Unhooks the amplifier meters of the previously stored amp, then hooks those of
    /// fradio.ActiveAmplifier if there is one. It must run whenever the radio or its active
    /// amplifier may have changed. Each meter is looked up by name, and a name the amplifier
    /// doesn't report is skipped, so that row simply receives no data.
    /// </summary>
    public void RewireAmplifierMeters()
    {
      // First, remove meter event handlers of prior Radio Amp.
      if (amp != null)
      {
        Meter meter = amp.FindMeterByName("AMP FWD PWR");
        if (meter != null)
        {
          meter.DataReady -= Amp_FWD_PWR_DataReady;
        }
        meter = amp.FindMeterByName("AMP SWR");
        if (meter != null)
        {
          meter.DataReady -= Amp_SWR_DataReady;
        }
        meter = amp.FindMeterByName("AMP FAN");
        if (meter != null)
        {
          meter.DataReady -= Amp_TEMP_DataReady;
        }
        meter = amp.FindMeterByName("AMP AMP");
        if (meter != null)
        {
          meter.DataReady -= Amp_AMP_DataReady;
        }
      }
      // Create new handler with active amp (if one exists).
      amp = null;
      if (this.fradio != null && this.fradio.ActiveAmplifier != null)
      {
        amp = this.fradio.ActiveAmplifier;
        Meter meter = amp.FindMeterByName("AMP FWD PWR");
        if (meter != null)
        {
          meter.DataReady += Amp_FWD_PWR_DataReady;
        }
        meter = amp.FindMeterByName("AMP SWR");
        if (meter != null)
        {
          meter.DataReady += Amp_SWR_DataReady;
        }
        meter = amp.FindMeterByName("AMP FAN");
        if (meter != null)
        {
          meter.DataReady += Amp_TEMP_DataReady;
        }
        meter = amp.FindMeterByName("AMP AMP");
        if (meter != null)
        {
          meter.DataReady += Amp_AMP_DataReady;
        }
      }
      // Hide them now!
      if (meters != null)
      {
        foreach (MeterViewModel meter in meters)
        {
          if (meter.IsAmpMeterType)
          {
            meter.RaisePropertyChanged("NO VOICE");
            meter.RaisePropertyChanged(string.Empty);
          }
        }
      }
    }

    /// <summary>
    /// Each Is* property reports whether its meter type's bit is set in the MiniMeters setting; the
    /// value is read fresh from settings on each get, so contextMenu_Handler raises the matching
    /// name after a toggle.
    /// </summary>
    public bool IsForwardPower
    {
      get { return ((FRStack.Properties.Settings.Default.MiniMeters & (int)MeterViewModel.MeterTypes.PowerFwd) != 0); }
    }

    public bool IsReflectedPower
    {
      get { return ((FRStack.Properties.Settings.Default.MiniMeters & (int)MeterViewModel.MeterTypes.PowerRev) != 0); }
    }

    public bool IsSWR
    {
      get { return ((FRStack.Properties.Settings.Default.MiniMeters & (int)MeterViewModel.MeterTypes.SWR) != 0); }
    }

    public bool IsPATemp
    {
      get { return ((FRStack.Properties.Settings.Default.MiniMeters & (int)MeterViewModel.MeterTypes.PATemp) != 0); }
    }

    public bool IsVolts
    {
      get { return ((FRStack.Properties.Settings.Default.MiniMeters & (int)MeterViewModel.MeterTypes.Volts) != 0); }
    }

    public bool IsAmpForwardPower
    {
      get { return ((FRStack.Properties.Settings.Default.MiniMeters & (int)MeterViewModel.MeterTypes.AmpPowerFwd) != 0); }
    }

    public bool IsAmpSWR
    {
      get { return ((FRStack.Properties.Settings.Default.MiniMeters & (int)MeterViewModel.MeterTypes.AmpSWR) != 0); }
    }

    public bool IsAmpTemp
    {
      get { return ((FRStack.Properties.Settings.Default.MiniMeters & (int)MeterViewModel.MeterTypes.AmpTemp) != 0); }
    }

    public bool IsAmpAmp
    {
      get { return ((FRStack.Properties.Settings.Default.MiniMeters & (int)MeterViewModel.MeterTypes.AmpAmp) != 0); }
    }

    public bool MeterTransparent
    {
      get { return _meterTransparent; }
      // The brushes are reapplied even when the value is unchanged, which lets Window_MouseLeave
      // assign the property to itself to undo the hover colours.
      set
      {
        if (value != _meterTransparent)
        {
          _meterTransparent = value;

          NotifyPropertyChanged("IsMeterTransparent");
        }
        TextForeground = new SolidColorBrush(value ? Colors.White : Colors.Black);
        this.Background = new SolidColorBrush(value ? Colors.Transparent : Colors.White);
        this.BorderBrush = new SolidColorBrush(value ? Colors.Transparent : Colors.Black);
      }
    }

    public bool TempUnitInF
    {
      get { return _tempUnitInF; }
      set
      {
        if (value != _tempUnitInF)
        {
          _tempUnitInF = value;

          NotifyPropertyChanged("TempUnitInF");

          // Only the unit labels of rows named PATEMP and AMP TEMP change; readings are converted
          // when the next temperature arrives. In Meter_Loaded this runs before the rows exist, so
          // the rows take their initial unit from TempUnitInF directly.
          if ((_meters != null) && (_meters.Count > 0))
          {
            foreach (MeterViewModel _meter in _meters)
            {
              if ((_meter.MeterName == "PATEMP") || (_meter.MeterName == "AMP TEMP"))
              {
                _meter.Units = (_tempUnitInF ? "°F" : "°C");
              }
            }
          }
        }
      }
    }

    public SolidColorBrush TextForeground
    {
      get { return _textForeground; }
      set
      {
        _textForeground = value;
        NotifyPropertyChanged("TextForeground");
      }
    }

    #region Meterng
    // SWR METER
    private void _fradio_SWRDataReady(float swr)
    {
      var meters = _meters;
      float val;
      MeterViewModel meter;

      if (meters != null && swr != float.NaN)
      {
        lock (meters)
        {
          if (meters.Count > 4)
          {
            meter = meters[4];
            // While the radio is not transmitting the reading is shown as zero and the filter's
            // ListInit is called; only transmit readings go through ListUpdate.
            if (_fradio.InterlockState != InterlockState.Transmitting)
            {
              swr = 0;
            }
            val = (float)Math.Round(swr, 1);
            if (_fradio.InterlockState != InterlockState.Transmitting)
            {
              val = 0;
              _swrFilter.ListInit();
            }
            else
            {
              val = _swrFilter.ListUpdate(val);
            }
            meter.meterHigh = (val >= 2.5f);
            meter.meterLow = false;
            // Below 1 the bar is empty and the text shows "---", which covers the zero forced
            // while receiving.
            if (val < 1)
            {
              meter.BarWidth = 0;
            }
            else
            {
              // The bar covers SWR 1 to 3 across the full width and is capped above that. For
              // example, SWR 2.0 gives excess=1, 1/2, which is half of 110 = 55.
              float excess = val - 1;
              float fraction = excess / Math.Max(2f, excess);
              meter.BarWidth = fraction * (BarMaxWidth - 10);
            }
            meter.Value = (val < 1 ? "---" : String.Format("{0:F1}", val));
          }
        }
      }
    }

    /// <summary>
    /// Fills row 3. Values are rounded to 0.1 W and negatives clamped to zero. The bar is full at
    /// 100 W and above, for example 50 W gives 50/100 × 110 = 55 and 250 W gives 250/250 × 110 =
    /// 110; 20 W or more sets meterHigh.
    /// </summary>
    private void _fradio_ReflectedPowerDataReady(float watts)
    {
      var meters = _meters;
      MeterViewModel meter;
      float value;

      if (meters != null && watts != float.NaN)
      {
        lock (meters)
        {
          if (meters.Count > 3)
          {
            meter = meters[3];
            value = (float)Math.Round(watts, 1);
            if (value < 0.0f)
            {
              value = 0.0f;
            }

            if (_fradio.InterlockState != InterlockState.Transmitting)
            {
              value = 0.0f;
            }

            if (_fradio.InterlockState != InterlockState.Transmitting)
            {
              value = 0;
              _reflectedPowerFilter.ListInit();
            }
            else
            {
              value = _reflectedPowerFilter.ListUpdate(value);
            }

            meter.meterHigh = (value >= 20);
            meter.meterLow = false;
            meter.BarWidth = ((value / Math.Max(100, value)) * (BarMaxWidth - 10));
            meter.Value = "" + String.Format("{0:F1}", value);
          }
        }
      }
    }

    /// <summary>
    /// Fills row 2 the same way as reflected power: the bar is full from 100 W, so 60 W gives 66,
    /// but meterHigh only trips at 120 W.
    /// </summary>
    private void _fradio_ForwardPowerDataReady(float watts)
    {
      var meters = _meters;
      MeterViewModel meter;
      float value;

      if (meters != null && watts != float.NaN)
      {
        lock (meters)
        {
          if (meters.Count > 2)
          {
            meter = meters[2];
            value = (float)Math.Round(watts, 1);
            if (value < 0.0f)
            {
              value = 0.0f;
            }

            if (_fradio.InterlockState != InterlockState.Transmitting)
            {
              value = 0;
              _forwardPowerFilter.ListInit();
            }
            else
            {
              value = _forwardPowerFilter.ListUpdate(value);
            }

            meter.meterHigh = (value >= 120);
            meter.meterLow = false;
            meter.BarWidth = ((value / Math.Max(100, value)) * (BarMaxWidth - 10));
            meter.Value = "" + String.Format("{0:F1}", value);
          }
        }
      }
    }

    /// <summary>
    /// Fills row 1. The bar always scales the Celsius value against 100, so 45 °C gives 49.5
    /// whichever unit is shown, while the text shows 113.0 when TempUnitInF is on. At or below 0 °C
    /// sets meterLow, at or above 90 °C sets meterHigh.
    /// </summary>
    private void _fradio_PATempDataReady(float celsius)
    {
      var meters = _meters;
      MeterViewModel meter;
      float displayed;

      if (meters != null && celsius != float.NaN)
      {
        lock (meters)
        { 
          if (meters.Count > 1)
          {
            meter = meters[1];

            meter.meterHigh = (celsius >= 90);
            meter.meterLow = (celsius <= 0);
            displayed = TempUnitInF ? (celsius * 9 / 5) + 32 : celsius;
            meter.BarWidth = (celsius / Math.Max(100, celsius)) * (BarMaxWidth - 10);
            meter.Value = "" + String.Format("{0:F1}", displayed);

          }
        }
      }
    }

    /// <summary>
    /// Fills row 0. The bar is full from 20 V, so 13.8 V gives 13.8/20 × 110 = 75.9. At or below 12
    /// V sets meterLow and at or above 15 V sets meterHigh.
    /// </summary>
    private void _fradio_VoltsDataReady(float volts)
    {
      var meters = _meters;
      MeterViewModel meter;

      if (meters != null && volts != float.NaN)
      {
        lock (meters)
        { 
          if (meters.Count > 0)
          {
            meter = meters[0];
            meter.meterHigh = (volts >= 15);
            meter.meterLow = (volts <= 12);
            meter.BarWidth = ((volts / Math.Max(20, volts)) * (BarMaxWidth - 10));
            meter.Value = "" + String.Format("{0:F1}", volts);
          }
        }
      }
    }

    // AMP METERS
    private void Amp_TEMP_DataReady(Meter meter, float celsius)
    {
      var meters = _meters;
      MeterViewModel viewModel;

      if (meters != null && celsius != float.NaN)
      {
        lock (meters)
        {
          if (meters.Count > 8)
          {
            viewModel = meters[8];
            viewModel.meterHigh = (celsius >= 90);
            viewModel.meterLow = (celsius <= 0);
            var displayed = TempUnitInF ? (celsius * 9 / 5) + 32 : celsius;
            viewModel.BarWidth = (celsius / Math.Max(100, celsius)) * (BarMaxWidth - 10);
            viewModel.Value = "" + String.Format("{0:F1}", displayed);
          }
        }
      }
    }

    /// <summary>
    /// Fills row 6. The value is rounded to a whole number and always smoothed, with no transmit
    /// check. The bar is full from 70, so 35 gives 55; 60 or more sets meterHigh.
    /// </summary>
    private void Amp_AMP_DataReady(Meter meter, float ampCurrent)
    {
      var meters = _meters;
      float val;
      MeterViewModel viewModel;

      if (meters != null && ampCurrent != float.NaN)
      {
        lock (meters)
        {
          if (meters.Count > 6)
          {
            viewModel = meters[6];
            val = (float)Math.Round(ampCurrent, 0);
            val = _ampCurrentFilter.ListUpdate(val);
            viewModel.meterHigh = (val >= 60);
            viewModel.meterLow = false;
            viewModel.BarWidth = ((val / Math.Max(70, val)) * (BarMaxWidth - 10));
            viewModel.Value = "" + String.Format("{0}", val);

          }
        }
      }

    }

    /// <summary>
    /// Treats the input as return loss in dB: rho = 10^(-dB/20), SWR = (1 + rho)/(1 - rho). For
    /// example 20 dB gives rho = 0.1 and SWR = 1.1/0.9 ≈ 1.22. At 0 dB rho is exactly 1, which
    /// would divide by zero, so 0 is returned instead and the meter shows "---".
    /// </summary>
    private double DbToSwr(double db)
    {
      double rho = Math.Pow(10.0, (-db / 20.0));
      double swr;
      if (rho == 1.0)
        swr = 0.0;
      else
        swr = (1.0 + rho) / (1.0 - rho);
      return swr;
    }

    /// <summary>
    /// Fills row 7 from the amplifier's SWR meter, converted from dB by DbToSwr, then processed
    /// like the radio's SWR row: zero and a filter ListInit while receiving, smoothing while
    /// transmitting, and a bar spanning SWR 1 to 3.
    /// </summary>
    private void Amp_SWR_DataReady(Meter meter, float db)
    {
      var meters = _meters;
      float val;
      MeterViewModel viewModel;
      double swr;

      if (meters != null && db != float.NaN)
      {
        swr = DbToSwr(db);

        lock (meters)
        {
          if (meters.Count > 7)
          {
            viewModel = meters[7];

            if (_fradio.InterlockState != InterlockState.Transmitting)
            {
              swr = 0.0f;
            }

            val = (float)Math.Round(swr, 1);

            if (_fradio.InterlockState != InterlockState.Transmitting)
            {
              val = 0;
              _ampSwrFilter.ListInit();
            }
            else
            {
              val = _ampSwrFilter.ListUpdate(val);
            }

            viewModel.meterHigh = (val >= 2.5f);
            viewModel.meterLow = false;
            if (val < 1)
            {
              viewModel.BarWidth = 0;
            }
            else
            {
              float excess = val - 1;
              float fraction = excess / Math.Max(2f, excess);
              viewModel.BarWidth = fraction * (BarMaxWidth - 10);
            }
            viewModel.Value = (val < 1 ? "---" : String.Format("{0:F1}", val));
          }
        }
      }
    }

    /// <summary>
    /// Fills row 5. When the meter reports dBm it is converted with watts = 10^((dBm − 30)/10); for
    /// example 60 dBm is 1000 W, a bar of 1000/2000 × 110 = 55. Other units are taken as watts as
    /// they are. The bar is full from 2000 W, which also sets meterHigh.
    /// </summary>
    private void Amp_FWD_PWR_DataReady(Meter meter, float db)
    {
      var meters = _meters;
      float val;
      MeterViewModel viewModel;

      if (meters != null && db != float.NaN)
      {
        lock (meters)
        {
          if (meters.Count > 5)
          {
            viewModel = meters[5];
            // The parameter named db holds the amplifier meter's raw value, whose unit is read
            // from meter.Units.
            double watts = meter.Units == MeterUnits.Dbm ? Math.Pow(10, (db - 30) / 10) : db;
            val = (float)Math.Round(watts, 0);
            if (val < 0)
            {
              val = 0;
            }

            if (_fradio.InterlockState != InterlockState.Transmitting)
            {
              val = 0;
              _ampForwardPowerFilter.ListInit();
            }
            else
            {
              val = _ampForwardPowerFilter.ListUpdate(val);
            }

            viewModel.meterHigh = (val >= 2000);
            viewModel.meterLow = false;
            viewModel.BarWidth = ((val / Math.Max(2000, val)) * (BarMaxWidth - 10));
            viewModel.Value = String.Format("{0}", val);
          }
        }
      }
    }
    #endregion

    // METERS
    public ObservableCollection<MeterViewModel> meters
    {
      get { return _meters; }
      // Raises "meters" only on a real change, so the bound list is rebuilt once per new
      // collection.
      set
      {
        if (_meters != value)
        {
          _meters = value;
          NotifyPropertyChanged("meters");
        }
      }
    }

    // INotifyPorpertyChanged
    public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }

    /// <summary>
    /// Close This Window
    /// </summary>
    public void CloseWindow()
    {
      // Persists settings and drops radio references first, then closes the window.
      this.Meter_Closing(this, null);
      this.Close();
    }

    #region Event Handlers
    /// <summary>
    /// Nulling meters before fradio means the fradio setter's call to RewireAmplifierMeters unhooks
    /// the amplifier meters but has no rows to notify. Clearing fradio unhooks the radio events,
    /// and WindowPlacement.GetPlacement records the position before the settings are saved.
    /// </summary>
    private void Meter_Closing(object sender, CancelEventArgs e)
    {
      // Release all radio references!
      meters = null;
      fradio = null;

      // Persist Settings!
      FRStack.Properties.Settings.Default.MeterTransparent = MeterTransparent;
      FRStack.Properties.Settings.Default.TempUnitInF = TempUnitInF;

      // Record our position upon exit.
      FRStack.Properties.Settings.Default.MeterWndPosition = WindowPlacement.GetPlacement(this);
      FRStack.Properties.Settings.Default.Save();
    }

    /// <summary>
    /// Reapplies the saved placement through WindowPlacement, restores transparency and the
    /// temperature unit, sets up topmost and dragging, then builds the meter rows. TempUnitInF must
    /// be restored before the rows are built, since the two temperature rows read it for their
    /// units.
    /// </summary>
    private void Meter_Loaded(object sender, RoutedEventArgs e)
    {
      if (!string.IsNullOrEmpty(Properties.Settings.Default.MeterWndPosition) && !Properties.Settings.Default.MeterWndPosition.StartsWith("INVALID"))
      {
        WindowPlacement.SetPlacement(this, Properties.Settings.Default.MeterWndPosition);
      }
      MeterTransparent = FRStack.Properties.Settings.Default.MeterTransparent;
      TempUnitInF = FRStack.Properties.Settings.Default.TempUnitInF;

      try
      {
        WindowHelper.SetTopMost(this);
        // DragMove lets the borderless window be dragged by any left press; it throws if the
        // button is no longer down, and that exception is swallowed so a click never crashes the
        // window.
        this.MouseLeftButtonDown += delegate
        {
          try { this.DragMove(); } catch { }
        };
        // Topmost is requested again after each drag so the window stays above others.
        this.MouseLeftButtonUp += delegate
        {
          try { WindowHelper.SetTopMost(this); } catch { }
        };
      }
      catch { }

      // The Add order below fixes the row indices the data handlers use; see the _meters field.
      ObservableCollection<MeterViewModel> items = new ObservableCollection<MeterViewModel>();
      MeterViewModel item;
      // VOLTS
      item = new MeterViewModel(this)
      {
        MeterType = MeterViewModel.MeterTypes.Volts,
        MeterName = "VOLTS",
        Title = "P.S. Volts",
        Units = "V",
      };
      items.Add(item);
      // PATEMP
      item = new MeterViewModel(this)
      {
        MeterType = MeterViewModel.MeterTypes.PATemp,
        MeterName = "PATEMP",
        Title = "PA Temp",
        Units = (TempUnitInF ? "°F" : "°C"),
      };
      items.Add(item);
      // FWD POWER
      item = new MeterViewModel(this)
      {
        MeterType = MeterViewModel.MeterTypes.PowerFwd,
        MeterName = "FWD POWER",
        Title = "PWR",
        Units = "W",
      };
      items.Add(item);
      // REV POWER
      item = new MeterViewModel(this)
      {
        MeterType = MeterViewModel.MeterTypes.PowerRev,
        MeterName = "REV POWER",
        Title = "RF REV",
        Units = "W",
      };
      items.Add(item);
      // SWR
      item = new MeterViewModel(this)
      {
        MeterType = MeterViewModel.MeterTypes.SWR,
        MeterName = "SWR",
        Title = "SWR",
        Units = string.Empty,
      };
      items.Add(item);
      // AMP FWD POWER
      item = new MeterViewModel(this)
      {
        MeterType = MeterViewModel.MeterTypes.AmpPowerFwd,
        MeterName = "AMP FWD PWR",
        Title = "Amp RF",
        Units = "W",
      };
      items.Add(item);
      // AMP AMP
      item = new MeterViewModel(this)
      {
        MeterType = MeterViewModel.MeterTypes.AmpAmp,
        MeterName = "AMP AMP",
        Title = "Amp Current",
        Units = "mA",
      };
      items.Add(item);
      // AMP SWR
      item = new MeterViewModel(this)
      {
        MeterType = MeterViewModel.MeterTypes.AmpSWR,
        MeterName = "AMP SWR",
        Title = "AmpSWR",
        Units = string.Empty,
      };
      items.Add(item);
      // AMP TEMP
      item = new MeterViewModel(this)
      {
        MeterType = MeterViewModel.MeterTypes.AmpTemp,
        MeterName = "AMP TEMP",
        Title = "AmpTmp",
        Units = (TempUnitInF ? "°F" : "°C"),
      };
      items.Add(item);

      // Assigning through the property raises "meters" so the view binds to the new rows.
      meters = items;

      Refresh();
    }

    private void Window_MouseEnter(object sender, MouseEventArgs e)
    {
      // While hovered the window shows the overlay button and an opaque dark grey background, so
      // it can be found even when transparent.
      if (overlayButton.Visibility != Visibility.Visible)
      {
        overlayButton.Visibility = Visibility.Visible;
        Background = new SolidColorBrush(Colors.DarkGray);
        BorderBrush = new SolidColorBrush(Colors.LightGray);
      }
    }

    private void Window_MouseLeave(object sender, MouseEventArgs e)
    {
      if (overlayButton.Visibility != Visibility.Hidden)
      {
        overlayButton.Visibility = Visibility.Hidden;
        // Self-assignment runs the MeterTransparent setter again, restoring the background and
        // border brushes that MouseEnter replaced.
        MeterTransparent = MeterTransparent;
      }
    }

    private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      Close();
    }
    #endregion

    #region Context Menu Handling
    /// <summary>
    /// This is the method that responds to the Click event on the menu items.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void contextMenu_Handler(object sender, RoutedEventArgs e)
    {
      // Each menu item's CommandParameter holds a MeterTypes value as an integer, which getMeter
      // matches against each row's MeterType.
      MenuItem menuItem = (MenuItem)sender;           // Type of menu selection.
      int value = Convert.ToInt32(menuItem.CommandParameter);
      MeterViewModel meter = this.getMeter(value);

      // It is a latching menu response, so invert the meter's current visibility state.
      meter.IsVisible = !meter.IsVisible;
      // Raises the Is* property matching the toggled type so anything bound to it, such as a check
      // mark, reads the setting again.
      switch (value)
      {
        case (int)MeterViewModel.MeterTypes.PowerFwd:
          NotifyPropertyChanged("IsForwardPower");
          break;
        case (int)MeterViewModel.MeterTypes.PowerRev:
          NotifyPropertyChanged("IsReflectedPower");
          break;
        case (int)MeterViewModel.MeterTypes.SWR:
          NotifyPropertyChanged("IsSWR");
          break;
        case (int)MeterViewModel.MeterTypes.PATemp:
          NotifyPropertyChanged("IsPATemp");
          break;
        case (int)MeterViewModel.MeterTypes.Volts:
          NotifyPropertyChanged("IsVolts");
          break;
        case (int)MeterViewModel.MeterTypes.AmpPowerFwd:
          NotifyPropertyChanged("IsAmpForwardPower");
          break;
        case (int)MeterViewModel.MeterTypes.AmpSWR:
          NotifyPropertyChanged("IsAmpSWR");
          break;
        case (int)MeterViewModel.MeterTypes.AmpTemp:
          NotifyPropertyChanged("IsAmpTemp");
          break;
        case (int)MeterViewModel.MeterTypes.AmpAmp:
          NotifyPropertyChanged("IsAmpAmp");
          break;
      }
    }

    /// <summary>
    /// This method gets the meter from its ID.
    /// </summary>
    /// <param name="menuId"></param>
    /// <returns></returns>
    private MeterViewModel getMeter(Int32 menuId)
    {
      // Linear search over the rows by MeterType; it returns the first match, or null when no row
      // has that type.
      foreach (MeterViewModel meter in meters)
      {
        if (meter.MeterType == (MeterViewModel.MeterTypes)menuId)
        {
          return meter;
        }
      }
      return null;
    }

    public void Refresh()
    {
    }

    private void WindowContextMenuOpening(object sender, RoutedEventArgs e)
    {
      // Called each time the context menu opens, as Meter_Loaded also does after building the
      // rows.
      Refresh();
    }
    #endregion
  }
}
