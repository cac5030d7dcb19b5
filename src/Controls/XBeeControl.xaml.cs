using System.Windows.Controls;

namespace LaunchPad.Core.Controls
{
    /// <summary>
    /// Interaction logic for XBeeControl.xaml
    /// </summary>
    public partial class XBeeControl : UserControl
    {
        /// <summary>
        /// All content comes from the XAML; there is no code-behind logic.
        /// </summary>
        public XBeeControl()
        {
            InitializeComponent();
        }
    }
}
