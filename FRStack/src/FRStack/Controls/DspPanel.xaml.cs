/*
 * On load, binds the inner slice panel to the radio slice matching the BandFreqModeTime context's
 * index. The demodulation controls are shown only when that slice's demod mode is "SPEC".
 */
using System.Windows;
using System.Windows.Controls;
using FRStack.Model;
using Flex.Smoothlake.FlexLib;
using System.Linq;

namespace FRStack.Controls
{
	/// <summary>
	/// Interaction logic for DspPanel.xaml
	/// </summary>
	public sealed partial class DspPanel : UserControl
	{
		public DspPanel()
		{
			InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if(DataContext != null)
			{
				var bandFreqModeTime = DataContext as BandFreqModeTime;
				if(bandFreqModeTime != null)
				{
					var mw = Application.Current.MainWindow as MainWindow;
					var slice = mw?.fradio?.FindSliceByIndex(bandFreqModeTime.Index);
					// A missing main window, radio or slice yields null, which is not equal to
					// "SPEC", so the controls collapse.
					bool visibile = slice?.DemodMode == "SPEC";

					demodCheckBox.Visibility = visibile ? Visibility.Visible : Visibility.Collapsed;
					demodStackPanel.Visibility = visibile ? Visibility.Visible : Visibility.Collapsed;

					slicePanel.DataContext = slice;
				}
			}
			else
			{
				slicePanel.DataContext = null;
			}
		}
	}
}
