/*
 * Scales a horizontal map position between a relative value in [0,100] and pixels across the
 * owning MapControl's ActualWidth, in both directions, for two-way bindings. Convert multiplies by
 * width over 100 and ConvertBack divides it back. MapControl must be assigned before either runs,
 * since the parameterless constructor leaves it null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LaunchPad.Core.Controls
{
    public class XPositionConverter : IValueConverter
    {
        /// <summary>
        /// The upper end of the relative scale, so 100 maps to the full width.
        /// </summary>
        private const int MaxInput = 100;

        public XPositionConverter()
        {
        }

        public XPositionConverter(MapControl control) : this(control, 0)
        {
        }

        public XPositionConverter(MapControl control, double offset)
        {
            MapControl = control;
            Offset = offset;
        }

        public MapControl MapControl { get; set; }
        public double Offset { get; set; }

        #region IValueConverter Members

        /// <summary>
        /// Coordinate convert function. Converts [0, MaxInput] values to [0, mapCanvas.ActualWidth] values. Scale transform consistency is NOT maintained.
        /// </summary>
        /// <param name="value">A percentage in [0,100].</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed double; for example 25 on a 400-pixel-wide map gives
            // 25 * 400 / 100 = 100 pixels.
            var pos = (double)value;
            return pos * MapControl.ActualWidth / MaxInput;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Before layout the width is 0, so 0 is returned rather than dividing by zero.
            if (MapControl.ActualWidth == 0) return 0;
            var location = (double)value;
            // The inverse of Convert: 100 pixels on a 400-pixel-wide map gives 100 * 100 / 400 =
            // 25.
            return location * MaxInput / MapControl.ActualWidth;
        }

        #endregion
    }
}
