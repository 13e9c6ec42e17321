/*
 * Code-behind for a window whose constructor only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace FRStack
{
	public sealed partial class FrequencyStack : Window
	{
		public FrequencyStack()
		{
			this.InitializeComponent();
		}
	}
}
