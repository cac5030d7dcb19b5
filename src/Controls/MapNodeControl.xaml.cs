/*
 * An empty MapItemControl subclass whose type alone marks node items on the map.
 */
namespace LaunchPad.Core.Controls
{
    public class MapNodeControl : MapItemControl
    {
        public MapNodeControl()
        {
        }
    }
}
