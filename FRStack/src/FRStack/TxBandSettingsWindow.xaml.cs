using System.Collections.ObjectModel;
using System.Windows;
using Flex.Smoothlake.FlexLib;

namespace FRStack
{
    /// <summary>
    /// Editor of the radio's TX band settings: one row per band, a column per setting; edits go
    /// straight to the radio's TxBandSettings objects.
    /// </summary>
    public sealed partial class TxBandSettingsWindow : Window
    {
        public MainWindow mainWindow;

        public TxBandSettingsWindow(ObservableCollection<TxBandSettings> bandSettings)
        {
            InitializeComponent();
            bandGrid.ItemsSource = bandSettings;
        }
    }
}
