using Flex.Smoothlake.FlexLib;
using Flex.Util;
using System.Windows;
using System.Windows.Controls;

namespace FRStack.Controls
{
	/// <summary>
	/// Interaction logic for PGXLPanel.xaml
	/// </summary>
	public sealed partial class PGXLPanel : UserControl
	{
		/// <summary>
		/// Holds no code of its own; the layout is all in XAML.
		/// </summary>
		public PGXLPanel()
		{
			InitializeComponent();
		}
	}
}
