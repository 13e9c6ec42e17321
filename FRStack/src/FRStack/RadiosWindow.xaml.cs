using System.Linq;
using System.Windows;
using Flex.Smoothlake.FlexLib;

namespace FRStack
{
    /// <summary>
    /// Radio chooser: lists the radios found on the network (API.RadioList). Connect hands the
    /// chosen radio to the main window (as its Radio submenu does), whose poll tick connects it and
    /// closes this window.
    /// </summary>
    public sealed partial class RadiosWindow : Window
    {
        public RadiosWindow()
        {
            InitializeComponent();
            Refresh();
        }

        private void Refresh()
        {
            lock (API.RadioList)
            {
                radioList.ItemsSource = API.RadioList.ToList();
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ChooseRadio(radioList.SelectedItem as Radio);
        }
    }
}
