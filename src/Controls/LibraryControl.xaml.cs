/*
 * Shows the product library, opening a modal product dialog to edit or create products and letting
 * a selected row be dragged out as a new effect. A single click records a start point, and a later
 * move with the left button held starts the drag once past the system thresholds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LaunchPad.Core.Dialogs;

namespace LaunchPad.Core.Controls
{
	public partial class LibraryControl : UserControl
	{
		public LibraryControl()
		{
			this.InitializeComponent();
		}

		private void PropertyButtonClick(object sender, RoutedEventArgs e)
		{
			ProductInfo product = ((FrameworkElement)sender).DataContext as ProductInfo;

			if (product != null)
			{
				ShowProperties(product.Product);
			}
		}

		/// <summary>
		/// Set on each single click, and used as the origin that drag distance is measured from.
		/// </summary>
		private Point _mouseStartPoint;

		private void ProductDataGridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount == 1)
			{
				_mouseStartPoint = Mouse.GetPosition(null);
				e.Handled = true;
			}
		}

		private void ProductDataGridMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed && this.productDataGrid.SelectedIndex != -1)
			{
				ProductInfo productInfo = this.productDataGrid.SelectedItem as ProductInfo;

				if (productInfo != null)
				{
					Product product = productInfo.Product;
					Point mousePosition = e.GetPosition(null);
					Vector offset = _mouseStartPoint - mousePosition;

					// With a 4-pixel minimum each way, a move of 3 across and 5 down is a drag,
					// because the vertical offset exceeds its limit.
					bool dragged = Math.Abs(offset.X) > SystemParameters.MinimumHorizontalDragDistance ||
						Math.Abs(offset.Y) > SystemParameters.MinimumVerticalDragDistance;

					if (e.LeftButton == MouseButtonState.Pressed)
					{
						if (dragged)
						{
							// Queued on the dispatcher, the drag carries a new effect made from
							// the product under the "effectFormat" key.
							Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
							{
								var dragData = new DataObject("effectFormat", product.CreateEffect());
								DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);
							}));
						}
					}
				}
			}
		}

		private void AddProductButtonClick(object sender, RoutedEventArgs e)
		{
			var product = new Product();
			ShowProperties(product);

			// Only a product left with a non-blank name is added to the factory.
			if (!string.IsNullOrWhiteSpace(product.Name))
			{
				ProductFactory.Instance.AddProduct(product);
			}
		}

		private static void ShowProperties(Product product)
		{
			var dialog = new ProductDialog()
			{
				DataContext = product,
				WindowStartupLocation = WindowStartupLocation.CenterScreen
			};

			dialog.ShowDialog();
		}
	}
}
