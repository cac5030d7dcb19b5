/*
 * Shows elapsed and remaining time as hh:mm:ss text and turns its abort button and pause toggle
 * into Abort, Pause and Play events for the host. The host pushes time values in through
 * write-only properties and can set the toggle with SetPaused. Changing the toggle's state from
 * code raises its Checked or Unchecked event just as a click does.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LaunchPad.Core.Controls
{
    /// <summary>
    /// Interaction logic for ShowControl.xaml
    /// </summary>
    public partial class ShowControl : UserControl
    {
        #region Properties

        public TimeSpan Lapsed
        {
            set
            {
                // The custom format drops days and sign, so 25 hours shows as 01:00:00.
                lapsedTextBlock.Text = value.ToString(@"hh\:mm\:ss");
            }
        }

        public TimeSpan Remaining
        {
            set
            {
                remainingTextBlock.Text = value.ToString(@"hh\:mm\:ss");
            }
        }

        #endregion

        #region Constructors

        public ShowControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Passing the toggle's current state changes nothing and raises no event.
        /// </summary>
        public void SetPaused(bool pause)
        {
            pauseButton.IsChecked = pause;
        }

        #endregion

        #region Event Handlers

        private void AbortButtonClick(object sender, RoutedEventArgs e)
        {
            // Raised only when something is subscribed, with this control as sender.
            if (this.Abort != null)
                this.Abort(this, EventArgs.Empty);
        }

        private void PauseButtonChecked(object sender, RoutedEventArgs e)
        {
            if (this.Pause != null)
                this.Pause(this, EventArgs.Empty);
        }

        private void PauseButtonUnchecked(object sender, RoutedEventArgs e)
        {
            if (this.Play != null)
                this.Play(this, EventArgs.Empty);
        }

        #endregion

        #region Events

        public event EventHandler Abort;

        public event EventHandler Pause;

        public event EventHandler Play;

        #endregion
    }
}
