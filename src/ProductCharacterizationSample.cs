/*
 * Records one timing sample (when it was taken, the apex time and the distance) and derives an
 * apex corrected for sound travel. Every setter raises a notification only when the value actually
 * changes. Apex and Distance also raise AdjustedApex, since it is computed from both.
 */
namespace LaunchPad.Core {
    using System;
    using System.ComponentModel;
    using System.Xml;
    using System.Xml.Serialization;
    using LaunchPad.Core.Maths;

    public class ProductCharacterizationSample : INotifyPropertyChanged {
        #region Data Members
        private DateTime _recordedOn;
        private TimeSpan _apex;
        private Distance _distance;
        #endregion

        /// <summary>
        /// The parameterless constructor, which XmlSerializer needs, stamps the current time; the
        /// chain fills the apex with zero and the distance with Distance.Zero.
        /// </summary>
        public ProductCharacterizationSample()
            : this(DateTime.Now) {
        }

        public ProductCharacterizationSample(DateTime recordedOn)
            : this(recordedOn, TimeSpan.Zero) {
        }

        public ProductCharacterizationSample(DateTime recordedOn, TimeSpan apex)
            : this(recordedOn, apex, Distance.Zero) {
        }

        public ProductCharacterizationSample(DateTime recordedOn, TimeSpan apex, 
            Distance distance) {
            RecordedOn = recordedOn;
            Apex = apex;
            Distance = distance;
        }

        public DateTime RecordedOn {
            get {
                return _recordedOn;
            }
            set {
                // The equality guard stops repeated assignments of the same value from firing
                // notifications.
                if(_recordedOn != value) {
                    _recordedOn = value;
                    OnPropertyChanged("RecordedOn");
                }
            }
        }

        /// <summary>
        /// XmlSerializer writes a TimeSpan empty, so ApexXml carries it as an xs:duration string.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Apex {
            get {
                return _apex;
            }
            set {
                if(_apex != value) {
                    _apex = value;
                    OnPropertyChanged("Apex");
                    OnPropertyChanged("AdjustedApex");
                }
            }
        }

        [XmlAttribute("Apex", DataType = "duration")]
        public string ApexXml {
            get {
                // Written as an xs:duration string; for example, 1.5 seconds becomes PT1.5S.
                return XmlConvert.ToString(Apex);
            }
            set {
                // Parsing through Apex means a loaded value raises the same notifications; a
                // malformed string makes XmlConvert throw.
                Apex = XmlConvert.ToTimeSpan(value);
            }
        }

        public Distance Distance {
            get {
                return _distance;
            }
            set {
                if(_distance != value) {
                    _distance = value;
                    OnPropertyChanged("Distance");
                    OnPropertyChanged("AdjustedApex");
                }
            }
        }

        public TimeSpan AdjustedApex {
            get {
                // Subtracts the time sound needs to cover Distance. Example: an apex of 2 s with
                // SoundSeconds 0.5 gives 1.5 s, while an apex of 0.3 s gives a negative span,
                // which is clamped to zero below.
                var soundTime = Apex - TimeSpan.FromSeconds(Distance.SoundSeconds);
                if(soundTime < TimeSpan.Zero) {
                    return TimeSpan.Zero;
                }
                return soundTime;
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string property) {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

    }
}
