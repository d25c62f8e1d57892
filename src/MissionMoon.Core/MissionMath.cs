/*
 * Holds the shared value math: a float 2D vector, an integer grid cell with row-major ordering,
 * scalar helpers, camera framing rules and crystal tier thresholds. None of these types share
 * state, and each function works only on its arguments. The camera functions build on
 * Scalar.Clamp, and CircleCenter calls InsideLevel once per axis before limiting how far the
 * result may sit from the hero.
 */
using System;

namespace MissionMoon.Core {
    [Serializable]
    public struct V2 {
        public float X; public float Y;
        public V2(float x, float y) { X = x; Y = y; }
        public float SqrMagnitude { get { return X * X + Y * Y; } }
        public float Magnitude { get { return (float)Math.Sqrt(SqrMagnitude); } }
        /// <summary>
        /// Vectors shorter than 1e-7 return zero instead of being divided, so a zero delta can be
        /// normalized without a division by zero.
        /// </summary>
        public V2 Normalized { get { float m = Magnitude; return m > 1e-7f ? this / m : new V2(); } }
        public static V2 operator +(V2 a, V2 b) { return new V2(a.X + b.X, a.Y + b.Y); }
        public static V2 operator -(V2 a, V2 b) { return new V2(a.X - b.X, a.Y - b.Y); }
        public static V2 operator -(V2 a) { return new V2(-a.X, -a.Y); }
        public static V2 operator *(V2 a, float f) { return new V2(a.X * f, a.Y * f); }
        public static V2 operator /(V2 a, float f) { return new V2(a.X / f, a.Y / f); }
        public static float Dot(V2 a, V2 b) { return a.X * b.X + a.Y * b.Y; }
        /// <summary>
        /// Returns the z component of the 3D cross product, which is positive when b lies
        /// counterclockwise from a.
        /// </summary>
        public static float Cross(V2 a, V2 b) { return a.X * b.Y - a.Y * b.X; }
        /// <summary>Clockwise 90 degree perpendicular in the XY plane.</summary>
        public static V2 Clockwise(V2 a) { return new V2(a.Y, -a.X); }
        public static V2 Lerp(V2 a, V2 b, float t) { return a + (b - a) * t; }
        public override string ToString() { return "(" + X + ", " + Y + ")"; }
    }
    [Serializable]
    public struct Cell : IEquatable<Cell>, IComparable<Cell> {
        public int X; public int Y;
        public Cell(int x, int y) { X = x; Y = y; }
        public bool Equals(Cell other) { return X == other.X && Y == other.Y; }
        public override bool Equals(object other) { return other is Cell && Equals((Cell)other); }
        public override int GetHashCode() { return (X * 73856093) ^ (Y * 19349663); }
        /// <summary>
        /// Orders by Y first and then by X, so sorted cells run row by row; for example (5,0) sorts
        /// before (0,1).
        /// </summary>
        public int CompareTo(Cell other) { int a = Y.CompareTo(other.Y); return a == 0 ? X.CompareTo(other.X) : a; }
        public V2 Vector { get { return new V2(X, Y); } }
    }
    public static class Scalar {
        public const float Epsilon = 0.00001f;
        public static float Clamp(float value, float min, float max) { return Math.Max(min, Math.Min(max, value)); }
        public static float MoveTowards(float current, float target, float delta) {
            // Steps by at most delta and snaps to target once it is within reach: MoveTowards(0,
            // 1, 0.3) gives 0.3, and from 0.9 it gives 1.
            return Math.Abs(target - current) <= delta ? target : current + Math.Sign(target - current) * delta;
        }
        /// <summary>
        /// In C# the remainder keeps the sign of value, so negative results are shifted up by one
        /// length: Wrap(-1, 4) gives 3.
        /// </summary>
        public static float Wrap(float value, float length) { value %= length; return value < 0 ? value + length : value; }
    }
    /// <summary>Shared camera framing rules.</summary>
    public static class CameraFrame {
        /// <summary>Quintic easing clamped to 0..1.</summary>
        public static float TurnBlend(float t) {
            t = Scalar.Clamp(t, 0, 1);
            // Evaluates 6t^5 - 15t^4 + 10t^3, which has zero slope at both ends; t = 0.5 gives
            // 0.125 * 4 = 0.5. The outer clamp keeps float rounding inside 0..1.
            return Scalar.Clamp(t * t * t * (t * (t * 6 - 15) + 10), 0, 1);
        }

        /// <summary>Shortest value that keeps a finite view inside world bounds; impossible axes use the map center.</summary>
        public static float InsideLevel(float center, float halfExtent, float min, float max, float padding = 0) {
            halfExtent = Math.Max(0, halfExtent);
            padding = Math.Max(0, padding);
            // low and high bound the center so that a view of half size halfExtent fits between
            // min and max, widened by padding on each side. For example, center 2, halfExtent 5,
            // min 0 and max 20 give low 5, high 15 and a result of 5.
            var low = min + halfExtent - padding;
            var high = max - halfExtent + padding;
            // When the view is wider than the world, the midpoint is used; in the example above,
            // max 8 gives low 5 and high 3, so the result is 4. The negated test also sends NaN
            // bounds to the midpoint.
            return !(low <= high) ? (min + max) * 0.5f : Scalar.Clamp(center, low, high);
        }

        /// <summary>Keeps a circular view inside the level while limiting its offset from the hero.</summary>
        public static V2 CircleCenter(V2 hero, V2 min, V2 max, float radius, float heroSafeRadius) {
            var center = new V2(InsideLevel(hero.X, radius, min.X, max.X), InsideLevel(hero.Y, radius, min.Y, max.Y));
            var delta = center - hero; var distance = delta.Magnitude;
            var safe = Scalar.Clamp(heroSafeRadius, 0, Math.Max(0, radius));
            // If the bounded center ends up more than safe away from the hero, it is pulled back
            // along the same direction to exactly safe, so the hero limit wins over the bounds.
            // Example: hero (1,5), radius 4 and bounds starting at 0 give center x 4 and distance
            // 3; with safe 2 the result is (3,5).
            return distance <= safe || distance <= 0 ? center : hero + delta * (safe / distance);
        }

        /// <summary>Clamps the camera so a target stays within a safe band of the viewport.</summary>
        public static float KeepVisible(float camera, float target, float halfExtent, float radius, float safeMin, float safeMax) {
            halfExtent = Math.Max(0.001f, halfExtent);
            safeMin = Scalar.Clamp(safeMin, 0, 0.49f);
            safeMax = Scalar.Clamp(safeMax, 0.51f, 1);
            // The view spans camera ± halfExtent. low and high are the camera positions that put
            // the target's edge (target ± radius) at the safeMax and safeMin fractions of that
            // span.
            var low = target - (2 * safeMax - 1) * halfExtent + radius;
            var high = target - (2 * safeMin - 1) * halfExtent - radius;
            // Example: target 10, halfExtent 5, a safe band of 0.25..0.75 and radius 0.5 give low
            // 8 and high 12, so a camera at 20 becomes 12. If radius is too big for the band, the
            // camera centres the target in the band instead.
            return low > high ? target - (safeMin + safeMax - 1) * halfExtent : Scalar.Clamp(camera, low, high);
        }
    }
    /// <summary>Graduated crystal thresholds for a level.</summary>
    [Serializable]
    public struct CrystalGoals {
        public int bronze; public int silver; public int gold;
        public CrystalGoals(int bronze, int silver, int gold) { this.bronze = bronze; this.silver = silver; this.gold = gold; }

        public static CrystalGoals ForTotal(int total) {
            // Bronze is half of total and silver three quarters, both rounded up, and every
            // threshold is at least 1: total 12 gives 6, 9, 12. Small totals collapse; for
            // example, 2 gives 1, 2, 2, which IsValid rejects.
            return new CrystalGoals(Math.Max(1, (int)Math.Ceiling(total * 0.5)), Math.Max(1, (int)Math.Ceiling(total * 0.75)), Math.Max(1, total));
        }

        public bool IsValid(int total) { return bronze > 0 && bronze < silver && silver < gold && gold <= total; }
        /// <summary>
        /// Tiers are tested from the top down, so collected 9 against 6/9/12 gives tier 2, and
        /// anything below bronze gives 0.
        /// </summary>
        public int Tier(int collected) { return collected >= gold ? 3 : collected >= silver ? 2 : collected >= bronze ? 1 : 0; }
        /// <summary>
        /// Any tier other than 1 or 2, including 0 and 3, maps to the gold count.
        /// </summary>
        public int CountFor(int tier) { return tier == 2 ? silver : tier == 1 ? bronze : gold; }
    }
}
