/*
 * A draggable cue marker on a Canvas, whose horizontal position is its Canvas.Left value. It moves
 * by mouse drag with capture or by arrow keys. Focus and mouse changes announce MoveBeginning and
 * MoveComplete, and every position write announces PositionChanged. A popup stays open during a
 * drag. Delete asks for confirmation and then removes the bound effect event from its effect's
 * timeline. Lead-in and lead-out lengths are the widths of two grid columns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LaunchPad.Core.Controls.Tracks
{
    /// <summary>
    /// Interaction logic for CueControl.xaml
    /// </summary>
    public partial class CueControl : UserControl
    {
        /// <summary>
        /// This holds the pointer offset inside the control at mouse down. Subtracting it during a
        /// drag keeps the grab point under the pointer instead of snapping the left edge to it.
        /// </summary>
        private Point _clickPos;

        #region constructor
        public CueControl()
        {
            InitializeComponent();
            MouseDown += CueControlMouseDown;
            MouseMove += CueControlMouseMove;
            MouseUp += CueControlMouseUp;
            KeyDown += CueControlKeyDown;
            GotFocus += CueControlGotFocus;
            LostFocus += CueControlLostFocus;
        }

        #endregion


        #region properties
        public double Position
        {
            get
            {
                // Canvas.Left defaults to NaN until it is set or bound.
                return (double)GetValue(Canvas.LeftProperty);
            }
            set
            {
                // PositionChanged is raised on every write, including writes of the same value,
                // and for drags and key moves alike.
                SetValue(Canvas.LeftProperty, value);
                if (PositionChanged != null)
                {
                    PositionChanged(this, EventArgs.Empty);
                }
            }
        }

        public double LeadInLength
        {
            get
            {
                return leadInCol.Width.Value;
            }
            set
            {
                if (value != leadInCol.Width.Value)
                {
                    leadInCol.Width = new GridLength(value);
                }
            }
        }

        public double LeadOutLength
        {
            get
            {
                return leadOutCol.Width.Value;
            }
            set
            {
                // The lead-out column has a floor of 9, so setting 4.0 stores 9.0, and
                // LeadOutLength then reads back 9.0. Lead-in has no floor.
                double width = value < 9.0 ? 9.0 : value;
                if (width != leadOutCol.Width.Value)
                {
                    leadOutCol.Width = new GridLength(width);
                }
            }
        }

        #endregion

        #region events

        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised with no listener attached.
        /// </summary>
        public event EventHandler PositionChanged = delegate { };

        public event EventHandler MoveComplete = delegate { };

        public event EventHandler MoveBeginning = delegate { };
        #endregion

        #region public methods

        public void HideLeads()
        {
            // A single transparent brush serves as both border and background, so the lead area
            // disappears from view but keeps its size in layout.
            LeadBorder.BorderBrush = LeadBorder.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
        }

        #endregion

        #region event handlers
        /// <summary>
        /// Gaining focus starts a move and losing it ends one, which brackets arrow-key moves
        /// between MoveBeginning and MoveComplete.
        /// </summary>
        private void CueControlLostFocus(object sender, RoutedEventArgs e)
        {
            OnMoveComplete();
        }

        private void CueControlGotFocus(object sender, RoutedEventArgs e)
        {
            OnMoveBeginning();
        }

        private void CueControlMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }

            Opacity = 1.0;
            // While the control keeps focus, completion is left to LostFocus, so a drag followed
            // by arrow-key nudges reports a single MoveComplete.
            if (!IsFocused)
            {
                OnMoveComplete();
            }
            timePopup.IsOpen = false;
            e.Handled = true;
        }

        void CueControlMouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                // The pointer is measured against the parent Canvas so the new left edge is in the
                // same coordinates as Canvas.Left.
                var pointerPos = e.GetPosition(Parent as Canvas);
                Position = pointerPos.X - _clickPos.X;
                ForcePopupUpdate();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Moving the offset away and back forces the popup to re-place itself, so it follows the
        /// control as the control moves.
        /// </summary>
        private void ForcePopupUpdate()
        {
            timePopup.HorizontalOffset = 0.1;
            timePopup.HorizontalOffset = 0.0;
        }

        void CueControlMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Focus is taken on any mouse button so that arrow keys and Delete work afterwards. A
            // drag starts only while the left button is down.
            Focus();
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _clickPos = e.GetPosition(this);
                CaptureMouse();
                Opacity = 0.5;
                OnMoveBeginning();
                timePopup.IsOpen = true;
                e.Handled = true;
            }
        }

        void CueControlKeyDown(object sender, KeyEventArgs e)
        {
            // Holding Ctrl gives a finer step of 1.1 instead of 3.0. For example, Ctrl+Right moves
            // a cue at 100 to 101.1.
            double moveDelta = Keyboard.Modifiers.HasFlag(ModifierKeys.Control) ? 1.1 : 3.0;
            switch (e.Key)
            {
                case Key.Left:
                    Position -= moveDelta;
                    e.Handled = true;
                    break;

                case Key.Right:
                    Position += moveDelta;
                    e.Handled = true;
                    break;

                case Key.Delete:
                    if (MessageBox.Show("Delete this event?", "LaunchPad", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        EffectTrackEvent evt = DataContext as EffectTrackEvent;
                        evt.Effect.Timeline.Remove(evt);
                    }

                    e.Handled = true;
                    break;

                default:
                    break;
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// This pushes the current source values of any Canvas.Top and Canvas.Left bindings back
        /// into the control. A property without a binding is skipped.
        /// </summary>
        public void UpdateBindings()
        {
            var be = GetBindingExpression(Canvas.TopProperty);
            if (be != null)
            {
                be.UpdateTarget();
            }

            be = GetBindingExpression(Canvas.LeftProperty);
            if (be != null)
            {
                be.UpdateTarget();
            }
        }

        void OnMoveBeginning()
        {
            if (MoveBeginning != null)
            {
                MoveBeginning(this, EventArgs.Empty);
            }
        }

        void OnMoveComplete()
        {
            if (MoveComplete != null)
            {
                MoveComplete(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
