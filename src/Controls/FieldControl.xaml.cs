/*
 * Manages nodes in a grid, where Add appends a blank Node to the grid's source collection and
 * Discover asks the XBee singleton to start node discovery.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace LaunchPad.Core.Controls
{
	public partial class FieldControl : UserControl
	{
		public FieldControl()
		{
			InitializeComponent();
		}

		private void AddButtonClick(object sender, RoutedEventArgs e)
		{
			((Collection<Node>)this.nodesDataGrid.ItemsSource).Add(new Node());
		}

		private void DiscoverButtonClick(object sender, RoutedEventArgs e)
		{
			XBeeIO.Instance.BeginNodeDiscovery();
		}
	}
}
