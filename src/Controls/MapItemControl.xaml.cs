/*
 * Provides a Canvas item that is placed by its centre and that reports drags as events instead of
 * moving itself. PositionX and PositionY become Canvas.Left and Canvas.Top by subtracting half of
 * the rendered size. A left press records the pointer position in the parent Canvas, may raise
 * Selected, raises PositionChanging, dims the control and captures the mouse. While the mouse is
 * captured, each move raises PositionChanged with the offset from the press point, and releasing
 * the button restores the opacity. Listeners must apply the offset, because the drag handlers
 * never set the position themselves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace LaunchPad.Core.Controls
{
    /// <summary>
    /// Interaction logic for MapItemControl.xaml
    /// </summary>
    public partial class MapItemControl : UserControl
    {
        /// <summary>
        /// The centre X in the parent Canvas; its change callback writes Canvas.Left, and
        /// PositionYProperty does the same for Canvas.Top.
        /// </summary>
        public static readonly DependencyProperty PositionXProperty
            = DependencyProperty.Register("PositionX", typeof(double), typeof(MapItemControl),
                                          new PropertyMetadata(OnPositionXChanged));
        public static readonly DependencyProperty PositionYProperty
            = DependencyProperty.Register("PositionY", typeof(double), typeof(MapItemControl),
                                          new PropertyMetadata(OnPositionYChanged));

        #region Private Fields

        /// <summary>
        /// The pointer position in the parent Canvas at the last left press; it is not updated
        /// during moves, so PositionChanged offsets add up over a whole drag.
        /// </summary>
        private Point _clickPos;

        #endregion // Private Fields

        #region Events

        /// <summary>
        /// Raised on a left press when the item is not yet selected, on a double click, or while
        /// Control is held.
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> Selected;
        public event EventHandler PositionChanging;
        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        #endregion // Events

        #region Public Properties

        public double PositionX
        {
            get { return (double)GetValue(PositionXProperty); }
            set { SetValue(PositionXProperty, value); }
        }

        public double PositionY
        {
            get { return (double)GetValue(PositionYProperty); }
            set { SetValue(PositionYProperty, value); }
        }

        /// <summary>
        /// Unset Canvas.Left and Canvas.Top read as NaN and count as 0, so an item that has not
        /// been placed reports its bounds at the origin.
        /// </summary>
        public Rect Rect
        {
            get
            {
                double left = (double)GetValue(Canvas.LeftProperty);
                if (Double.IsNaN(left)) { left = 0; }
                double top = (double)GetValue(Canvas.TopProperty);
                if (Double.IsNaN(top)) { top = 0; }
                return new Rect(left, top, ActualWidth, ActualHeight);
            }
        }

        #endregion // Public Properties

        #region Object Overrides

        public MapItemControl()
        {
            InitializeComponent();
            MouseDown += MapItemControl_MouseDown;
            MouseMove += MapItemControl_MouseMove;
            MouseUp += MapItemControl_MouseUp;
        }

        #endregion // Object Overrides

        #region Attachable Property Handlers

        static void OnPositionXChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MapItemControl instance = sender as MapItemControl;
            // Example: PositionX 200 with ActualWidth 40 gives Canvas.Left 180. Before layout
            // ActualWidth is 0, so Left equals PositionX until UpdateBindings recomputes it.
            double value = ((double)e.NewValue) - (instance.ActualWidth / 2);
            instance.SetValue(Canvas.LeftProperty, value);
        }

        static void OnPositionYChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MapItemControl instance = sender as MapItemControl;
            double value = ((double)e.NewValue) - (instance.ActualHeight / 2);
            instance.SetValue(Canvas.TopProperty, value);
        }

        #endregion // Attachable Property Handlers

        #region Event Handlers

        /// <summary>
        /// Ends a drag started in MouseDown by releasing capture and undoing the dimming; the event
        /// is marked handled whether or not a drag was active.
        /// </summary>
        void MapItemControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }//END: IsMouseCaptured

            Opacity = 1;

            e.Handled = true;
        }

        void MapItemControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                // Example: a press at (100, 50) and a pointer now at (130, 40) give a Distance of
                // (30, -10).
                Vector distance = e.GetPosition(Parent as Canvas) - _clickPos;
                if (PositionChanged != null) { PositionChanged(this, new PositionChangedEventArgs(distance)); }
                e.Handled = true;
            }//END: IsMouseCaptured
        }

        void MapItemControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _clickPos = e.GetPosition(Parent as Canvas);

                bool isControlPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
                bool isSelected = (DataContext as IMappable).IsSelected;

                // Only call event to reposition other windows if this item is already selected or
                // this is a double click.
                if(!isSelected || e.ClickCount == 2 || isControlPressed) {
                    if (Selected != null) { Selected(this, e); }
                }

                // Raised on every left press, after any Selected, so listeners can record start
                // positions before the PositionChanged offsets arrive.
                if (PositionChanging != null) { PositionChanging(this, EventArgs.Empty); }

                Opacity = 0.5;
                // Capture keeps MouseMove and MouseUp coming to this control after the pointer
                // leaves it; the move handler only reports offsets while capture is held.
                CaptureMouse();
                e.Handled = true;
            }//END: e.LeftButton

        }

        #endregion // Event Handlers

        #region Methods

        /// <summary>
        /// Re-reads both bound positions and recomputes the centring offsets, for example once
        /// ActualWidth and ActualHeight are known. A re-read value that has not changed raises no
        /// change callback, so Canvas.Left and Top are set here as the callbacks set them.
        /// </summary>
        public void UpdateBindings()
        {
            BindingExpression expX = GetBindingExpression(PositionXProperty);
            if (expX != null) { expX.UpdateTarget(); }

            BindingExpression expY = GetBindingExpression(PositionYProperty);
            if (expY != null) { expY.UpdateTarget(); }

            SetValue(Canvas.LeftProperty, PositionX - (ActualWidth / 2));
            SetValue(Canvas.TopProperty, PositionY - (ActualHeight / 2));

        }

        #endregion // Methods

        #region Child Classes

        /// <summary>
        /// Carries the pointer's offset from the press point, in the units of the parent Canvas.
        /// </summary>
        public class PositionChangedEventArgs : EventArgs
        {
            public PositionChangedEventArgs(Vector distance)
            {
                Distance = distance;
            }

            public Vector Distance { get; private set; }
        }

        #endregion // Child Classes

    }
}
