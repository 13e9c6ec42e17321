/*
 * On load, binds the inner slice panel to the radio slice whose index matches the BandFreqModeTime
 * context, or unbinds it when there is no context.
 */
using System.Windows;
using System.Windows.Controls;
using FRStack.Model;
using Flex.Smoothlake.FlexLib;
using System.Linq;

namespace FRStack.Controls
{
	/// <summary>
	/// Interaction logic for AudioPanel.xaml
	/// </summary>
	public sealed partial class AudioPanel : UserControl
	{
		public AudioPanel()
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
					if(mw != null)
					{
						// Removes items from the end until DAXCount + 1 remain; e.g. DAXCount 4
						// leaves five entries.
						while( daxComboBox.Items.Count > mw.DAXCount + 1)
							daxComboBox.Items.RemoveAt(daxComboBox.Items.Count - 1);
					}

					var slice = mw?.fradio?.FindSliceByIndex(bandFreqModeTime.Index);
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
