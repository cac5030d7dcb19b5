/*
 * Code-behind for a node editor whose add button appends a new EffectTrack to the Collection bound
 * as the effects grid's items source.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace LaunchPad.Core.Controls
{
    /// <summary>
    /// Interaction logic for NodeControl.xaml
    /// </summary>
    public partial class NodeControl : UserControl
    {
        public NodeControl()
        {
            InitializeComponent();
        }

        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            var effects = effectsDataGrid.ItemsSource as Collection<EffectTrack>;
            // The parameterless EffectTrack constructor gives the track a new DefaultProduct.
            effects.Add(new EffectTrack());
        }
    }
}
