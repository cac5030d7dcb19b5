using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace LaunchPad.Core
{
    /// <summary>
    /// The events of a track, kept in time order as they are added.
    /// </summary>
    public class TrackTimeline : ObservableCollection<TrackEvent>
    {
        /// <summary>
        /// The earliest event's Start, or zero when there are no events.
        /// </summary>
        public TimeSpan Start
        {
            get { return Count == 0 ? TimeSpan.Zero : this.Min(e => e.Start); }
        }

        /// <summary>
        /// Adds the event unless it intersects an event already on the timeline.
        /// </summary>
        public bool TryAddEvent(TrackEvent e)
        {
            if (this.Any(other => other.Intersects(e)))
            {
                return false;
            }

            Add(e);
            return true;
        }

        protected override void InsertItem(int index, TrackEvent item)
        {
            // Added items go before the first event with a later time, whatever index is asked for.
            int sorted = 0;
            while (sorted < Count && this[sorted].Time <= item.Time)
            {
                sorted++;
            }

            base.InsertItem(sorted, item);
        }

        /// <summary>
        /// A clear is reported as the removal of each event, since a Reset carries no OldItems and
        /// listeners would not see the events go.
        /// </summary>
        protected override void ClearItems()
        {
            while (Count > 0)
            {
                RemoveAt(Count - 1);
            }
        }
    }
}
