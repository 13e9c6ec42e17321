/*
 * A WPF window that offers the main window's slice and radio commands in a separate panel. Its
 * slice-menu handlers pass their sender and arguments straight to MainWindow.Instance. Its own
 * handlers step the active slice's frequency, clear RIT and XIT, toggle MOX and TX tune, and drive
 * the ATU. The window binds to itself through fradio, fslice and WorkingFreqs, which raise change
 * notifications. A one-second timer started on load keeps fslice on the slice MainWindow reports
 * as active, and a 200 ms timer repeats a frequency step while the mouse stays captured. Closing
 * stops both timers, clears the references and saves the window placement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Flex.Smoothlake.FlexLib;
using FRStack.Model;
using System.ComponentModel;
using System.Windows.Input;
using FRStack.Properties;

namespace FRStack
{
    /// <summary>
    /// Interaction logic for CommandWindow.xaml
    /// </summary>
    public sealed partial class CommandWindow : Window, INotifyPropertyChanged
    {
        #region Declarations

        /// <summary>
        /// Non-null only while a step is repeating; StartRepeat treats null as "not running", so a
        /// second press cannot start a second timer.
        /// </summary>
        private DispatcherTimer _repeatTimer;
        private DispatcherTimer _freqUpdTimer;
        /// <summary>
        /// The border whose label sets the step size, read again on every repeat tick until
        /// StopRepeat clears it.
        /// </summary>
        private Border _repeatBorder;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name, so each setter's string must match its
        /// property name for the XAML bindings to refresh.
        /// </summary>
        private void RaisePropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Returns a reference to the MainWindow singleton
        /// </summary>
        public MainWindow mainWindow
        {
            get
            {
                return MainWindow.Instance;
            }
        }

        private Radio _radio;       // access via the fradio property
        /// <summary>
        /// Both timer ticks lock and read fradio.SliceList whenever MainWindow reports an active
        /// slice, so they need this set to a radio by then.
        /// </summary>
        public Radio fradio
        {
            get { return _radio; }
            set
            {
                if (_radio != value)
                {
                    _radio = value;
                    RaisePropertyChanged("fradio");
                }
            }
        }

        private Slice _currentSlice;       // access via the fslice property
        /// <summary>
        /// Reassigned every second by the update timer; the setter raises a notification only when
        /// the reference changes, so finding the same slice again causes no rebinding.
        /// </summary>
        public Slice fslice
        {
            get { return _currentSlice; }
            set 
            {
                if (_currentSlice != value)
                {
                    _currentSlice = value;
                    RaisePropertyChanged("fslice");
                }
            }
        }

        private SortedObservableCollection<BandFreqModeTime> _workingFreqs;
        public SortedObservableCollection<BandFreqModeTime> WorkingFreqs
        {
            get { return _workingFreqs; }
            set 
            {
                if (_workingFreqs != value)
                {
                    _workingFreqs = value;
                    RaisePropertyChanged("WorkingFreqs");
                }
            }
        }

        #endregion

        #region New Event Handlers
        /// <summary>
        /// Restores the saved position when CommandPosition is a comma list of four
        /// invariant-culture numbers in the order left, top, width, height, for example
        /// "100,50,400,300". A list with any other number of parts is ignored. Values starting with
        /// "~" are skipped here and applied in Loaded through WindowPlacement.SetPlacement instead.
        /// </summary>
        public CommandWindow()
        {
            InitializeComponent();
            // Binding to itself lets the XAML resolve fradio, fslice and WorkingFreqs directly.
            this.DataContext = this;
            // Window Position
            if (!string.IsNullOrEmpty(Settings.Default.CommandPosition) &&
                !Settings.Default.CommandPosition.StartsWith("~"))
            {
                string[] values = Settings.Default.CommandPosition.Split(',');
                if (values.Length == 4)
                {
                    this.Left = Convert.ToDouble(values[0], System.Globalization.NumberFormatInfo.InvariantInfo);
                    this.Top = Convert.ToDouble(values[1], System.Globalization.NumberFormatInfo.InvariantInfo);
                    this.Width = Convert.ToDouble(values[2], System.Globalization.NumberFormatInfo.InvariantInfo);
                    this.Height = Convert.ToDouble(values[3], System.Globalization.NumberFormatInfo.InvariantInfo);
                }
            }
        }

        private void CommandWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(Settings.Default.CommandPosition) && Settings.Default.CommandPosition.StartsWith("~"))
            {
                Flex.UiWpfFramework.Utils.WindowPlacement.SetPlacement(this, Settings.Default.CommandPosition);
            }
            StartFreqUpdate();
        }

        /// <summary>
        /// The timers are stopped before fradio is cleared, because their tick handlers read
        /// fradio.SliceList. The placement string saved here is what the constructor or Loaded
        /// reads back on the next open.
        /// </summary>
        private void CommandsWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            StopRepeat();
            StopFreqUpdate();
            fradio = null;
            fslice = null;
            WorkingFreqs = null;
            // - per window settings
            Settings.Default.CommandPosition = Flex.UiWpfFramework.Utils.WindowPlacement.GetPlacement(this);
            Settings.Default.Save();
        }

        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            // Accepts only string items whose first character, lowercased, is 'a'; any other item
            // type is rejected.
            if (e.Item is string) e.Accepted = (((string)e.Item).ToLower()[0] == 'a');
            else e.Accepted = false;
        }

        // Slice tab
        private void CopyFromSlice_Click(object sender, RoutedEventArgs e)
        {
            // Forwards to MainWindow's TX-enable slice menu handler with this window's sender.
            mainWindow.SliceEnableTxMenuItem_Click(sender, e);
        }

        private void MuteSlice_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.SliceMuteMenuItem_Click(sender, e);
        }

        private void MuteOtherSlice_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.SliceMuteOtherMenuItem_Click(sender, e);
        }

        private void SwapSlice_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            mainWindow.SwapSliceMenuItem_SubmenuOpened(sender, e);
        }

        private void SwapSlice_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.SliceSwapMenuItem_Click(sender, e);
        }

        private void CopyToSlice_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            mainWindow.CopyToSliceMenuItem_SubmenuOpened(sender, e);
        }
        private void CopyToSlice_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.CopyToSliceMenuItem_Click(sender, e);
        }

        private void SelectSlice_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.Slice_MouseClick(sender, e);
        }

        private void CreateSliceLayout_Click(object sender, RoutedEventArgs e)
        {
            // Passes false as the second argument. When the call returns true, the no-slice alert
            // is shown with the Receive caption.
            if (mainWindow.SliceSaveMenuItem(sender, false))
            {
                AlertNoSlice(false);
            }
        }

        private void CreateRadioLayout_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.RadioSaveMenuItem_Click(sender, e);
        }

        /// <summary>
        /// isTx only chooses the dialog caption, Transmit or Receive.
        /// </summary>
        private void AlertNoSlice(bool isTx)
        {
            MessageDialog dialog = new MessageDialog();
            dialog.Show(isTx ? "Transmit" : "Receive", "No slice is selected.", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
        }

        // Slice-specific frequency updates
        private void StartFreqUpdate()
        {
            // A new timer is created on each start; StopFreqUpdate stops it and drops the
            // reference.
            _freqUpdTimer = new DispatcherTimer();
            _freqUpdTimer.Tick += (s, e) =>
            {
                // A negative index means no active slice, and fslice then keeps its previous
                // value.
                int selIdx = mainWindow.GetActiveSliceIndex(uint.MaxValue);
                if (selIdx >= 0)
                {
                    lock (fradio.SliceList)
                    {
                        // The lookup runs under the same SliceList lock that ChangeFrequency uses.
                        fslice = fradio.SliceList.Where(x => x.Index == selIdx).First();
                    }
                }
            };
            _freqUpdTimer.Interval = new TimeSpan(0, 0, 0, 1);
            _freqUpdTimer.Start();
        }

        private void StopFreqUpdate()
        {
            if (_freqUpdTimer != null)
                _freqUpdTimer.Stop();
            _freqUpdTimer = null;
        }


        #endregion
        #region Control Event Handlers

        /// <summary>
        /// Repeater behavior for frequency step controls
        /// </summary>
        private void StartRepeat(Border b)
        {
            // Does nothing if a repeat is already running, so repeated presses keep the first
            // border until StopRepeat.
            if (_repeatTimer == null)
            {
                _repeatTimer = new DispatcherTimer();
                _repeatTimer.Tick += (s, e) =>
                {
                    if (_repeatBorder != null)
                        ChangeFrequency(_repeatBorder, null);
                };
                // At 200 ms the held step is applied five times a second.
                _repeatTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                _repeatBorder = b;
                _repeatTimer.Start();
            }
        }

        private void StopRepeat()
        {
            if (_repeatTimer != null)
            {
                _repeatTimer.Stop();
                _repeatTimer = null;
                _repeatBorder = null;
            }
        }

        private void RepeatButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Releases the capture that ChangeFrequency took and ends any repeat, so stepping
            // stops.
            e.MouseDevice.Capture(null);
            StopRepeat();
        }

        /// <summary>
        /// Called with mouse arguments on a press and with null from the repeat tick. Only a press
        /// captures the mouse and starts repeating, so a tick never starts another timer.
        /// </summary>
        private void ChangeFrequency(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            if (border == null) return;

            // If the mouse is down, then it is a repeat action, so lock the mouse to
            // the border being handled and start the repeat timer.
            if (e != null)
            {
                e.MouseDevice.Capture(border, CaptureMode.Element);
            }

            Label label = border.Child as Label;
            if (label == null)
                return;

            //increment or decrement frequency
            int step, scale = Convert.ToInt32(label.Content as string);
            // The label's signed number is mapped to a step in Hz: below 50 gives 10, below 100
            // gives 50, below 200 gives 100, below 300 gives 250, and anything else gives 500. For
            // example, "-75" gives a step of 50 with scale -50, and "300" gives 500.
            step = Math.Abs(scale);
            if (step < 50)
                step = 10;
            else if (step < 100)
                step = 50;
            else if (step < 200)
                step = 100;
            else if (step < 300)
                step = 250;
            else
                step = 500;

            scale = scale < 0 ? -step : step;               // apply sign

            int selIdx = mainWindow.GetActiveSliceIndex(uint.MaxValue);
            if (selIdx >= 0)
            {
                lock (fradio.SliceList)
                {
                    IEnumerable<Slice> matches = fradio.SliceList.Where(x => x.Index == selIdx);
                    if (matches.Count() > 0)
                    {
                        Slice slice = matches.First();
                        if (slice != null && slice.IsReady)
                        {
                            // Freq is in MHz and val is in whole Hz, truncated by the cast.
                            // Example: 14.07523 MHz is 14075230 Hz. With a label of 100, val
                            // becomes 14075330, and subtracting the remainder 30 gives 14075300.
                            // With -100, val becomes 14075130 and adding (100-30)%100 = 70 gives
                            // 14075200.
                            int val = (int)(slice.Freq * 1e6) + scale;

                            // quantize slice frequency: a step up rounds down to the grid, a step
                            // down rounds up to it, so each lands on the next grid point.
                            val += scale < 0 ? (step - val % step) % step : -(val % step);

                            // copy back into slice
                            slice.Freq = val / 1e6;
                        }
                    }
                }
            }
            //  if it is a repeat action, start the repeat timer
            if (e != null)
            {
                // Starts repeating only for a real press; the tick path passes null here.
                StartRepeat(border);
            }
        }

        private void ButtomUnlockTX_Click(object sender, RoutedEventArgs e)
        {
            // Sets the slice's RIT offset to zero. It has no effect when no slice has been picked
            // up yet.
            if (fslice != null) fslice.RITFreq = 0;
        }

        private void ButtonClearXIT_Click(object sender, RoutedEventArgs e)
        {
            if (fslice != null)
            {
                fslice.XITFreq = 0;
            }
        }

        private void MOX_Click(object sender, RoutedEventArgs e)
        {
            // Inverts the radio's current MOX state on each click.
            if (fradio != null) fradio.MoxRadio = !fradio.MoxRadio;
        }

        private void TxTuneButton_Click(object sender, RoutedEventArgs e)
        {
            if (fradio != null)
            {
                // Asks the radio for the opposite of its current TX tune state.
                fradio.TXTuneSet(!fradio.TXTune);
            }
        }

        private void ButtonATUTune_Click(object sender, RoutedEventArgs e)
        {
            // The radio comes from the button's DataContext, not from fradio, so it depends on
            // what the XAML binds to the button.
            Button b = sender as Button;
            Radio r = b.DataContext as Radio;
            r.ATUTuneStart();
        }

        private void ButtonATUBypass_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            Radio r = b.DataContext as Radio;
            r.ATUTuneBypass();
        }

        private void ButtonATUClear_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            Radio r = b.DataContext as Radio;
            r.ATUClearMemories();
        }

        #endregion
    }
}
