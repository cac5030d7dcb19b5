using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace LaunchPad.Core.Maths
{
    /// <summary>
    /// A distance in metres, with the time sound takes to cover it.
    /// </summary>
    [TypeConverter(typeof(DistanceConverter))]
    public struct Distance : IEquatable<Distance>
    {
        /// <summary>
        /// Metres per second in air at about 20 °C.
        /// </summary>
        public const double SpeedOfSound = 343.0;

        public static readonly Distance Zero = new Distance();

        /// <summary>
        /// Settable so that XmlSerializer can read it back.
        /// </summary>
        [XmlAttribute]
        public double Meters { get; set; }

        /// <summary>
        /// For example, 686 m gives 2 seconds.
        /// </summary>
        [XmlIgnore]
        public double SoundSeconds
        {
            get { return Meters / SpeedOfSound; }
        }

        public static Distance FromMeters(double meters)
        {
            return new Distance { Meters = meters };
        }

        public bool Equals(Distance other)
        {
            return Meters == other.Meters;
        }

        public override bool Equals(object obj)
        {
            return obj is Distance && Equals((Distance)obj);
        }

        public override int GetHashCode()
        {
            return Meters.GetHashCode();
        }

        public static bool operator ==(Distance left, Distance right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Distance left, Distance right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return String.Format("{0} m", Meters);
        }
    }

    /// <summary>
    /// Reads a number of metres, with or without the " m" that Distance.ToString writes, and
    /// writes that form; a typed distance in a data grid goes through it.
    /// </summary>
    public class DistanceConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            text = text.Trim();
            if (text.EndsWith("m"))
            {
                text = text.Remove(text.Length - 1);
            }
            return Distance.FromMeters(Double.Parse(text, NumberStyles.Float, culture));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Distance)
            {
                return String.Format(culture, "{0} m", ((Distance)value).Meters);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
