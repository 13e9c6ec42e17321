/*
 * Grid of radio memories. The row button and a double-click on a row both hand that Memory to the
 * MainWindow held as this control's DataContext. The delete button calls the memory's Remove.
 */
using Flex.Smoothlake.FlexLib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FRStack.Controls
{
	/// <summary>
	/// Interaction logic for RadioMemoryGrid.xaml
	/// </summary>
	public sealed partial class RadioMemoryGrid : UserControl
	{
		public RadioMemoryGrid()
		{
			InitializeComponent();
		}

		private void Button_Original_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as FrameworkElement;
			var memory = button.DataContext as Memory;
			// The row's Memory comes from the button's DataContext. Selecting needs this control's
			// own context to be a MainWindow; otherwise the click does nothing.
			if(!(DataContext is MainWindow mw))
				return;
			mw.RadioMemorySelect(memory);
		}

		private void Button_Delete_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as FrameworkElement;
			var memory = button.DataContext as Memory;
			if(memory == null)
				return;

			memory.Remove();
		}

		private void DataGrid_MyMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Uses the grid's selected row; an empty or non-Memory selection is ignored.
			var memory = memoryDataGrid.SelectedItem as Memory;
			if(memory != null)
			{
				if(!(DataContext is MainWindow mw))
					return;
				mw.RadioMemorySelect(memory);
			}
		}
	}
}
