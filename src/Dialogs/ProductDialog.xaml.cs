/*
 * Product editing dialog whose button copies the bound product's characterization
 * AverageAdjustedApex into its LeadIn.
 */
using System.Windows;

namespace LaunchPad.Core.Dialogs 
{
	/// <summary>
	/// Interaction logic for ProductDialog.xaml
	/// </summary>
	public partial class ProductDialog 
	{
		public ProductDialog()
		{
			this.InitializeComponent();
		}

		private void UseAsLeadInButtonClick(object sender, RoutedEventArgs e)
		{
			var product = DataContext as Product;
			product.LeadIn = product.Characterization.AverageAdjustedApex;
		}
	}
}
