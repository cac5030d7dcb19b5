/*
 * A draggable marker on a parent Canvas: pressing the left button captures the mouse, each
 * captured move sets Position from the pointer's X relative to the parent and raises
 * PositionChanged, and releasing the button ends the drag. Half the control's width is subtracted
 * so the marker stays centered on the pointer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace LaunchPad.Core.Controls.Tracks
{
    /// <summary>
    /// Interaction logic for PlaybackControl.xaml
    /// </summary>
    public partial class PlaybackControl : UserControl
    {
        private double _position;
        private double _center;

        public event EventHandler PositionChanged;

        public double Position
        {
            get { return _position; }
            set
            {
                // For a width of 20, _center is 10, so a Position of 100 sets Canvas.Left to 90.
                double translateX = (value - _center);
                // Negative values are ignored, so neither the position nor Left changes.
                if (value >= 0)
                {
                    // Left is set again when the position is unchanged but Left no longer matches
                    // it, for example after _center changes.
                    if (_position != value || (double)GetValue(Canvas.LeftProperty) != translateX)
                    {
                        SetValue(Canvas.LeftProperty, (translateX));
                        _position = value;
                    }
                }
            }
        }

        public PlaybackControl()
        {
            InitializeComponent();

            MouseDown += PlaybackControlMouseDown;
            MouseMove += PlaybackControlMouseMove;
            MouseUp += PlaybackControlMouseUp;

            SizeChanged += PlaybackControlSizeChanged;
        }

        private void PlaybackControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                // Until the first width change, _center is 0 and Left equals Position.
                _center = e.NewSize.Width / 2;
            }
        }

        private void PlaybackControlMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
        }

        private void PlaybackControlMouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                Position = e.GetPosition(Parent as Canvas).X;
                // This event fires on every captured move, even when a negative X leaves Position
                // unchanged.
                if (PositionChanged != null)
                {
                    PositionChanged(this, EventArgs.Empty);
                }
                e.Handled = true;
            }
        }

        private void PlaybackControlMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Capturing the mouse keeps move and up events arriving while the pointer is
                // outside the control.
                CaptureMouse();
                e.Handled = true;
            }
        }
    }
}
