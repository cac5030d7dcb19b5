/*
 * Confirms starting a show with a countdown. Start disables itself, shows the countdown display
 * and closes the dialog with DialogResult true once the count runs out; Abort stops any running
 * timer and returns false.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace LaunchPad.Core.Dialogs 
{
	/// <summary>
	/// Interaction logic for StartShowDialog.xaml
	/// </summary>
	public partial class StartShowDialog
	{
		public StartShowDialog()
		{
			InitializeComponent();
		}

		private DispatcherTimer _countdownTimer;
		private int _countdown;

		private void StartButtonClick(object sender, RoutedEventArgs e)
		{
			this.startButton.IsEnabled = false;
			this.countdownBorder.Visibility = Visibility.Visible;

			_countdownTimer = new DispatcherTimer();
			_countdownTimer.Tick += new EventHandler(CountdownTimerTick);
			_countdownTimer.Interval = TimeSpan.FromSeconds(1.0);
			// The first tick shows 9 and the ninth shows 1. The tenth tick, about ten seconds
			// after Start, closes the dialog.
			_countdown = 9;
			_countdownTimer.Start();
		}

		private void CountdownTimerTick(object sender, EventArgs e)
		{
			if (_countdown == 0)
			{
				this.DialogResult = true;

				_countdownTimer.Stop();
				this.Close();
			}
			else
			{
				this.countdownTextBlock.Text = _countdown.ToString();
				_countdown--;
			}
		}

		private void AbortButtonClick(object sender, RoutedEventArgs e)
		{
			// The timer is null if Start was never pressed.
			if (_countdownTimer != null)
			{
				_countdownTimer.Stop();
			}

			this.DialogResult = false;
		}
	}
}
