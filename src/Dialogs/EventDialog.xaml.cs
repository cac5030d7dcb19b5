using System.Windows;

namespace LaunchPad.Core.Dialogs
{
	/// <summary>
	/// Interaction logic for EventDialog.xaml
	/// </summary>
	public partial class EventDialog : Window
	{
		/// <summary>
		/// Only builds the XAML layout; no values are read back in code.
		/// </summary>
		public EventDialog()
		{
			this.InitializeComponent();
		}
	}
}
