/*
 * Dialog for editing a memory entry bound as a BandFreqMode: OK and Cancel set DialogResult and
 * close, while the save button reads "Insert" when the frequency is zero or less and "Modify"
 * otherwise, refreshed on each Frequency change.
 */
using FRStack.Controls;
using FRStack.Model;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace FRStack
{
	/// <summary>
	/// Interaction logic for MemoryEditWindow.xaml
	/// </summary>
	public sealed partial class MemoryEditWindow : Window
    {
        public MemoryEditWindow()
        {
			this.Loaded += (x, _) =>
			{
				if (this.DataContext is BandFreqMode bfm)
				{
					bfm.PropertyChanged += Bfm_PropertyChanged;
					// Run once by hand so the button label matches the loaded frequency before any
					// change event fires.
					Bfm_PropertyChanged(null, new PropertyChangedEventArgs(nameof(bfm.Frequency)));
				}
			};

			InitializeComponent();
        }

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			Close();
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			Close();
		}

		private void Bfm_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(BandFreqMode.Frequency))
			{
				if (this.DataContext is BandFreqMode bfm && bfm.Frequency <= 0)
				{
					SaveButton.Content = "Insert";
				}
				else
				{
					SaveButton.Content = "Modify";
				}
			}
		}

	}
}
