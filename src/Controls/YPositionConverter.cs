/*
 * Works like the horizontal converter, but against the MapControl's ActualHeight, turning relative
 * [0,100] values into pixels down the map and back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LaunchPad.Core.Controls
{
    public class YPositionConverter : IValueConverter
    {
        private const int MaxInput = 100;

        public YPositionConverter() {}
        public YPositionConverter(MapControl control) : this(control, 0)
        {
        }

        public YPositionConverter(MapControl control, double offset)
        {
            MapControl = control;
            Offset = offset;
        }

        public MapControl MapControl { get; set; }
        public double Offset { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var pos = (double)value;
            // For example 50 on a 300-pixel-high map gives 50 * 300 / 100 = 150 pixels.
            return pos * MapControl.ActualHeight / MaxInput;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Before layout the height is 0, so 0 is returned rather than dividing by zero.
            if (MapControl.ActualHeight == 0) return 0;
            var location = (double)value;
            // 150 pixels on a 300-pixel-high map gives back 150 * 100 / 300 = 50.
            return location * MaxInput / MapControl.ActualHeight;
        }

        #endregion
    }
}
