/*
 * Converts between track time and horizontal pixel offset by way of the track's sample count:
 * pixels = samples × ZoomFactor × BaseScale, and the reverse divides. It also acts as a WPF value
 * converter between TimeSpan and double, and without a track it returns zero in both directions.
 */
using System;
using System.Windows.Data;
using FMOD;

namespace LaunchPad.Core.Controls.Tracks
{
    [ValueConversion(typeof(TimeSpan), typeof(double))]
    public class TimePositionConverter : IValueConverter
    {
        public TimePositionConverter()
        {
            BaseScale = 0.0001;
        }

        public TimePositionConverter(AudioTrack track)
            : this()
        {
            Track = track;
        }

        public TimePositionConverter(AudioTrack track, double zoomFactor)
            : this(track)
        {
            // Zero is rejected because GetTime divides by the zoom factor.
            if (zoomFactor == 0.0)
                throw new ArgumentOutOfRangeException("zoomFactor");

            ZoomFactor = zoomFactor;
        }

        public AudioTrack Track { get; set; }

        public double ZoomFactor { get; set; }

        public double BaseScale { get; set; }

        public TimeSpan GetTime(double position)
        {
            if (Track == null)
            {
                return TimeSpan.Zero;
            }

            // For example, at zoom 2.0 and base scale 0.0001, position 88.2 gives 88.2 / 2.0 /
            // 0.0001 = 441,000 samples, which are then passed to ToTime.
            return Track.ToTime(position / ZoomFactor / BaseScale);
        }

        public double GetPosition(TimeSpan time)
        {
            if (Track == null)
            {
                return 0.0;
            }

            return Track.ToSamples(time) * ZoomFactor * BaseScale;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GetPosition((TimeSpan)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GetTime((double)value);
        }
    }
}
