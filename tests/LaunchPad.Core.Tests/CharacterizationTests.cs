using System;
using LaunchPad.Core;
using LaunchPad.Core.Maths;
using Xunit;

namespace LaunchPad.Core.Tests
{
    public class CharacterizationTests
    {
        [Fact]
        public void TheAverageApexTakesOutTheTimeSoundTookAndNeverGoesBelowZero()
        {
            var product = new Product("Comet");
            var samples = product.Characterization.Samples;
            samples.Add(new ProductCharacterizationSample(DateTime.Now, TimeSpan.FromSeconds(3), Distance.FromMeters(343)));
            samples.Add(new ProductCharacterizationSample(DateTime.Now, TimeSpan.FromSeconds(6), Distance.FromMeters(686)));
            Assert.Equal(TimeSpan.FromSeconds(3), product.Characterization.AverageAdjustedApex);

            var tooFar = new ProductCharacterizationSample(DateTime.Now, TimeSpan.FromSeconds(0.5), Distance.FromMeters(343));
            Assert.Equal(TimeSpan.Zero, tooFar.AdjustedApex);
            samples.Add(tooFar);
            Assert.Equal(TimeSpan.FromSeconds(2), product.Characterization.AverageAdjustedApex);
        }
    }
}
