/*
 * User control whose code-behind only loads its XAML-defined content and declares no members of
 * its own.
 */
using Flex.Smoothlake.FlexLib;
using Flex.Util;
using System.Windows;
using System.Windows.Controls;

namespace FRStack.Controls
{
	/// <summary>
	/// Interaction logic for RadioListItemCtrl.xaml
	/// </summary>
	public sealed partial class RadioListItemCtrl : UserControl
	{
		public RadioListItemCtrl()
		{
			InitializeComponent();
		}
	}
}
