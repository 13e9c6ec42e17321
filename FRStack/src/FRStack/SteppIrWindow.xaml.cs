/*
 * Shows and drives the SteppIR.Instance controller. A one-second timer and every button call
 * ShowState, which rebuilds all texts from the singleton, so the window holds no state of its own.
 * Commands go through Run, which acts only while the port is open.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using FRStack.STEPPIR;

namespace FRStack
{
    /// <summary>
    /// SteppIR antenna controller window: open/close the controller, direction, home, calibrate,
    /// tracking, and the slice/antenna frequencies and direction, refreshed once a second.
    /// </summary>
    public sealed partial class SteppIrWindow : Window
    {
        private readonly DispatcherTimer refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public SteppIrWindow()
        {
            InitializeComponent();
            refreshTimer.Tick += (s, e) => ShowState();
            refreshTimer.Start();
            // Without this stop, the running timer would keep calling ShowState on the closed
            // window.
            Closed += (s, e) => refreshTimer.Stop();
            ShowState();
        }

        public void CloseWindow()
        {
            Close();
        }

        private void ShowState()
        {
            SteppIR sir = SteppIR.Instance;
            bool open = sir != null && sir.IsValid;
            // The configured check comes first, so if the setting is cleared while the port is
            // still open, the status reads "Not configured" while the frequency and direction
            // fields stay filled.
            statusText.Text = !SteppIR.IsConfigured() ? "Not configured" : open ? "Open" : "Closed";
            openButton.Content = open ? "Close" : "Open";
            freqText.Text = open ? "Slice " + sir.DispSliceFreq + "   Antenna " + sir.DispStepFreq : string.Empty;
            dirText.Text = open ? sir.AntStateStr + "   " + sir.IsFrstackTrackManualStr : string.Empty;
            autotrackCheck.IsChecked = open && sir.Autotrack;
        }

        /// <summary>
        /// A command on a closed port is skipped silently, but the display is still refreshed.
        /// </summary>
        private void Run(Action<SteppIR> action)
        {
            if (SteppIR.Instance != null && SteppIR.Instance.IsValid)
            {
                action(SteppIR.Instance);
            }
            ShowState();
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            // If OpenSIR fails, it logs a trace warning and leaves the port null, so ShowState
            // shows "Closed".
            if (SteppIR.Instance != null && SteppIR.Instance.IsValid)
                SteppIR.CloseSIR();
            else if (SteppIR.IsConfigured())
                SteppIR.OpenSIR();
            ShowState();
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e) => Run(s => s.setHome());

        private void CalibrateButton_Click(object sender, RoutedEventArgs e) => Run(s => s.setCalibrate());

        private void TrackButton_Click(object sender, RoutedEventArgs e) => Run(s => s.setSyncFrstackTrack());

        private void ForwardButton_Click(object sender, RoutedEventArgs e) => Run(s => s.SetDirForward());

        private void ReverseButton_Click(object sender, RoutedEventArgs e) => Run(s => s.SetDirReverse());

        private void BiDirButton_Click(object sender, RoutedEventArgs e) => Run(s => s.SetDirBiDirOr34());

        /// <summary>
        /// This flips the last known Autotrack value, which setAutotrackState updates at once; a
        /// later controller status read by CheckSlice may overwrite it.
        /// </summary>
        private void AutotrackCheck_Click(object sender, RoutedEventArgs e) => Run(s => s.setAutotrackState(!s.Autotrack));
    }
}
