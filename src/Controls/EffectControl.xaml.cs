/*
 * Edits an effect: the Nodes property feeds the node combo box, the group text box takes focus
 * once the control loads, and Commit pushes pending timeline grid edits.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LaunchPad.Core.Controls
{
	public partial class EffectControl : UserControl
	{
		public EffectControl()
		{
			this.InitializeComponent();
			this.Loaded += new RoutedEventHandler(this.EffectControlLoaded);
		}

		private void EffectControlLoaded(object sender, RoutedEventArgs e)
		{
			this.groupTextBox.Focus();
		}

		public IEnumerable<Node> Nodes
		{
			get
			{
				// Null when no source is set or the source is not a sequence of Node.
				return this.nodeComboBox.ItemsSource as IEnumerable<Node>;
			}
			
			set
			{
				this.nodeComboBox.ItemsSource = value;
			}
		}

		public void Commit()
		{
			this.effectTimelineControl.Commit();
		}
	}
}
