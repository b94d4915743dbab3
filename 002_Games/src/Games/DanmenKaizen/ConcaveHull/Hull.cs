using System.Collections.Generic;
using System.Linq;

namespace Games.DanmenKaizen.ConcaveHull
{
    /// <summary>
    /// The convex hull of a set of nodes in their x-y plane, kept as its edges in hull_edges, in order
    /// around the hull. Reset clears it before the next set.
    /// </summary>
    public static class Hull
    {
        public static List<Line> hull_edges = new List<Line>();

        public static void Reset()
        {
            hull_edges.Clear();
        }

        public static void setConvHull(List<Node> nodes)
        {
            var sorted = nodes.OrderBy(n => n.x).ThenBy(n => n.y).ToList();
            if (sorted.Count < 2)
            {
                return;
            }
            // Andrew's monotone chain: the lower then the upper chain, each turning left only.
            var hull = new List<Node>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (var n in sorted)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], n) <= 0)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(n);
                }
                hull.RemoveAt(hull.Count - 1);
                sorted.Reverse();
            }
            for (int i = 0; i < hull.Count; i++)
            {
                hull_edges.Add(new Line(hull[i], hull[(i + 1) % hull.Count]));
            }
        }

        private static double Cross(Node o, Node a, Node b)
        {
            return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
        }
    }
}
