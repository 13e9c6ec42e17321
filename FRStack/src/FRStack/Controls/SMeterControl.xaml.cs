/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace FRStack.Controls
{
	public sealed partial class SMeterControl : UserControl
	{
		public SMeterControl()
		{
			this.InitializeComponent();
		}
	}
}
