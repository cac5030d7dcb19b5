using System;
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
            Assert.False(track.TryAddEvent(TimeSpan.FromSeconds(12)));
            Assert.True(track.TryAddEvent(TimeSpan.FromSeconds(20)));
            Assert.True(track.TryAddEvent(TimeSpan.FromSeconds(5)));

            Assert.Equal(new[] { 5.0, 10, 20 }, track.Timeline.Select(e => e.Time.TotalSeconds));
            Assert.Equal(TimeSpan.FromSeconds(4), track.Timeline.Start);
            Assert.All(track.Timeline, e => Assert.Same(track, ((EffectTrackEvent)e).Effect));

            product.LeadIn = TimeSpan.FromSeconds(3);
            Assert.All(track.Timeline, e => Assert.Equal(TimeSpan.FromSeconds(3), e.LeadIn));

            var events = track.Timeline.Cast<EffectTrackEvent>().ToList();
            track.Timeline.Clear();
            Assert.Empty(track.Timeline);
            Assert.All(events, e => Assert.Null(e.Effect));
        }
    }
}
