/*
 * Dialog that shows a prompt label and a text box prefilled with the given text. OK sets
 * DialogResult to true, and the caller reads the entry back through GetInputText.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FRStack.Controls
{
	/// <summary>
	/// Interaction logic for InputStringWindow.xaml
	/// </summary>
	public sealed partial class InputStringWindow : Window
	{
		public InputStringWindow()
		{
			InitializeComponent();
		}

		public InputStringWindow(string labelText, string text = "")
		{
			InitializeComponent();

			promptLabel.Content = labelText;
			inputTextBox.Text = text;
		}

		/// <summary>
		/// Selects all the text once the window is rendered, so typing replaces the prefilled text.
		/// </summary>
		private void UserControl_ContentRendered(object sender, EventArgs e)
		{
			inputTextBox.SelectAll();
			inputTextBox.Focus();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		public string GetInputText()
		{
			return inputTextBox.Text;
		}
	}
}
