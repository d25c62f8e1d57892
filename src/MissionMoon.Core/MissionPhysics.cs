/*
 * Provides collision geometry for a body moving over a tile grid. SolidGrid stores solid cells,
 * rounded cells with polygon outlines and an optional PlayArea, and answers whether a circle at a
 * position overlaps anything. GridSweep casts either a circle or a wide box with bevelled top
 * corners along a move, querying the grid through Has, HasFull, IsRounded and Polygon. It returns
 * the earliest contact fraction and normal; its flat overlap and fit helpers test the same box
 * shape. JumpReach runs RabbitPhysics over a flat floor built as a SolidGrid to measure how high
 * and how far one run goes before the body is grounded again.
 */
using System;
using System.Collections.Generic;
namespace MissionMoon.Core {
    public sealed class PlayArea {
        public readonly int MinX, MinY, Width, Height;
        public PlayArea(int minX, int minY, int width, int height) {
            if (width <= 0 || height <= 0) throw new ArgumentOutOfRangeException("width", "Play area must have positive dimensions.");
            MinX = minX; MinY = minY; Width = width; Height = height;
        }
        /// <summary>
        /// The area is half-open: the minimum edges are inside, while MinX + Width and MinY +
        /// Height are not.
        /// </summary>
        public bool Contains(int x, int y) { return x >= MinX && y >= MinY && x < MinX + Width && y < MinY + Height; }
        public bool Contains(V2 p) { return p.X >= MinX && p.Y >= MinY && p.X < MinX + Width && p.Y < MinY + Height; }
    }
    /// <summary>Solid tile set used by the movement solver.</summary>
    public sealed class SolidGrid {
        private readonly HashSet<Cell> cells;
        private readonly List<RoundedCell> roundedCells = new List<RoundedCell>();
        private readonly Dictionary<Cell, V2[]> rounded = new Dictionary<Cell, V2[]>();
        public readonly PlayArea Area;
        /// <summary>Bit mask of playable empty neighbours: up 1, right 2, down 4, left 8.</summary>
        public int Mask(int x, int y) {
            // Example: playable empty tiles only above and to the left give 1 | 8 = 9.
            return (IsPlayableEmpty(x, y + 1) ? 1 : 0) | (IsPlayableEmpty(x + 1, y) ? 2 : 0) |
                (IsPlayableEmpty(x, y - 1) ? 4 : 0) | (IsPlayableEmpty(x - 1, y) ? 8 : 0);
        }
        public IEnumerable<RoundedCell> RoundedCells { get { return roundedCells; } }
        public IEnumerable<Cell> Cells { get { return cells; } }
        public int Count { get { return cells.Count; } }
        public SolidGrid(IEnumerable<Cell> source, PlayArea area = null, IEnumerable<RoundedCell> corners = null) {
            // Duplicate source cells collapse in the set. Each rounded corner cell is also added
            // as solid, and a corner cell given twice makes Dictionary.Add throw
            // ArgumentException.
            cells = new HashSet<Cell>(source); Area = area;
            if (corners != null) foreach (var corner in corners) {
                    cells.Add(corner.Cell); roundedCells.Add(corner); rounded.Add(corner.Cell, corner.Polygon());
                }
        }
        public bool Has(int x, int y) { return cells.Contains(new Cell(x, y)); }
        /// <summary>
        /// True only for square solid tiles; GridSweep uses it to skip faces shared with a
        /// neighbouring full tile.
        /// </summary>
        public bool HasFull(int x, int y) { return Has(x, y) && !rounded.ContainsKey(new Cell(x, y)); }
        public bool IsRounded(int x, int y) { return rounded.ContainsKey(new Cell(x, y)); }
        public V2[] Polygon(int x, int y) {
            V2[] points;
            // A square tile defaults to the unit square, listed clockwise from the top-left with y
            // up. With that winding, the left-hand edge normals used by GridSweep.Polygon point
            // outward.
            return rounded.TryGetValue(new Cell(x, y), out points) ? points : new[] { new V2(x, y + 1), new V2(x + 1, y + 1), new V2(x + 1, y), new V2(x, y) };
        }
        public bool IsPlayable(V2 p) { return Area == null || Area.Contains(p); }
        /// <summary>
        /// A tile is playable and empty when it is not solid and lies inside the area, or when
        /// there is no area at all.
        /// </summary>
        public bool IsPlayableEmpty(int x, int y) { return !Has(x, y) && (Area == null || Area.Contains(x, y)); }
        public bool Overlaps(V2 position, float radius, float tolerance = 0.0001f) {
            // The radius is shrunk by tolerance, so a circle that exactly touches a tile is not
            // reported as overlapping it.
            var r = Math.Max(0, radius - tolerance);
            // Only tiles under the circle's bounding box can overlap, hence the floored bounds.
            var minY = (int)Math.Floor(position.Y - r);
            var maxY = (int)Math.Floor(position.Y + r);
            var minX = (int)Math.Floor(position.X - r);
            var maxX = (int)Math.Floor(position.X + r);
            for (var y = minY; y <= maxY; y++)
                for (var x = minX; x <= maxX; x++) if (Has(x, y)) {
                        V2[] points;
                        if (rounded.TryGetValue(new Cell(x, y), out points)) {
                            var inside = false;
                            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++) {
                                var a = points[j]; var b = points[i]; var edge = b - a;
                                // Finds the closest point on segment a-b to position by clamping
                                // the projection parameter to 0..1.
                                var along = a + edge * Scalar.Clamp(V2.Dot(position - a, edge) / edge.SqrMagnitude, 0, 1);
                                if ((position - along).SqrMagnitude < r * r) return true;
                                // Even-odd ray cast to the right. An edge whose endpoints share a
                                // Y value never passes the first test, so the division never sees
                                // a zero denominator.
                                if ((a.Y > position.Y) != (b.Y > position.Y) && position.X < (b.X - a.X) * (position.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
                            }
                            // Catches a circle whose centre lies inside the outline but farther
                            // than r from every edge.
                            if (inside) return true;
                        } else {
                            // For square tiles, clamping the position to the tile box gives the
                            // closest point.
                            var closest = new V2(Scalar.Clamp(position.X, x, x + 1), Scalar.Clamp(position.Y, y, y + 1));
                            if ((position - closest).SqrMagnitude < r * r) return true;
                        }
                    }
            return false;
        }
    }
    /// <summary>
    /// Continuous circle sweep against integer AABB tiles. For each face-contact
    /// branch, the face is expanded by the radius and reduced to one point, giving
    /// exact axis intervals and exact endpoint/cylinder cases. This file deliberately
    /// does not call UnityEngine.
    /// </summary>
    public static class GridSweep {
        /// <summary>
        /// Returns the earliest contact of a circle of the given radius moving from start by delta,
        /// as a fraction of delta plus a contact normal. Candidates from all nearby tiles compete
        /// through hit.
        /// </summary>
        public static SweepHit Cast(SolidGrid grid, V2 start, V2 delta, float radius) {
            // Fraction 1 with Found unset means the whole move is clear; a move shorter than 1e-6
            // returns that result immediately.
            var hit = new SweepHit { Fraction = 1 };
            if (delta.SqrMagnitude < 1e-12f) return hit;
            var end = start + delta;
            // The tile range covers the swept circle's bounding box plus one tile in each
            // direction.
            var minTileY = (int)Math.Floor(Math.Min(start.Y, end.Y) - radius) - 1;
            var maxTileY = (int)Math.Floor(Math.Max(start.Y, end.Y) + radius) + 1;
            var minTileX = (int)Math.Floor(Math.Min(start.X, end.X) - radius) - 1;
            var maxTileX = (int)Math.Floor(Math.Max(start.X, end.X) + radius) + 1;
            for (var y = minTileY; y <= maxTileY; y++)
                for (var x = minTileX; x <= maxTileX; x++)
                    if (grid.Has(x, y)) {
                        if (grid.IsRounded(x, y)) { Polygon(start, delta, grid.Polygon(x, y), radius, ref hit); continue; }
                        // A face is skipped when the tile across it is a full square, so only
                        // exposed faces block; faces that border rounded cells stay active.
                        if (!grid.HasFull(x, y + 1)) Face(start, delta, new V2(x, y + 1), new V2(0, 1), radius, true, x, ref hit);
                        if (!grid.HasFull(x + 1, y)) Face(start, delta, new V2(x + 1, y), new V2(1, 0), radius, false, y, ref hit);
                        if (!grid.HasFull(x, y - 1)) Face(start, delta, new V2(x, y), new V2(0, -1), radius, true, x, ref hit);
                        if (!grid.HasFull(x - 1, y)) Face(start, delta, new V2(x, y), new V2(-1, 0), radius, false, y, ref hit);
                        // Corners are always tried; Corner itself keeps only the contacts in the
                        // outward diagonal quadrant given by sx and sy.
                        Corner(start, delta, new V2(x, y), -1, -1, radius, ref hit);
                        Corner(start, delta, new V2(x + 1, y), 1, -1, radius, ref hit);
                        Corner(start, delta, new V2(x + 1, y + 1), 1, 1, radius, ref hit);
                        Corner(start, delta, new V2(x, y + 1), -1, 1, radius, ref hit);
                    }
            return hit;
        }
        /// <summary>Wide horizontal hitbox with exact AABB slabs and bevelled upper corners.</summary>
        public static SweepHit CastFlat(SolidGrid grid, V2 start, V2 delta, float radius, float sidePadding = 0) {
            var hit = new SweepHit { Fraction = 1 };
            if (delta.SqrMagnitude < 1e-12f) return hit;
            // The box's half width is radius plus padding, and its half height is radius.
            var side = radius + Math.Max(0, sidePadding);
            var end = start + delta;
            var minTileY = (int)Math.Floor(Math.Min(start.Y, end.Y) - radius) - 1;
            var maxTileY = (int)Math.Floor(Math.Max(start.Y, end.Y) + radius) + 1;
            var minTileX = (int)Math.Floor(Math.Min(start.X, end.X) - side) - 1;
            var maxTileX = (int)Math.Floor(Math.Max(start.X, end.X) + side) + 1;
            for (var y = minTileY; y <= maxTileY; y++)
                for (var x = minTileX; x <= maxTileX; x++)
                    if (grid.Has(x, y)) {
                        // Rounded cells still use the circle sweep with radius, not the wide box.
                        if (grid.IsRounded(x, y)) Polygon(start, delta, grid.Polygon(x, y), radius, ref hit);
                        else FlatBox(start, delta, x, y, radius, side, ref hit);
                    }
            return hit;
        }

        /// <summary>Closed-form contact test for the flat hitbox.</summary>
        public static bool OverlapsFlat(SolidGrid grid, V2 position, float radius, float sidePadding = 0) {
            const float contactTolerance = 0.0001f;
            // Uses the same shrink as Overlaps, so resting contact does not count as overlap.
            var r = Math.Max(0, radius - contactTolerance);
            var side = r + Math.Max(0, sidePadding);
            var minY = (int)Math.Floor(position.Y - r);
            var maxY = (int)Math.Floor(position.Y + r);
            var minX = (int)Math.Floor(position.X - side);
            var maxX = (int)Math.Floor(position.X + side);
            for (var y = minY; y <= maxY; y++)
                for (var x = minX; x <= maxX; x++) if (grid.Has(x, y)) {
                        if (grid.IsRounded(x, y)) {
                            // Rounded tiles are tested with a circle of the original radius
                            // through SolidGrid.Overlaps, matching how CastFlat treats them.
                            if (grid.Overlaps(position, radius, contactTolerance)) return true;
                        } else if (position.X + side > x && position.X - side < x + 1 &&
                                 position.Y + r > y && position.Y - r < y + 1) {
                            var height = r * 0.7f;
                            var inset = r * 0.55f;
                            // Both checks are the half-planes of the bevelled top corners used by
                            // FlatBox, written as dot products with (-height, side - inset) and
                            // (height, side - inset).
                            if ((position.X - x + inset) * -height + (position.Y - y - 1 - r) * (side - inset) < 0 &&
                                (position.X - x - 1 - inset) * height + (position.Y - y - 1 - r) * (side - inset) < 0) return true;
                        }
                    }
            return false;
        }

        /// <summary>Moves a clear-hitbox placement into the visual margin only when that margin is clear.</summary>
        public static bool TryFitFlat(SolidGrid grid, V2 point, float radius, float sidePadding, out V2 fitted) {
            // fitted stays equal to point unless a shift is accepted.
            fitted = point;
            if (!OverlapsFlat(grid, point, radius, sidePadding)) return true;
            // No fit is attempted without padding, or when the bare hitbox already overlaps; only
            // overlaps caused by the padding margin are resolved.
            if (sidePadding <= 0 || OverlapsFlat(grid, point, radius, 0)) return false;
            var outer = radius + sidePadding;
            // A shift is accepted only if it is shorter than sidePadding plus a small slack, and
            // the shortest clear shift wins.
            var best = sidePadding + 0.0003f;
            var moved = false;
            for (var y = (int)Math.Floor(point.Y - radius); y <= (int)Math.Floor(point.Y + radius); y++)
                for (var x = (int)Math.Floor(point.X - outer) - 1; x <= (int)Math.Floor(point.X + outer) + 1; x++)
                    if (grid.Has(x, y) && !grid.IsRounded(x, y))
                        for (var side = 0; side < 2; side++) {
                            // Each candidate places the padded box just clear of the tile's left
                            // or right side, 0.0002 beyond contact, and keeps point.Y.
                            var candidate = new V2(side == 0 ? x - outer - 0.0002f : x + 1 + outer + 0.0002f, point.Y);
                            var distance = Math.Abs(candidate.X - point.X);
                            if (distance >= best || OverlapsFlat(grid, candidate, radius, sidePadding)) continue;
                            best = distance; fitted = candidate; moved = true;
                        }
            return moved;
        }

        private static void FlatBox(V2 p, V2 d, int x, int y, float r, float width, ref SweepHit best) {
            // enter and exit bound the move fraction that lies inside the tile expanded by the
            // hitbox, a convex shape cut by six half-planes. normal stays zero until some plane is
            // entered.
            var enter = 0f; var exit = 1f; V2 normal = new V2();
            var inset = r * 0.55f;
            var cornerHeight = r * 0.7f;
            if (ClipFlat(p, d, new V2(x - width, y), new V2(-1, 0), ref enter, ref exit, ref normal) &&
                ClipFlat(p, d, new V2(x + 1 + width, y), new V2(1, 0), ref enter, ref exit, ref normal) &&
                ClipFlat(p, d, new V2(x, y - r), new V2(0, -1), ref enter, ref exit, ref normal) &&
                ClipFlat(p, d, new V2(x, y + 1 + r), new V2(0, 1), ref enter, ref exit, ref normal) &&
                ClipFlat(p, d, new V2(x - inset, y + 1 + r), new V2(-cornerHeight, width - inset).Normalized, ref enter, ref exit, ref normal) &&
                ClipFlat(p, d, new V2(x + 1 + inset, y + 1 + r), new V2(cornerHeight, width - inset).Normalized, ref enter, ref exit, ref normal) &&
                normal.SqrMagnitude >= 0.5f && enter <= best.Fraction && enter <= exit && enter <= 1) {
                best = new SweepHit { Found = true, Fraction = enter, Normal = normal };
            }
        }
        private static bool ClipFlat(V2 p, V2 d, V2 point, V2 n, ref float enter, ref float exit, ref V2 normal) {
            // distance is the signed distance from p to the plane, negative inside, and speed is
            // the rate at which the move changes it.
            var distance = V2.Dot(p - point, n);
            var speed = V2.Dot(d, n);
            // When moving parallel to the plane, the interval survives only if p is already
            // strictly inside.
            if (Math.Abs(speed) < 1e-8f) return distance < -1e-5f;
            var t = -distance / speed;
            if (speed < 0) {
                // An entering plane raises enter when its t is later. The first entering plane is
                // also accepted at a slightly negative t, so a start resting on the surface still
                // gets a normal, and enter is clamped to 0.
                if (t > enter + 1e-6f || (normal.SqrMagnitude < 0.5f && t >= -0.00001f)) { enter = Math.Max(0, t); normal = n; }
            } else exit = Math.Min(exit, t);
            // Returns false as soon as the interval becomes empty or falls wholly outside 0..1,
            // which stops the && chain in FlatBox.
            return enter <= exit + 1e-7f && exit >= 0 && enter <= 1;
        }

        private static void Polygon(V2 p, V2 d, V2[] points, float r, ref SweepHit best) {
            for (var i = 0; i < points.Length; i++) {
                // Each point starts one edge, so every vertex also gets the circle test below.
                var a = points[i]; var edge = points[(i + 1) % points.Length] - a; var tangent = edge.Normalized;
                var normal = new V2(-tangent.Y, tangent.X);
                var speed = V2.Dot(d, normal);
                var distance = V2.Dot(p - a, normal) - r;
                // Edge test: the edge line is moved out by r along the normal and hit only when
                // moving toward it and not already more than 0.0001 past it; a start slightly
                // inside gives t = 0.
                if (speed < -1e-7f && distance >= -0.0001f) {
                    var t = -Math.Max(0, distance) / speed;
                    if (t >= -0.00001f && t <= best.Fraction) {
                        var along = V2.Dot(p + d * t - a, tangent);
                        // The contact's projection onto the edge must fall within the edge's
                        // length.
                        if (along >= -0.00001f && along <= edge.Magnitude + 0.00001f)
                            best = new SweepHit { Found = true, Fraction = Math.Max(0, t), Normal = normal };
                    }
                }
                // Vertex test: solves |offset + d t|^2 = r^2, that is qa t^2 + 2 qb t + qc = 0,
                // and takes the smaller root as the moment of entry.
                var offset = p - a; var qa = d.SqrMagnitude; var qb = V2.Dot(offset, d);
                var qc = offset.SqrMagnitude - r * r;
                // A start already inside the vertex circle is ignored here, while a tiny overlap
                // is clamped so that contact happens at t near 0.
                if (qc >= -0.0001f) {
                    qc = Math.Max(0, qc);
                    var disc = qb * qb - qa * qc;
                    if (disc >= 0) {
                        var t = (-qb - (float)Math.Sqrt(disc)) / qa;
                        if (t >= -0.00001f && t <= best.Fraction) {
                            var n = (p + d * t - a).Normalized;
                            // Kept only when the move goes into the vertex along its outward
                            // normal.
                            if (V2.Dot(d, n) < -1e-7f) best = new SweepHit { Found = true, Fraction = Math.Max(0, t), Normal = n };
                        }
                    }
                }
            }
        }

        private static void Face(V2 p, V2 d, V2 a, V2 n, float r, bool horizontal, int min, ref SweepHit best) {
            var speed = V2.Dot(d, n); var distance = V2.Dot(p - a, n) - r;
            // Example: p (0.5, 2), d (0, -1), a top face at y 1 and r 0.5 give distance 0.5, speed
            // -1 and t 0.5.
            if (speed >= -1e-7f || distance < -0.0001f) return;
            var t = -Math.Max(0, distance) / speed;
            if (t < -0.00001f || t > best.Fraction) return;
            var c = p + d * t; var along = horizontal ? c.X : c.Y;
            // The contact centre must lie over the face's own unit span, which leaves the corners
            // to Corner.
            if (along < min - 0.00001f || along > min + 1.00001f) return;
            // This line is also reached when t equals best.Fraction, so later candidates win ties.
            best = new SweepHit { Found = true, Fraction = Math.Max(0, t), Normal = n };
        }
        private static void Corner(V2 p, V2 d, V2 corner, int sx, int sy, float r, ref SweepHit best) {
            var offset = p - corner; var a = d.SqrMagnitude; var b = V2.Dot(offset, d);
            var c = offset.SqrMagnitude - r * r;
            if (c < -0.0001f) return;
            c = Math.Max(0, c);
            var disc = b * b - a * c;
            if (disc < 0) return;
            // Uses the same quadratic as the polygon vertex test, with b as half the linear term.
            var t = (-b - (float)Math.Sqrt(disc)) / a;
            if (t < -0.00001f || t > best.Fraction) return;
            var contact = p + d * t - corner;
            // Rejects contacts on the inner side of either axis, so each corner handles only its
            // own diagonal region.
            if (contact.X * sx < -0.00001f || contact.Y * sy < -0.00001f) return;
            var n = contact.Normalized;
            if (V2.Dot(d, n) < -1e-7f) best = new SweepHit { Found = true, Fraction = Math.Max(0, t), Normal = n };
        }
    }
    public struct JumpReach {
        public float Rise; public float Range; public float Seconds;
        public static JumpReach Measure(FloorTuning tuning) {
            var cells = new List<Cell>();
            // Builds a one-row floor at y 0 spanning x from -4 to 255.
            for (var x = -4; x < 256; x++) cells.Add(new Cell(x, 0));
            var physics = new RabbitPhysics(new SolidGrid(cells), tuning);
            // Places the body 0.0002 above the floor top plus Radius and Skin from tuning.
            physics.Teleport(new V2(0.5f, 1 + tuning.Radius + tuning.Skin + 0.0002f));
            var start = physics.Position;
            var reach = new JumpReach();
            for (var i = 0; i < 10000; i++) {
                // Uses fixed steps of 0.005 s; the third argument is true only on the first step.
                physics.Step(0.005f, 1, i == 0, false, 0, true);
                reach.Rise = Math.Max(reach.Rise, physics.Position.Y - start.Y);
                reach.Range = physics.Position.X - start.X;
                reach.Seconds += 0.005f;
                // The first two steps are not checked for grounding, since the body starts on the
                // floor. Range is the horizontal offset at the step where the body is grounded
                // again.
                if (i > 1 && physics.Grounded) return reach;
            }
            // Gives up after 10000 steps, which is 50 simulated seconds.
            throw new InvalidOperationException("Прыжок не завершился. Проверьте профиль движения.");
        }
    }
}
