using System.Windows;
using System.Windows.Controls;

namespace FRStack.Controls
{
	/// <summary>
	/// Interaction logic for FilterShapeControl.xaml
	/// </summary>
	public sealed partial class FilterShapeControl : UserControl
	{
		/// <summary>
		/// Holds no code of its own; the layout is all in XAML.
		/// </summary>
		public FilterShapeControl()
		{
			InitializeComponent();
		}
	}
}
