using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LaunchPad.Core.Maths
{
    /// <summary>
    /// The items of one cluster and their centroid.
    /// </summary>
    public class Cluster<T> : IEnumerable<T>
    {
        private readonly List<T> _items;

        internal Cluster(List<T> items, Point centroid)
        {
            _items = items;
            Centroid = centroid;
        }

        public Point Centroid { get; private set; }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class Clustering
    {
        private const int MaxIterations = 100;

        /// <summary>
        /// k-means over the item positions into at most count clusters of at most maxItems items
        /// each. Items that no cluster has room for are left out. The result depends only on the
        /// input and its order: the first centre is the first item, each further one the item
        /// farthest from the centres chosen so far.
        /// </summary>
        public static IEnumerable<Cluster<T>> Cluster<T>(IEnumerable<T> items, Func<T, Point> position, int count, int maxItems)
        {
            var list = items.ToList();
            var points = list.Select(position).ToList();
            if (points.Count == 0 || count <= 0 || maxItems <= 0)
                return Enumerable.Empty<Cluster<T>>();

            var centres = new List<Point> { points[0] };
            while (centres.Count < Math.Min(count, points.Count))
            {
                Point farthest = points.OrderByDescending(p => centres.Min(c => (p - c).LengthSquared)).First();
                centres.Add(farthest);
            }

            int[] assignment = null;
            for (int iteration = 0; iteration < MaxIterations; iteration++)
            {
                int[] next = Assign(points, centres, maxItems);
                if (assignment != null && next.SequenceEqual(assignment))
                    break;
                assignment = next;
                for (int c = 0; c < centres.Count; c++)
                {
                    var members = Enumerable.Range(0, points.Count).Where(i => assignment[i] == c).ToList();
                    if (members.Count > 0)
                        centres[c] = new Point(members.Average(i => points[i].X), members.Average(i => points[i].Y));
                }
            }

            return Enumerable.Range(0, centres.Count)
                .Select(c => Enumerable.Range(0, points.Count).Where(i => assignment[i] == c).ToList())
                .Where(members => members.Count > 0)
                .Select(members => new Cluster<T>(members.Select(i => list[i]).ToList(),
                    new Point(members.Average(i => points[i].X), members.Average(i => points[i].Y))))
                .ToList();
        }

        /// <summary>
        /// Gives each point the nearest centre that still has room, nearest pairs first; -1 for a
        /// point left out.
        /// </summary>
        private static int[] Assign(List<Point> points, List<Point> centres, int maxItems)
        {
            var assignment = Enumerable.Repeat(-1, points.Count).ToArray();
            var taken = new int[centres.Count];
            var pairs = from i in Enumerable.Range(0, points.Count)
                        from c in Enumerable.Range(0, centres.Count)
                        orderby (points[i] - centres[c]).LengthSquared, i, c
                        select new { Point = i, Centre = c };
            foreach (var pair in pairs)
            {
                if (assignment[pair.Point] == -1 && taken[pair.Centre] < maxItems)
                {
                    assignment[pair.Point] = pair.Centre;
                    taken[pair.Centre]++;
                }
            }
            return assignment;
        }
    }
}
