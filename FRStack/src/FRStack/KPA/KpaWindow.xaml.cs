/*
 * A window for the KPA amplifier panel that saves its screen placement to user settings when it
 * closes, restores that placement when it loads, and passes the panel's on and off clicks to the
 * main window's port handlers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Flex.UiWpfFramework.Utils;
using Xceed.Wpf.Toolkit;
using TextBox = System.Windows.Controls.TextBox;

namespace FRStack.KPA
{
    /// <summary>
    /// Interaction logic for KpaWindow.xaml
    /// </summary>
    public sealed partial class KpaWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Reads MainWindow.Instance on every access, so it can be null, and each click handler
        /// then does nothing.
        /// </summary>
        public MainWindow mainWindow => MainWindow.Instance;

        public KpaWindow()
        {
            InitializeComponent();
        }

        public void CloseWindow()
        {
            Close();
        }

        private void KpaWindow_OnClosing(object sender, CancelEventArgs e)
        {
            Properties.Settings.Default.KpaWindowPos = WindowPlacement.GetPlacement(this);
            Properties.Settings.Default.Save();
        }

        private void KpaWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // An empty setting means no placement has been saved yet, so the window keeps its
            // default position.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.KpaWindowPos))
            {
                WindowPlacement.SetPlacement(this, Properties.Settings.Default.KpaWindowPos);
            }
        }

        private void Kpa500Panel_OffClick(object sender, RoutedEventArgs e)
        {
            // Passes the main window as sender rather than the panel.
            mainWindow?.Kpa500ClosePort_Click(mainWindow, e);
        }

        private void Kpa500Panel_OnClick(object sender, RoutedEventArgs e)
        {
            mainWindow?.Kpa500OpenPort_Click(mainWindow, e);
        }
    }
}
