/*
 * Draws a navy rounded button with a gold tab over its right end, and limits clicks to the rounded
 * shape. Outline gives clockwise corner points; Surface turns any such point list into a feathered
 * edge band, a rim band and a gradient-filled interior. OnPopulateMesh calls it first for the full
 * outline, then for the tab built from the outline's right-hand corners. Colours shade by height
 * within the rect and are tinted by the graphic's color.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>Navy map button with a rounded outline and a gold tab at the right edge.</summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class JourneyButtonGraphic : MaskableGraphic, ICanvasRaycastFilter
    {
        [Min(1f)] public float cut = 26f;
        [Min(0f)] public float cornerRadius = 12f;
        public Color navyTop = new Color(0.19f, 0.27f, 0.41f);
        public Color navyBottom = new Color(0.065f, 0.12f, 0.23f);
        public Color goldTop = new Color(1.00f, 0.90f, 0.61f);
        public Color goldBottom = new Color(0.85f, 0.64f, 0.29f);
        public float tabWidth = 135f;

        public Vector2[] Outline => RoundRect(GetPixelAdjustedRect(), cornerRadius);

        /// <summary>
        /// Returns 52 points, 13 per corner in 7.5° steps, clockwise from the top of the top-right
        /// arc; the radius is clamped to half the smaller side.
        /// </summary>
        Vector2[] RoundRect(Rect r, float radius)
        {
            var points = new List<Vector2>();
            float rad = Mathf.Min(radius, r.height / 2f, r.width / 2f);
            for (int i = 0; i < 4; i++)
            {
                float cx = i < 2 ? r.xMax - rad : r.xMin + rad;
                float cy = i == 0 || i == 3 ? r.yMax - rad : r.yMin + rad;
                Vector2 center = new Vector2(cx, cy);
                int start = i == 0 ? 90 : i == 1 ? 0 : i == 2 ? -90 : -180;
                const int steps = 12;
                for (int j = 0; j <= steps; j++)
                {
                    float angle = (start - j * 90f / steps) * Mathf.Deg2Rad;
                    points.Add(center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * rad);
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// Fills a convex clockwise point list as a triangle fan from its first point; lists under
        /// three points add no triangles.
        /// </summary>
        void Polygon(VertexHelper vh, Vector2[] points, Color bottom, Color top)
        {
            var r = GetPixelAdjustedRect();
            int start = vh.currentVertCount;
            foreach (var p in points)
            {
                Color c = Color.Lerp(bottom, top, Mathf.InverseLerp(r.yMin, r.yMax, p.y)) * color;
                vh.AddVert(p, c, Vector2.zero);
            }
            for (int i = 1; i < points.Length - 1; i++) vh.AddTriangle(start, start + i, start + i + 1);
        }

        /// <summary>
        /// Moves each vertex along the sum of its two edge normals; (d.y, -d.x) is the right-hand
        /// normal, which for these clockwise lists points into the shape, so a positive distance
        /// shrinks it. Dividing by 1 + dot keeps edges parallel: on a straight run the step equals
        /// distance, at a 90° turn it is a miter of distance·√2. The 0.01 floor stops the division
        /// blowing up where an edge folds back.
        /// </summary>
        static Vector2[] Inset(Vector2[] p, float distance)
        {
            var result = new Vector2[p.Length];
            for (int i = 0; i < p.Length; i++)
            {
                Vector2 previous = (p[i] - p[(i + p.Length - 1) % p.Length]).normalized;
                Vector2 next = (p[(i + 1) % p.Length] - p[i]).normalized;
                Vector2 previousOutside = new Vector2(previous.y, -previous.x);
                Vector2 nextOutside = new Vector2(next.y, -next.x);
                result[i] = p[i] + (previousOutside + nextOutside) * (distance / Mathf.Max(0.01f, 1f + Vector2.Dot(previousOutside, nextOutside)));
            }
            return result;
        }

        Color Gradient(Vector2 p, Color bottom, Color top)
        {
            var r = GetPixelAdjustedRect();
            return Color.Lerp(bottom, top, Mathf.InverseLerp(r.yMin, r.yMax, p.y)) * color;
        }

        /// <summary>
        /// Joins each outer point pair to the matching inner pair, closing edge included, as a quad
        /// with its own four vertices so each band carries its own gradients.
        /// </summary>
        void Ring(VertexHelper vh, Vector2[] outer, Vector2[] inner, Color outerBottom, Color outerTop, Color innerBottom, Color innerTop)
        {
            for (int i = 0; i < outer.Length; i++)
            {
                int next = (i + 1) % outer.Length;
                int start = vh.currentVertCount;
                vh.AddVert(outer[i], Gradient(outer[i], outerBottom, outerTop), Vector2.zero);
                vh.AddVert(outer[next], Gradient(outer[next], outerBottom, outerTop), Vector2.zero);
                vh.AddVert(inner[next], Gradient(inner[next], innerBottom, innerTop), Vector2.zero);
                vh.AddVert(inner[i], Gradient(inner[i], innerBottom, innerTop), Vector2.zero);
                vh.AddTriangle(start, start + 1, start + 2);
                vh.AddTriangle(start, start + 2, start + 3);
            }
        }

        void Surface(VertexHelper vh, Vector2[] p, Color bottom, Color top, Color rimBottom, Color rimTop)
        {
            // Outer and inner lie 1.3 and 2 units inside p: the first band fades from transparent
            // at the true edge to the rim colour as a soft edge, the second runs 0.7 units from
            // rim to body colour, and the interior fills the rest.
            var outer = Inset(p, 1.3f);
            var inner = Inset(p, 2f);
            Color rimBottomClear = rimBottom, rimTopClear = rimTop;
            rimBottomClear.a = 0f; rimTopClear.a = 0f;
            Ring(vh, p, outer, rimBottomClear, rimTopClear, rimBottom, rimTop);
            Ring(vh, outer, inner, rimBottom, rimTop, bottom, top);
            Polygon(vh, inner, bottom, top);
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = GetPixelAdjustedRect();
            var outline = Outline;
            Surface(vh, outline, navyBottom, navyTop, new Color(0.10f, 0.15f, 0.25f, 0.50f), new Color(0.36f, 0.43f, 0.56f, 0.65f));

            // The gold tab reuses the outline's right-hand corners.
            float split = r.xMax - tabWidth;
            var goldPoints = new List<Vector2> { new Vector2(split, r.yMax) };
            // Keeps points within cornerRadius of the right edge, which with an unclamped radius
            // are the two right-hand arcs; framed by the split points this stays a clockwise
            // convex polygon.
            foreach (var p in outline) if (p.x >= r.xMax - cornerRadius) goldPoints.Add(p);
            goldPoints.Add(new Vector2(split, r.yMin));
            Surface(vh, goldPoints.ToArray(), goldBottom, goldTop, new Color(0.82f, 0.64f, 0.32f, 0.80f), new Color(1.00f, 0.95f, 0.76f, 0.80f));
        }

        public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, eventCamera, out local)) return false;
            if (!GetPixelAdjustedRect().Contains(local)) return false;
            // Points outside the rounded outline do not hit.
            var clip = Outline;
            for (int i = 0; i < clip.Length; i++)
            {
                Vector2 a = clip[i], b = clip[(i + 1) % clip.Length];
                // Edge-to-point cross product: inside a clockwise convex outline lies to the
                // right, so a positive value means outside. On the top edge, running left to
                // right, it is positive only when local.y is above it.
                if ((b.x - a.x) * (local.y - a.y) - (b.y - a.y) * (local.x - a.x) > 0.001f) return false;
            }
            return true;
        }
    }
}
