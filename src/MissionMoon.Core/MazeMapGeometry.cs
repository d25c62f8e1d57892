/*
 * Turns a SolidGrid into line segments for the map view and answers rectangle queries over them.
 * By default the constructor traces the outline of the solid cells, cancelling each edge that two
 * cells share and merging collinear axis-aligned pieces into maximal runs. In schematic mode it
 * instead takes the thinned wall centre lines from MazeWallSkeleton. Either way, the final Lines
 * list is bucketed into an 8-unit grid that Query reads. MapProjection is the separate
 * rotate-and-scale transform between labyrinth and screen coordinates, and Fit chooses its scale.
 */
using System;
using System.Collections.Generic;

namespace MissionMoon.Core
{
    public struct MapSegment
    {
        public V2 A, B;

        public MapSegment(V2 a, V2 b)
        {
            this.A = a;
            this.B = b;
        }
    }

    /// <summary>Similarity of the plane (scale + rotation + translation).</summary>
    public struct MapProjection
    {
        public V2 Center;
        public float Scale;
        public float Cos;
        /// <summary>
        /// Cos and Sin are computed once so that Project and Unproject do no trigonometry per
        /// point.
        /// </summary>
        public float Sin;

        public MapProjection(V2 center, float scale, float radians)
        {
            Center = center;
            Scale = scale;
            Cos = (float)Math.Cos(radians);
            Sin = (float)Math.Sin(radians);
        }

        public V2 Project(V2 point)
        {
            V2 d = point - Center;
            // Translates to Center, rotates counterclockwise, then scales: with Center (0,0),
            // Scale 2 and π/2 radians, (1,0) becomes (0,2).
            return new V2(d.X * Cos - d.Y * Sin, d.X * Sin + d.Y * Cos) * Scale;
        }

        /// <summary>Inverse mapping of finger coordinates back onto the labyrinth, keeping pen and camera looking in the same place.</summary>
        public V2 Unproject(V2 point)
        {
            V2 p = point / Scale;
            // Undoes Project step by step in reverse order, so Scale must be nonzero; with the
            // same projection, (0,2) returns to (1,0).
            return Center + new V2(p.X * Cos + p.Y * Sin, -p.X * Sin + p.Y * Cos);
        }

        /// <summary>Largest scale at which a rectangle of this orientation fits into the window.</summary>
        public static float Fit(V2 size, float width, float height, float radians)
        {
            float cos = Math.Abs((float)Math.Cos(radians)), sin = Math.Abs((float)Math.Sin(radians));
            // The rotated rectangle's bounding box is X·|cos|+Y·|sin| wide and X·|sin|+Y·|cos|
            // high, and the smaller window ratio wins. Size (10,20) in a 100×100 window gives 5
            // both at 0 and at π/2. The 0.001 floor keeps an empty size from dividing by zero.
            return Math.Min(width / Math.Max(0.001f, size.X * cos + size.Y * sin), height / Math.Max(0.001f, size.X * sin + size.Y * cos));
        }
    }

    /// <summary>
    /// Collinear unit edges are merged into maximal segments and indexed by grid buckets. This is what makes
    /// zooming and the palm-press pan work in real time on the phone: O(visible) instead of O(all walls).
    /// </summary>
    public sealed class MazeMapGeometry
    {
        public readonly List<MapSegment> Lines = new List<MapSegment>();
        public readonly V2 Min, Max;
        /// <summary>
        /// Side length of one spatial-index bucket, in grid units.
        /// </summary>
        private const float Bucket = 8f;
        private readonly Dictionary<Cell, List<int>> buckets = new Dictionary<Cell, List<int>>();
        /// <summary>
        /// For each segment, visited holds the stamp of the last Query that examined it; stamp
        /// counts the queries.
        /// </summary>
        private int[] visited;
        private int stamp;

        public MazeMapGeometry(SolidGrid grid, bool schematic = false)
        {
            Dictionary<EdgeKey, MapSegment> boundary = new Dictionary<EdgeKey, MapSegment>();
            // The bounds cover whole unit cells, from each cell's corner to corner + 1.
            float minimumX = float.PositiveInfinity, minimumY = minimumX, maximumX = float.NegativeInfinity, maximumY = maximumX;
            foreach (Cell cell in grid.Cells)
            {
                minimumX = Math.Min(minimumX, cell.X);
                minimumY = Math.Min(minimumY, cell.Y);
                maximumX = Math.Max(maximumX, cell.X + 1);
                maximumY = Math.Max(maximumY, cell.Y + 1);
                // Schematic mode needs only the bounds, so no polygon edges are collected.
                if (schematic) continue;
                V2[] p = grid.Polygon(cell.X, cell.Y);
                for (int i = 0; i < p.Length; i++)
                {
                    V2 a = p[i], b = p[(i + 1) % p.Length];
                    EdgeKey k = new EdgeKey(a, b);
                    // EdgeKey ignores direction, so two neighbours that walk their shared edge in
                    // opposite directions still cancel.
                    if (boundary.ContainsKey(k)) boundary.Remove(k); // shared edge: interior
                    else boundary.Add(k, new MapSegment(a, b));
                }
            }
            // An empty grid gets bounds of 0..1 instead of infinities.
            if (grid.Count == 0) { minimumX = minimumY = 0f; maximumX = maximumY = 1f; }
            Min = new V2(minimumX, minimumY);
            Max = new V2(maximumX, maximumY);

            SortedDictionary<long, List<MapSegment>> horizontals = new SortedDictionary<long, List<MapSegment>>(), verticals = new SortedDictionary<long, List<MapSegment>>();
            foreach (MapSegment e in boundary.Values)
            {
                // Edges are grouped by their constant coordinate rounded to a micrometre; edges
                // that are neither horizontal nor vertical are kept as they are, unmerged.
                if (Math.Abs(e.A.Y - e.B.Y) < 1e-6f) Group(horizontals, (long)Math.Round(e.A.Y * 1000000f), e);
                else if (Math.Abs(e.A.X - e.B.X) < 1e-6f) Group(verticals, (long)Math.Round(e.A.X * 1000000f), e);
                else Lines.Add(e);
            }
            Merge(horizontals, true);
            Merge(verticals, false);
            // In schematic mode the boundary is empty, so the outline steps added nothing and
            // Lines ends up holding only the skeleton.
            if (schematic) { Lines.Clear(); Lines.AddRange(MazeWallSkeleton.Build(grid)); }

            // Spatial index: each segment is registered in every bucket its bounding box touches.
            visited = new int[Lines.Count];
            for (int i = 0; i < Lines.Count; i++)
            {
                MapSegment s = Lines[i];
                for (int y = CellIndex(Math.Min(s.A.Y, s.B.Y)); y <= CellIndex(Math.Max(s.A.Y, s.B.Y)); y++)
                for (int x = CellIndex(Math.Min(s.A.X, s.B.X)); x <= CellIndex(Math.Max(s.A.X, s.B.X)); x++)
                {
                    Cell key = new Cell(x, y);
                    List<int> list;
                    if (!buckets.TryGetValue(key, out list)) { list = new List<int>(); buckets.Add(key, list); }
                    list.Add(i);
                }
            }
        }

        private static int CellIndex(float p)
        {
            // Uses floor rather than truncation so that negative coordinates land in the correct
            // bucket: -0.5 gives -1, 7.9 gives 0 and 8 gives 1.
            return (int)Math.Floor(p / Bucket);
        }

        private static void Group(SortedDictionary<long, List<MapSegment>> groups, long key, MapSegment line)
        {
            List<MapSegment> list;
            if (!groups.TryGetValue(key, out list)) { list = new List<MapSegment>(); groups.Add(key, list); }
            list.Add(line);
        }

        private void Merge(SortedDictionary<long, List<MapSegment>> groups, bool horizontal)
        {
            foreach (KeyValuePair<long, List<MapSegment>> entry in groups)
            {
                List<V2> intervals = new List<V2>();
                foreach (MapSegment s in entry.Value)
                {
                    float a = horizontal ? s.A.X : s.A.Y, b = horizontal ? s.B.X : s.B.Y;
                    intervals.Add(new V2(Math.Min(a, b), Math.Max(a, b)));
                }
                // Sorting by start lets one left-to-right pass join overlapping pieces.
                intervals.Sort(delegate(V2 x, V2 y) { return x.X.CompareTo(y.X); });
                // Group creates a list only when it adds an edge to it, so every group has an
                // intervals[0].
                float start = intervals[0].X, end = intervals[0].Y;
                // The loop runs one step past the end so the final run is emitted. An interval
                // that starts within 1e-5 of the current end extends the run, so [0,1], [1,2] and
                // [3,4] become [0,2] and [3,4].
                for (int i = 1; i <= intervals.Count; i++)
                {
                    if (i < intervals.Count && intervals[i].X <= end + 1e-5f) { end = Math.Max(end, intervals[i].Y); continue; }
                    // The fixed coordinate is recovered from the group key, so it is the
                    // micrometre-rounded value.
                    float c = entry.Key / 1000000f;
                    Lines.Add(horizontal ? new MapSegment(new V2(start, c), new V2(end, c)) : new MapSegment(new V2(c, start), new V2(c, end)));
                    if (i < intervals.Count) { start = intervals[i].X; end = intervals[i].Y; }
                }
            }
        }

        /// <summary>Segments intersecting the rectangle: nearby buckets, deduplicated with a stamp.</summary>
        public void Query(V2 min, V2 max, List<MapSegment> output)
        {
            // The caller's list is cleared first and then refilled, so it can be reused across
            // queries.
            output.Clear();
            // Before the counter would overflow, all marks are cleared and counting restarts, so
            // an old mark can never equal the new stamp.
            if (stamp == int.MaxValue) { Array.Clear(visited, 0, visited.Length); stamp = 0; }
            stamp++;
            for (int y = CellIndex(min.Y); y <= CellIndex(max.Y); y++)
            for (int x = CellIndex(min.X); x <= CellIndex(max.X); x++)
            {
                List<int> list;
                if (!buckets.TryGetValue(new Cell(x, y), out list)) continue;
                foreach (int i in list)
                {
                    // A segment registered in several buckets is examined only once per query.
                    if (visited[i] == stamp) continue;
                    visited[i] = stamp;
                    MapSegment s = Lines[i];
                    // Only bounding boxes are compared, so a slanted segment whose box overlaps
                    // the rectangle is returned even if the segment itself misses the rectangle.
                    if (Math.Max(s.A.X, s.B.X) < min.X || Math.Min(s.A.X, s.B.X) > max.X ||
                        Math.Max(s.A.Y, s.B.Y) < min.Y || Math.Min(s.A.Y, s.B.Y) > max.Y) continue;
                    output.Add(s);
                }
            }
        }

        /// <summary>Rounded to a micrometre: these are cell coordinates, no noise is added, the rounding only removes float jitter.</summary>
        private struct EdgeKey : IEquatable<EdgeKey>
        {
            private long ax, ay, bx, by;

            public EdgeKey(V2 a, V2 b)
            {
                ax = (long)Math.Round(a.X * 1000000f); ay = (long)Math.Round(a.Y * 1000000f);
                bx = (long)Math.Round(b.X * 1000000f); by = (long)Math.Round(b.Y * 1000000f);
                // The endpoints are ordered so that a→b and b→a produce the same key.
                if (ax > bx || (ax == bx && ay > by))
                {
                    long t = ax; ax = bx; bx = t; t = ay; ay = by; by = t;
                }
            }

            public bool Equals(EdgeKey k)
            {
                return ax == k.ax && ay == k.ay && bx == k.bx && by == k.by;
            }

            public override bool Equals(object o)
            {
                return o is EdgeKey && Equals((EdgeKey)o);
            }

            public override int GetHashCode()
            {
                return ax.GetHashCode() * 397 ^ ay.GetHashCode() * 97 ^ bx.GetHashCode() * 17 ^ by.GetHashCode();
            }
        }
    }

    // Thins the solid cells down to a one-cell-wide skeleton in two alternating sweeps,
    // then connects neighbouring skeleton cells into segments; isolated cells become short dashes.
    public static class MazeWallSkeleton
    {
        public static List<MapSegment> Build(SolidGrid grid)
        {
            List<MapSegment> lines = new List<MapSegment>();
            if (grid.Count == 0) { return lines; }
            int left = int.MaxValue, bottom = int.MaxValue, right = int.MinValue, top = int.MinValue;
            foreach (Cell c in grid.Cells) { left = Math.Min(left, c.X); bottom = Math.Min(bottom, c.Y); right = Math.Max(right, c.X); top = Math.Max(top, c.Y); }
            // The padded array leaves one empty cell on every side, so the eight neighbour lookups
            // below never leave the array and the border always reads as empty.
            int stride = right - left + 3, rows = top - bottom + 3;
            bool[] occupied = new bool[stride * rows];
            // Grid cell (X, Y) is stored at column X - left + 1 and row Y - bottom + 1.
            foreach (Cell c in grid.Cells) occupied[(c.Y - bottom + 1) * stride + (c.X - left + 1)] = true;
            List<int> pending = new List<int>();
            bool progressed;
            do
            {
                progressed = false;
                for (int sweep = 0; sweep < 2; sweep++)
                {
                    pending.Clear();
                    for (int y = 1; y < rows - 1; y++)
                    for (int x = 1; x < stride - 1; x++)
                    {
                        int i = y * stride + x;
                        if (!occupied[i]) continue;
                        bool n = occupied[i + stride], ne = occupied[i + stride + 1], e = occupied[i + 1], se = occupied[i - stride + 1];
                        bool s = occupied[i - stride], sw = occupied[i - stride - 1], w = occupied[i - 1], nw = occupied[i + stride - 1];
                        int count = (n?1:0) + (ne?1:0) + (e?1:0) + (se?1:0) + (s?1:0) + (sw?1:0) + (w?1:0) + (nw?1:0);
                        // Zhang–Suen thinning: a cell is removable only if it has 2 to 6 occupied
                        // neighbours and exactly one empty-to-occupied step around its ring, so
                        // line ends and single-cell bridges stay.
                        if (count < 2 || count > 6) continue;
                        int transitions = (!n && ne ? 1 : 0) + (!ne && e ? 1 : 0) + (!e && se ? 1 : 0) + (!se && s ? 1 : 0) +
                            (!s && sw ? 1 : 0) + (!sw && w ? 1 : 0) + (!w && nw ? 1 : 0) + (!nw && n ? 1 : 0);
                        if (transitions != 1) continue;
                        // Sweep 0 removes only cells whose east or south side is empty, or whose
                        // north and west sides are both empty. Sweep 1 is the mirror case, so
                        // alternating the two thins the shape evenly from both sides.
                        bool redundant = sweep == 0 ? (n && e && s) || (e && s && w) : (n && e && w) || (n && s && w);
                        if (!redundant) pending.Add(i);
                    }
                    // Removals are applied after the scan, so every cell in a sweep is judged
                    // against the same snapshot.
                    for (int k = 0; k < pending.Count; k++) occupied[pending[k]] = false;
                    if (pending.Count > 0) progressed = true;
                }
            }
            while (progressed);
            for (int y = 1; y < rows - 1; y++)
            for (int x = 1; x < stride - 1; x++)
            {
                int i = y * stride + x;
                if (!occupied[i]) continue;
                // Centre of the grid cell at this index, in world units.
                V2 p = new V2(left + x - 0.5f, bottom + y - 0.5f);
                bool drawn = false;
                for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++)
                {
                    if (dx == 0 && dy == 0) continue;
                    if (!occupied[i + dy * stride + dx]) continue;
                    // A diagonal link is skipped when either cell beside it is occupied, because
                    // two orthogonal links already join those cells.
                    if (dx != 0 && dy != 0 && (occupied[i + dx] || occupied[i + dy * stride])) continue;
                    drawn = true;
                    // Each link is emitted only from the lower or left cell, so every pair of
                    // neighbours yields one segment; drawn is set for the other direction too, so
                    // linked cells get no dash.
                    if (dy > 0 || (dy == 0 && dx > 0)) lines.Add(new MapSegment(p, p + new V2(dx, dy)));
                }
                // A cell with no linked neighbour becomes a horizontal dash 0.6 units wide.
                if (!drawn) lines.Add(new MapSegment(p - new V2(0.3f, 0f), p + new V2(0.3f, 0f)));
            }
            return lines;
        }
    }
}
