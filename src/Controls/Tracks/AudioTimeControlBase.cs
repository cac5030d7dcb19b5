/*
 * A base control that links a playing audio track to horizontal pixel offsets through one shared
 * time-to-position converter. The track and zoom factor are inheriting dependency properties.
 * Their change callbacks push the new value into the converter first and then call virtual hooks
 * that subclasses override. Position updates from the track are queued on the control's dispatcher
 * and re-raised as PositionChanged, carrying both the time and the pixel offset. Cue helper drags
 * are reported as three bubbling routed events: begin, move and end.
 */
using System;
using FMOD;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LaunchPad.Core.Controls.Tracks
{
    public class AudioTimeControlBase : UserControl
    {
        #region constructors
        public AudioTimeControlBase()
        {
            // Starts at the default zoom, since OnZoomFactorChanged runs only when it changes.
            TimePositionConverter = new TimePositionConverter(null, ZoomFactor);
        }

        #endregion

        #region properties

        /// <summary>
        /// One instance serves both conversion helpers, and the track and zoom callbacks update it
        /// in place rather than replacing it.
        /// </summary>
        protected TimePositionConverter TimePositionConverter { get; set; }

        public AudioTrack AudioTrack
        {
            // This is backed by an attached property that inherits, so a track set on an ancestor
            // element reaches this control and any nested ones without explicit bindings.
            get { return (AudioTrack)GetValue(TrackProperty); }
            set { SetValue(TrackProperty, value); }
        }

        public bool IsAudioLoaded
        {
            get { return AudioTrack != null; }
        }

        public TimeSpan PlaybackPosition
        {
            get { return AudioTrack.Position; }
            set
            {
                // Writes outside [0, Length) are dropped silently, so seeking to the end has no
                // effect; zero rewinds to the start.
                if (IsAudioLoaded && value < AudioTrack.Length && value >= TimeSpan.Zero)
                {
                    AudioTrack.Position = value;
                }
            }
        }

        public double ZoomFactor
        {
            // The value is inherited like the track and defaults to 2.0. The converter receives
            // each change through OnZoomFactorChanged.
            get { return (double)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        public TimeSpan Length
        {
            get
            {
                // With no track, Length is zero, so AudioWidth is zero as well.
                if (AudioTrack == null)
                {
                    return TimeSpan.Zero;
                }

                return AudioTrack.Length;
            }
        }

        public double AudioWidth
        {
            // This is the pixel width of the whole track at the current zoom. For example, if the
            // track reports 441,000 samples for its length, then at zoom 2.0 and base scale 0.0001
            // the width is 441000 × 2.0 × 0.0001 = 88.2.
            get { return ConvertFromTime(Length); }
        }

        #endregion

        #region events

        /// <summary>
        /// The three drag events bubble from the raising control up through its ancestors, so a
        /// single container handler can follow drags from any child.
        /// </summary>
        public static readonly RoutedEvent BeginCueHelperMoveEvent =
            EventManager.RegisterRoutedEvent("BeginCueHelperMove", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AudioTimeControlBase));

        public static readonly RoutedEvent CueHelperMoveEvent =
            EventManager.RegisterRoutedEvent("CueHelperMove", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AudioTimeControlBase));

        public static readonly RoutedEvent EndCueHelperMoveEvent =
            EventManager.RegisterRoutedEvent("EndCueHelperMove", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AudioTimeControlBase));

        /// <summary>
        /// This is a plain CLR event, not a routed one, and it is raised on the control's
        /// dispatcher by TrackPositionChanged.
        /// </summary>
        public event EventHandler<PlaybackPositionEventArgs> PositionChanged;

        public event RoutedEventHandler BeginCueHelperMove
        {
            add { AddHandler(BeginCueHelperMoveEvent, value); }
            remove { RemoveHandler(BeginCueHelperMoveEvent, value); }
        }

        public event RoutedEventHandler CueHelperMove
        {
            add { AddHandler(CueHelperMoveEvent, value); }
            remove { RemoveHandler(CueHelperMoveEvent, value); }
        }

        public event RoutedEventHandler EndCueHelperMove
        {
            add { AddHandler(EndCueHelperMoveEvent, value); }
            remove { RemoveHandler(EndCueHelperMoveEvent, value); }
        }

        protected virtual void OnBeginCueHelperMove()
        {
            var e = new RoutedEventArgs(AudioTimeControlBase.BeginCueHelperMoveEvent);
            RaiseEvent(e);
        }

        /// <summary>
        /// Only the move event carries a time, so handlers must cast to
        /// CueHelperMoveRoutedEventArgs to read Position. The begin and end events use plain
        /// RoutedEventArgs.
        /// </summary>
        protected virtual void OnCueHelperMove(TimeSpan position)
        {
            var e = new CueHelperMoveRoutedEventArgs(AudioTimeControlBase.CueHelperMoveEvent, position);
            RaiseEvent(e);
        }

        protected virtual void OnEndCueHelperMove()
        {
            var e = new RoutedEventArgs(AudioTimeControlBase.EndCueHelperMoveEvent);
            RaiseEvent(e);
        }

        #endregion

        #region event handlers

        public static readonly DependencyProperty TrackProperty =
            DependencyProperty.RegisterAttached(
                "AudioTrack",
                typeof(AudioTrack),
                typeof(AudioTimeControlBase),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnTrackChanged));

        /// <summary>
        /// A null new track leaves the converter pointing at the old track, and subclasses get no
        /// OnTrackChanged call for it. The old track no longer raises position updates here.
        /// </summary>
        private static void OnTrackChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by every instance, so the instance is recovered
            // from the sender.
            var ctl = sender as AudioTimeControlBase;
            if (ctl != null)
            {
                var oldTrack = (AudioTrack)e.OldValue;
                if (oldTrack != null)
                {
                    // Unsubscribing stops a replaced track from forwarding its updates and from
                    // keeping this control reachable through its event list.
                    oldTrack.PositionChanged -= ctl.TrackPositionChanged;
                }

                var track = (AudioTrack)e.NewValue;
                if (track != null)
                {
                    // The converter gets the new track before the subclass hook runs, so
                    // conversions inside an override already use it.
                    ctl.TimePositionConverter.Track = track;
                    ctl.OnTrackChanged(e);
                    // Subscribing last means the hook finishes before this control forwards any
                    // position update from the new track.
                    track.PositionChanged += ctl.TrackPositionChanged;
                }
            }
        }

        void TrackPositionChanged(object sender, EventArgs e)
        {
            if (PositionChanged != null)
            {
                // Queuing at Normal priority makes PositionChanged handlers run on the control's
                // thread, whichever thread the track raised on. The outer check only avoids
                // queuing when nobody is listening.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // Checked again inside the queued action because the track can be cleared,
                    // and the last handler removed, between queuing and running.
                    if (AudioTrack != null && PositionChanged != null)
                    {
                        // The position is read when the queued action runs, not when it was
                        // queued. The time and pixel values therefore agree with each other but
                        // may be later than the update that triggered them.
                        PositionChanged(this, new PlaybackPositionEventArgs(AudioTrack.Position, TimePositionConverter.GetPosition(AudioTrack.Position)));
                    }
                }));
            }
        }

        protected virtual void OnTrackChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.RegisterAttached(
                "ZoomFactor",
                typeof(double),
                typeof(AudioTimeControlBase),
                new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.Inherits, OnZoomFactorChanged));
        private static void OnZoomFactorChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var ctl = sender as AudioTimeControlBase;
            if (ctl != null)
            {
                // The converter's zoom is updated before the hook runs, so AudioWidth and the
                // conversion helpers return values for the new zoom inside overrides.
                ctl.TimePositionConverter.ZoomFactor = (double)e.NewValue;
                ctl.OnZoomFactorChanged(e);
            }
        }

        protected virtual void OnZoomFactorChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region methods

        /// <summary>
        /// This maps a pixel offset back to track time. It returns zero when there is no converter,
        /// and the converter itself returns zero when it has no track.
        /// </summary>
        protected TimeSpan ConvertFromPosition(double position)
        {
            if (TimePositionConverter == null)
            {
                return TimeSpan.Zero;
            }

            return TimePositionConverter.GetTime(position);
        }

        /// <summary>
        /// This is the inverse of ConvertFromPosition, and it gives 0.0 when there is no converter
        /// or no track.
        /// </summary>
        protected double ConvertFromTime(TimeSpan time)
        {
            if (TimePositionConverter == null)
            {
                return 0.0;
            }

            return TimePositionConverter.GetPosition(time);
        }

        #endregion
    }

    /// <summary>
    /// Time is the track position, and Position is that same time expressed in pixels at the zoom
    /// in effect when the event was built.
    /// </summary>
    public class PlaybackPositionEventArgs : EventArgs
    {
        public PlaybackPositionEventArgs(TimeSpan time, double position)
        {
            Time = time;
            Position = position;
        }

        public TimeSpan Time { get; set; }

        public double Position { get; set; }
    }

    public class CueHelperMoveRoutedEventArgs : RoutedEventArgs
    {
        public CueHelperMoveRoutedEventArgs(RoutedEvent routedEvent, TimeSpan position)
            : base(routedEvent)
        {
            Position = position;
        }

        public TimeSpan Position { get; set; }
    }
}
