/*
 * Tests effect timelines: overlap refusal, ordering, lead-in following the product, start clamping
 * and track sorting.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using LaunchPad.Core;
using Xunit;

namespace LaunchPad.Core.Tests
{
    public class TimelineTests
    {
        [Fact]
        public void EventsAreRefusedWhereTheyOverlapKeptInOrderAndFollowTheProduct()
        {
            var product = new Product("Comet") { LeadIn = TimeSpan.FromSeconds(1), LeadOut = TimeSpan.FromSeconds(2) };
            var track = new EffectTrack(product);

            Assert.True(track.TryAddEvent(TimeSpan.FromSeconds(10)));
            // With a 1 s lead-in and 2 s lead-out, the 10 s event spans 9–12 s, and an event at 12
            // s would span 11–14 s, so it is refused.
            Assert.False(track.TryAddEvent(TimeSpan.FromSeconds(12)));
            Assert.True(track.TryAddEvent(TimeSpan.FromSeconds(20)));
            Assert.True(track.TryAddEvent(TimeSpan.FromSeconds(5)));

            Assert.Equal(new[] { 5.0, 10, 20 }, track.Timeline.Select(e => e.Time.TotalSeconds));
            // The timeline starts at the earliest event minus its lead-in: 5 − 1 = 4 s.
            Assert.Equal(TimeSpan.FromSeconds(4), track.Timeline.Start);
            Assert.All(track.Timeline, e => Assert.Same(track, ((EffectTrackEvent)e).Effect));

            product.LeadIn = TimeSpan.FromSeconds(3);
            Assert.All(track.Timeline, e => Assert.Equal(TimeSpan.FromSeconds(3), e.LeadIn));
            track.Product = null;
            // Clearing the product keeps the last lead-in the events had.
            Assert.All(track.Timeline, e => Assert.Equal(TimeSpan.FromSeconds(3), e.LeadIn));

            var events = track.Timeline.Cast<EffectTrackEvent>().ToList();
            track.Timeline.Clear();
            Assert.Empty(track.Timeline);
            // Clearing the timeline detaches each event from its track.
            Assert.All(events, e => Assert.Null(e.Effect));
        }

        [Fact]
        public void NoEventStartsBeforeTheShow()
        {
            // An event at 1 s with a 2 s lead-in would start at −1 s, so Start clamps it to zero.
            Assert.Equal(TimeSpan.Zero, new TrackEvent(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), TimeSpan.Zero).Start);

            var track = new EffectTrack(new Product("Comet") { LeadIn = TimeSpan.FromSeconds(1) });
            track.AddEvent(TimeSpan.FromSeconds(0.5));
            // 0.5 s minus a 1 s lead-in is also clamped to zero.
            Assert.Equal(TimeSpan.Zero, track.Timeline.Single().Start);
        }

        [Fact]
        public void SortingOrdersTracksByStartAndPutsTimeTracksLast()
        {
            var product = new Product("Comet");
            EffectTrack late = product.CreateEffect(), early = product.CreateEffect();
            late.AddEvent(TimeSpan.FromSeconds(20));
            early.AddEvent(TimeSpan.FromSeconds(5));
            TimeTrack first = new TimeTrack(), second = new TimeTrack();
            var tracks = new ObservableCollection<Track> { first, late, second, early };

            tracks.BubbleSort();

            // Effect tracks sort by start, 5 s before 20 s, and time tracks go last in their
            // previous order.
            Assert.Equal(new Track[] { early, late, first, second }, tracks);
        }
    }
}
