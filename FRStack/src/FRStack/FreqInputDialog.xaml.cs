/*
 * A modal dialog takes a positive number typed into a text box, stores it in Freq and closes with
 * a true dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FRStack
{
	public sealed partial class FreqInputDialog : Window
	{
		private double _freq;

		public FreqInputDialog()
		{
			this.InitializeComponent();
		}

		public double Freq
		{
			get => _freq;
			set => _freq = value;
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				double value = Double.Parse(FrequencyTextBox.Text);

				// Zero, negative or unparseable input leaves the dialog open with Freq unchanged,
				// since parse exceptions are swallowed.
				if (value > 0)
				{
					Freq = value;
					this.DialogResult = true;
					this.Close();
				}
			}
			catch
			{ }
		}

		private void Window_Activated(object sender, EventArgs e)
		{
			FrequencyTextBox.Focus();
		}
	}
}
