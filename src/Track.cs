namespace LaunchPad.Core {
    using System;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Windows.Controls;

    /// <summary>
    /// Track is an abstract base class for the different types
    /// of tracks contained in a timeline.
    /// </summary>
    public abstract class Track : INotifyPropertyChanged, IComparable {

        #region Constructor
        /// <summary>
        /// Every track starts with an empty timeline, so Timeline is non-null unless it is set to
        /// null.
        /// </summary>
        protected Track() {
            Timeline = new TrackTimeline();
        }
        #endregion

        #region Serialized Properties

        private TrackTimeline _timeline;
        /// <summary>
        /// Gets/sets the sorted timeline containing track events.
        /// </summary>
        [XmlArrayItem(typeof(EffectTrackEvent))]
        [XmlArrayItem(typeof(TrackEvent))]
        public TrackTimeline Timeline {
            get {
                return _timeline;
            }
            set {
                if(_timeline != value) {
                    _timeline = value;
                    OnPropertyChanged("Timeline");
                }
            }
        }
        #endregion

        #region Stateful Properties

        private bool _selected;
        /// <summary>
        /// Gets/sets a value indicating whether 
        /// this <see cref="Track"/> is currently selected.
        /// </summary>
        [XmlIgnore]
        public bool IsSelected {
            get {
                return _selected;
            }
            set {
                if(_selected != value) {
                    _selected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        #endregion

        #region Non-Serialized Properties

        private Field _field;
        /// <summary>
        /// Gets/sets the parent field for this track.
        /// </summary>
        [XmlIgnore]
        public Field Field {
            get {
                return _field;
            }
            set {
                if(_field != value) {
                    _field = value;
                    OnPropertyChanged("Field");
                }
            }
        }
        #endregion

        #region Timeline Mutators

        /// <summary>
        /// Tries to add the specified event to this <see cref="Track"/>.
        /// </summary>
        public bool TryAddEvent(TrackEvent e) {
            // The timeline decides whether the event is accepted. A false result means it was not
            // added.
            return Timeline.TryAddEvent(e);
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string property) {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region IComparable

        public int CompareTo(object obj) {
            // obj must be a non-null Track. The cast or the Timeline access throws otherwise.
            var track = (Track)obj;
            // TimeTracks are ordered after all other tracks.
            if((track is TimeTrack) != (this is TimeTrack)) {
                return (this is TimeTrack) ? 1 : -1;
            }
            // Otherwise tracks are ordered by the start of their timelines, earliest first.
            return Timeline.Start.CompareTo(track.Timeline.Start);
        }
        #endregion

    }
}
