using System.Windows.Controls;
using System.Windows.Media;

namespace LaunchPad.Core.Controls.Tracks.CanvasVirtualization
{
    /// <summary>
    /// Scales a canvas horizontally; a layout transform, so the scroll extent follows the zoom.
    /// </summary>
    public class MapZoom
    {
        private readonly ScaleTransform _scale = new ScaleTransform(1.0, 1.0);

        public MapZoom(Canvas canvas)
        {
            canvas.LayoutTransform = _scale;
        }

        public double ZoomX
        {
            get { return _scale.ScaleX; }
            set { _scale.ScaleX = value; }
        }
    }
}
