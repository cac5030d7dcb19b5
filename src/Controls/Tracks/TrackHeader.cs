/*
 * A ContentControl whose static constructor sets its default style key, so WPF applies the theme
 * style keyed by TrackHeader.
 */
using System.Windows;
using System.Windows.Controls;

namespace LaunchPad.Core.Controls.Tracks
{
    public class TrackHeader : ContentControl
    {
        public TrackHeader()
        {
        }

        static TrackHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TrackHeader), new FrameworkPropertyMetadata(typeof(TrackHeader)));
        }
    }
}
