/*
 * Draws a time ruler for the current track on a canvas, with black ticks every 5 seconds, gray
 * ticks every second and labels every 10 seconds. Each mark's x position comes from
 * ConvertFromTime, so the ruler lines up with the audio drawn by other AudioTimeControlBase
 * controls. The whole ruler is rebuilt whenever the width, track or zoom factor changes, and the
 * measured width is forced to AudioWidth.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LaunchPad.Core.Controls.Tracks
{
    /// <summary>
    /// Interaction logic for TimeControl.xaml
    /// </summary>
    public partial class TimeControl : AudioTimeControlBase
    {
        #region Private Static Fields

        private static readonly SolidColorBrush LargeTickBrush = new SolidColorBrush(Colors.Black);

        private static readonly SolidColorBrush SmallTickBrush = new SolidColorBrush(Colors.Gray);

        private static readonly TimeSpan LabelInterval = TimeSpan.FromSeconds(10);

        private static readonly TimeSpan LargeTickInterval = TimeSpan.FromSeconds(5);

        private static readonly TimeSpan SmallTickInterval = TimeSpan.FromSeconds(1);

        #endregion

        #region Constructors

        public TimeControl()
        {
            InitializeComponent();
            this.SizeChanged += TimeControlSizeChanged;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only width changes trigger a redraw, so tick heights keep the ActualHeight read at the
        /// last redraw.
        /// </summary>
        private void TimeControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
                UpdateTicks();
        }

        #endregion

        #region Protected Methods

        protected override void OnTrackChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateTicks();
        }

        protected override void OnZoomFactorChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateTicks();
        }

        #endregion

        #region Private Methods

        private void UpdateTicks()
        {
            // Clearing first stops marks from piling up across redraws.
            timeCanvas.Children.Clear();

            // The count is fractional, so the loop also covers a partial last interval: a 12
            // second length gives 2.4 and ticks at 0, 5 and 10 seconds. A zero length draws
            // nothing.
            double numberOfLargeTicks = this.Length.TotalSeconds / LargeTickInterval.TotalSeconds;
            for (double index = 0; index < numberOfLargeTicks; index++)
            {
                TimeSpan time = TimeSpan.FromSeconds(LargeTickInterval.TotalSeconds * index);
                this.AddLargeTick(time);
            }

            double numberOfSmallTicks = this.Length.TotalSeconds / SmallTickInterval.TotalSeconds;
            for (double index = 0; index < numberOfSmallTicks; index++)
            {
                TimeSpan time = TimeSpan.FromSeconds(SmallTickInterval.TotalSeconds * index);
                this.AddSmallTick(time);
            }

            // A 12 second length gives 1.2 and labels at 0 and 10 seconds.
            double numberOfLabels = this.Length.TotalSeconds / LabelInterval.TotalSeconds;
            for (double index = 0; index < numberOfLabels; index++)
            {
                TimeSpan time = TimeSpan.FromSeconds(LabelInterval.TotalSeconds * index);
                this.AddLabel(time);
            }

            // Asks for a new measure pass so MeasureOverride applies the current AudioWidth.
            InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            // The width comes from AudioWidth whatever the constraint is; only the height comes
            // from the content.
            size.Width = this.AudioWidth;
            return size;
        }

        private void AddLargeTick(TimeSpan time)
        {
            double xPosition = this.ConvertFromTime(time);
            // Ticks start 10 units down, which leaves room for the labels above them.
            Line line = new Line { Stroke = LargeTickBrush, StrokeThickness = 1, X1 = xPosition, X2 = xPosition, Y1 = 10, Y2 = this.ActualHeight };
            timeCanvas.Children.Add(line);
        }

        private void AddSmallTick(TimeSpan time)
        {
            double xPosition = this.ConvertFromTime(time);
            Line line = new Line { Stroke = SmallTickBrush, StrokeThickness = 1, X1 = xPosition, X2 = xPosition, Y1 = 10, Y2 = this.ActualHeight };
            timeCanvas.Children.Add(line);
        }

        private void AddLabel(TimeSpan time)
        {
            double xPosition = this.ConvertFromTime(time);
            TextBlock textBlock = new TextBlock
            { TextAlignment = TextAlignment.Center, Text = time.ToString(@"hh\:mm\:ss") };
            // The label's left edge sits on the tick. No Canvas.Top is set, so it lies along the
            // top of the canvas.
            textBlock.SetValue(Canvas.LeftProperty, xPosition);
            textBlock.FontSize = 9;
            timeCanvas.Children.Add(textBlock);
        }

        #endregion
    }
}
