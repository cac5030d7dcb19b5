/*
 * A map item that inherits all of its dragging and centring from MapItemControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace LaunchPad.Core.Controls
{
    public class MapEffectControl : MapItemControl
    {
        public MapEffectControl()
        {
        }
    }
}
