/*
 * A WPF window for SPE amplifier controls that forwards its tune, power-on and power-off clicks to
 * handlers on the main window. It saves its placement to application settings when closing and
 * restores it on load. The main window is looked up on each click rather than held by this window.
 */
using Flex.Smoothlake.FlexLib;
using Flex.UiWpfFramework.Utils;
using System.Windows;
using System.ComponentModel;
using FRStack.Properties;
using Flex.Util;


namespace FRStack.SPE
{
    /// <summary>
    /// Interaction logic for SpeWindow.xaml
    /// </summary>
    public sealed partial class SpeWindow : Window, INotifyPropertyChanged
    {
        #region Constructor
        public SpeWindow()
        {
            InitializeComponent();
        }


        #endregion Consructor

        #region Properties
        /// <summary>
        /// Reads the shared main-window instance on every access; the null-conditional calls below
        /// do nothing when it is null.
        /// </summary>
        public MainWindow mainWindow => MainWindow.Instance;
        #endregion Properties

        #region Methods
        private void SPEAmpTune_Click(object sender, RoutedEventArgs e)
        {
            // The main window, not the clicked control, is passed as the sender.
            mainWindow?.SPEAmpTune_Click(mainWindow, e);
          
        }

        public void CloseWindow()
        {
            Close();
        }

        #endregion Methods

        #region Event Handlers

        public event PropertyChangedEventHandler? PropertyChanged;

        private void SendPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        #endregion Event Handlers

        #region Window Event Handlers
        private void Window_Closing(object? sender, CancelEventArgs e)
        {
            // Saves the placement on every close so the next Window_Loaded can restore it.
            Settings.Default.SpeWindowPos = WindowPlacement.GetPlacement(this);
            Settings.Default.Save();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Skips the restore when nothing has been saved yet, so the default placement is kept.
            if ((Settings.Default.SpeWindowPos != null) && Settings.Default.SpeWindowPos != "")
            {
                WindowPlacement.SetPlacement(this, Settings.Default.SpeWindowPos);  
            }
        }
        #endregion Window Event Handlers

        private void SPEPanel_OffClick(object sender, RoutedEventArgs e)
        {
            // The off button closes the amplifier port.
            mainWindow?.SPEClosePort_Click(mainWindow, e);
        }

        private void SPEPanel_OnClick(object sender, RoutedEventArgs e)
        {
            // The on button opens the amplifier port.
            mainWindow?.SPEOpenPort_Click(mainWindow, e);
        }

    }
}
