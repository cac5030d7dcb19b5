/*
 * Converts between TimeSpan values and text for WPF bindings. Convert either builds a fixed
 * days:hours:minutes:seconds.tenths string or formats today's midnight plus the span with a
 * caller-supplied DateTime format string. ConvertBack splits text on colons and sums the parts.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LaunchPad.Core
{
    /// <summary>
    /// WPF value converter between a TimeSpan and display text; ConvertBack reads seconds,
    /// minutes:seconds, hours:minutes:seconds or days:hours:minutes:seconds (the text Convert
    /// gives without a format).
    /// </summary>
    public class TimeSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a TimeSpan, including null, converts to an empty string.
            var text = string.Empty;
            if (value is TimeSpan)
            {
                var timeSpan = (TimeSpan)value;
                // Tenths come from rounded milliseconds, capped at 9 so 960 ms, which rounds to
                // 10, still prints as one digit.
                if (parameter == null || parameter is string == false)
                    text = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}.{4:D1}", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds, Math.Min(9, (int)Math.Round(timeSpan.Milliseconds / 100.0)));
                else
                {
                    // The span is added to midnight so a DateTime format can show it; spans of a
                    // day or more roll into a later date, so 1 day 2 hours formatted "HH:mm" shows
                    // 02:00.
                    var today = DateTime.Today;
                    today = today.Add(timeSpan);
                    text = today.ToString((string)parameter);
                }
            }
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double days = 0;
            double hours = 0;
            double minutes = 0;
            double seconds = 0;

            var input = ((string)value).Split(':');
            // Text with more than four parts matches no case and yields TimeSpan.Zero; a part that
            // fails to parse stays zero.
            switch (input.Length)
            {
                case 1:
                    double.TryParse(input[0], out seconds);
                    break;
                case 2:
                    double.TryParse(input[0], out minutes);
                    double.TryParse(input[1], out seconds);
                    break;
                case 3:
                    double.TryParse(input[0], out hours);
                    double.TryParse(input[1], out minutes);
                    double.TryParse(input[2], out seconds);
                    break;
                case 4:
                    double.TryParse(input[0], out days);
                    double.TryParse(input[1], out hours);
                    double.TryParse(input[2], out minutes);
                    double.TryParse(input[3], out seconds);
                    break;
            }

            // Parts are not range-checked, so "90" gives 1 minute 30 seconds.
            var daysSpan = TimeSpan.FromDays(days);
            var hoursSpan = TimeSpan.FromHours(hours);
            var minutesSpan = TimeSpan.FromMinutes(minutes);
            var secondsSpan = TimeSpan.FromSeconds(seconds);
            return daysSpan + hoursSpan + minutesSpan + secondsSpan;
        }
    }
}
