/*
 * Tests Clustering.Cluster, which is given points, a selector for their position, a cluster count
 * and the most members any cluster may take.
 */
using System.Linq;
using System.Windows;
using LaunchPad.Core.Maths;
using Xunit;

namespace LaunchPad.Core.Tests
{
    public class ClusteringTests
    {
        [Fact]
        public void TwoGroupsOfPointsGiveTwoClustersWithTheirCentroids()
        {
            var points = new[] { new Point(9, 10), new Point(80, 78), new Point(11, 10), new Point(79, 80), new Point(10, 13), new Point(81, 82) };

            // Sorting by centroid X makes the order of the clusters fixed, so the low group is
            // index 0.
            var clusters = Clustering.Cluster(points, p => p, 2, 8).OrderBy(c => c.Centroid.X).ToList();

            Assert.Equal(2, clusters.Count);
            Assert.Equal(new[] { points[0], points[2], points[4] }, clusters[0].OrderBy(p => p.Y).ThenBy(p => p.X));
            // The mean of (9,10), (11,10) and (10,13) is (10,11), and the mean of (80,78), (79,80)
            // and (81,82) is (80,80).
            Assert.Equal(new Point(10, 11), clusters[0].Centroid);
            Assert.Equal(new Point(80, 80), clusters[1].Centroid);
            // A second run must give the same centroids, so the result does not depend on random
            // seeding.
            Assert.Equal(clusters.Select(c => c.Centroid), Clustering.Cluster(points, p => p, 2, 8).OrderBy(c => c.Centroid.X).Select(c => c.Centroid));
        }

        [Fact]
        public void NoClusterTakesMoreThanMostAndTheRestIsLeftOut()
        {
            // This builds a 3-wide by 4-tall grid of 12 points at x 50–52 and y 50–53, all close
            // together.
            var points = Enumerable.Range(0, 12).Select(i => new Point(50 + i % 3, 50 + i / 3)).ToList();

            var clusters = Clustering.Cluster(points, p => p, 2, 4).ToList();

            Assert.Equal(2, clusters.Count);
            Assert.All(clusters, c => Assert.Equal(4, c.Count()));
            // With two clusters capped at four members each, only 8 of the 12 points are placed,
            // and no point is placed twice.
            Assert.Equal(8, clusters.SelectMany(c => c).Distinct().Count());
        }
    }
}
