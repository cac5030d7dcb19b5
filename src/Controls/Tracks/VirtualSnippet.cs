/*
 * Turns an array of float samples into a waveform polyline for a virtualized canvas. The
 * constructor converts the samples to points once, spacing them evenly across Width and scaling
 * each value onto a 100-high band. CreateVisual later builds a frozen StreamGeometry path from
 * those points. Visual stays null until CreateVisual runs and becomes null again after
 * DisposeVisual.
 */
using System;
using System.Collections.Generic;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;
using LaunchPad.Core.Controls.Tracks.CanvasVirtualization;

namespace LaunchPad.Core.Controls.Tracks
{
    public class VirtualSnippet : IVirtualChild
    {
        private UIElement _visual;

        public VirtualSnippet()
        {
            
        }
        public VirtualSnippet(double position, double width, float[] samples) 
            : this(position, width, samples, new SolidColorBrush(Colors.Black))
        { }

        public VirtualSnippet(double position, double width, float[] samples, Brush brush)
        {
            Position = position;
            Width = width;
            Brush = brush;
            // Horizontal step between samples: width 100 with 4 samples gives 25, so the points
            // land at x 0, 25, 50 and 75, one step short of the full width. An empty array fails
            // at samples[0] just below.
            var valueXFactor = (width/samples.Length);
            // The first sample is kept apart as the figure's start point. The x values are local
            // to the snippet and start at 0 rather than at Position.
            this.FirstSample = new Point(0, transformValue(samples[0]));
            this.Samples = new List<Point>();
            for (int i = 1; i < samples.Length; i ++ )
            {
                this.Samples.Add(new Point(i*valueXFactor, transformValue(samples[i])));
            }
        }

        private static float transformValue(float value)
        {
            // Maps a sample in [-1, 1] onto the 100-high Bounds with 0 at the midline: 0 gives 50,
            // 0.4 gives 70.
            return (value*50) + 50;
        }

        public double Position { get; private set; }
        public double Width { get; private set; }

        public Point FirstSample { get; private set; }
        public List<Point> Samples { get; private set; }

        public VirtualSnippet Previous { get; private set; }
        
        public Brush Brush { get; private set; }

        public Rect Bounds
        {
            // The fixed height of 100 matches the range transformValue maps samples into, so only
            // the horizontal extent depends on Position and Width.
            get { return new Rect(this.Position, 0, this.Width, 100);}
        }

        public event EventHandler BoundsChanged;

        public System.Windows.UIElement Visual
        {
            get { return _visual; }
        }

        /// <summary>
        /// Each call builds a fresh path from the stored points and replaces any earlier visual.
        /// </summary>
        public System.Windows.UIElement CreateVisual(CanvasVirtualization.VirtualCanvas parent)
        {
            StreamGeometry streamGeometry = new StreamGeometry();
            
            using (StreamGeometryContext ctx = streamGeometry.Open())
            {
                // The figure is neither filled nor closed, so only the stroked line is drawn.
                ctx.BeginFigure(this.FirstSample, false, false);
                // Now, draw lines that connect the points.
                ctx.PolyLineTo(this.Samples, true /* is stroked */, false /* is smooth join */);
            }

            // Freeze the geometry (make it unmodifiable)
            // for additional performance benefits.
            streamGeometry.Freeze();

            var path = new Path()
                          {
                              Data = streamGeometry,
                              Stroke = this.Brush,
                              StrokeThickness = 0.2
                          };
            // Freezes the brush object held in Brush, so a brush passed to the constructor can no
            // longer be changed afterwards.
            path.Stroke.Freeze();
            _visual = path;
            return _visual;
        }

        public void DisposeVisual()
        {
            // Only drops the reference, so Visual returns null until CreateVisual runs again.
            this._visual = null;
        }
    }
}
