/*
 * Loading-progress window whose Value reads and writes the progress bar directly; the audio loader
 * sets it and closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace LaunchPad.Core.Dialogs 
{
	/// <summary>
	/// Interaction logic for ProgressDialog.xaml
	/// </summary>
	public partial class ProgressDialog
	{
		public ProgressDialog()
		{
			InitializeComponent();
		}

		public double Value
		{
			get
			{
				return progressBar.Value;
			}
			set
			{
				progressBar.Value = value;
			}
		}
	}
}
