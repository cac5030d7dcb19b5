/*
 * A user control whose layout is defined in its XAML; the constructor loads that layout through
 * InitializeComponent before the control is used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LaunchPad.Core.Controls
{
	public partial class InventoryControl : UserControl
	{
		public InventoryControl()
		{
			this.InitializeComponent();
		}

		private void InventoryDataGridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{			
		}

		private void InventoryDataGridMouseMove(object sender, MouseEventArgs e)
		{			
		}
	}
}
