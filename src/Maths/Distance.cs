using System;
using System.Xml.Serialization;

namespace LaunchPad.Core.Maths
{
    /// <summary>
    /// A distance in metres, with the time sound takes to cover it.
    /// </summary>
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
}
