using System.Windows;

namespace LaunchPad.Core.Dialogs
{
    /// <summary>
    /// Interaction logic for NodeDialog.xaml
    /// </summary>
    public partial class NodeDialog : Window
    {
        /// <summary>
        /// NetworkControl shows one of these per node, with the Node as DataContext.
        /// </summary>
        public NodeDialog()
        {
            InitializeComponent();
        }
    }
}
