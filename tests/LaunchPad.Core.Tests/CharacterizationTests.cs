/*
 * Tests how a product's characterization turns launch samples into an average adjusted apex. Each
 * sample's apex loses the time sound took to cover the measured distance, and the result is
 * floored at zero. The assertions imply sound covers 343 m per second. The second test also
 * round-trips the samples through the XML helpers in ShowTests.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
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
            // Sound takes 1 s over 343 m and 2 s over 686 m, so the adjusted apexes are 3 − 1 = 2
            // s and 6 − 2 = 4 s, which average to 3 s.
            Assert.Equal(TimeSpan.FromSeconds(3), product.Characterization.AverageAdjustedApex);

            var tooFar = new ProductCharacterizationSample(DateTime.Now, TimeSpan.FromSeconds(0.5), Distance.FromMeters(343));
            // The apex is 0.5 s but sound needs 1 s, so the adjusted apex clamps to zero instead
            // of −0.5 s.
            Assert.Equal(TimeSpan.Zero, tooFar.AdjustedApex);
            samples.Add(tooFar);
            // The clamped zero still counts as a sample: (2 + 4 + 0) / 3 = 2 s.
            Assert.Equal(TimeSpan.FromSeconds(2), product.Characterization.AverageAdjustedApex);
        }

        [Fact]
        public void SavedSamplesKeepTheirApexAndATypedDistance()
        {
            var product = new Product("Comet");
            var typed = new ProductCharacterizationSample(DateTime.Now, TimeSpan.FromSeconds(3.5));
            // The distance is parsed from text by the type's converter, the same way a typed value
            // would be.
            typed.Distance = (Distance)TypeDescriptor.GetConverter(typeof(Distance)).ConvertFrom(null, CultureInfo.InvariantCulture, "171.5 m");
            product.Characterization.Samples.Add(typed);
            product.Characterization.Samples.Add(new ProductCharacterizationSample(DateTime.Now, TimeSpan.FromSeconds(4.2), Distance.FromMeters(686)));

            var loaded = ShowTests.Read<ProductCollection>(ShowTests.Write(new ProductCollection { product }));

            // 3.5 − 0.5 = 3.0 s and 4.2 − 2 = 2.2 s average to 2.6 s, so the apex and the parsed
            // distance both survived the XML round trip.
            Assert.Equal(TimeSpan.FromSeconds(2.6), loaded.Single().Characterization.AverageAdjustedApex);
        }
    }
}
