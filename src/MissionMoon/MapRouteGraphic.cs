/*
 * Builds a UI mesh for a route through a list of node points. Each pair of consecutive nodes forms
 * a curved leg, sampled at 40 points and drawn as a thin line. Incomplete legs are dim; completed
 * legs get a warm line over a wide faint glow, plus three footprint marks. Show swaps in new data
 * and marks the mesh for rebuild.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class MapRouteGraphic : MaskableGraphic
    {
        Vector2[] points = new Vector2[0];
        bool[] completed = new bool[0];
        public void Show(Vector2[] nodes, bool[] done)
        {
            // Keeps the caller's arrays. Later edits to them appear only after another Show or
            // another vertex-dirty call.
            points = nodes;
            completed = done;
            SetVerticesDirty();
        }

        public static Vector2 Sample(Vector2 a, Vector2 b, float t)
        {
            // A smoothstep on the vertical axis makes the path leave and
            // reach each node horizontally; a sine term adds a gentle wave.
            float smooth = t * t * (3f - 2f * t);
            // Both sine factors are zero at t = 0 and t = 1, so the curve meets the nodes exactly.
            // The wave is about +29.7 at t = 0.25, 0 at 0.5 and -29.7 at 0.75.
            return new Vector2(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, smooth) +
                Mathf.Sin(t * Mathf.PI) * Mathf.Sin(t * Mathf.PI * 2f) * 42f);
        }

        /// <summary>
        /// Fills an ellipse as a fan of 16 triangles around p. size.x lies along the normal and
        /// size.y along the tangent, so a unit-length tangent keeps those sizes exact.
        /// </summary>
        static void Oval(VertexHelper vh, Vector2 p, Vector2 size, Color tint, Vector2 tangent)
        {
            // Triangle indices are offset from the first vertex of this oval, because the helper
            // already holds other geometry.
            int origin = vh.currentVertCount;
            vh.AddVert(p, tint, Vector2.zero);
            Vector2 normal = new Vector2(-tangent.y, tangent.x);
            const int facets = 16;
            // Adds 17 rim vertices, the last repeating the first, so the fan closes without
            // wrapping indices.
            for (int i = 0; i <= facets; i++)
            {
                float angle = i * Mathf.PI * 2f / facets;
                vh.AddVert(p + normal * Mathf.Cos(angle) * size.x +
                    tangent * Mathf.Sin(angle) * size.y, tint, Vector2.zero);
            }
            for (int i = 0; i < facets; i++) vh.AddTriangle(origin, origin + i + 1, origin + i + 2);
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Color dim = new Color(0.88f, 0.84f, 0.79f, 0.24f);
            Color filled = new Color(1f, 0.88f, 0.63f, 0.90f);
            for (int leg = 0; leg + 1 < points.Length; leg++)
            {
                Vector2 a = points[leg], b = points[leg + 1];
                // If completed is shorter than the node list, the missing legs count as not done.
                bool done = leg < completed.Length && completed[leg];
                Vector2 previous = a;
                const int steps = 40;
                for (int i = 1; i <= steps; i++)
                {
                    Vector2 next = Sample(a, b, i / (float)steps);
                    if (done)
                    {
                        // The wide glow is drawn first so the thin line sits on top of it.
                        MapMesh.Line(vh, previous, next, 14f, new Color(1f, 0.82f, 0.52f, 0.075f));
                    }
                    MapMesh.Line(vh, previous, next, 3.3f, done ? new Color(1f, 0.87f, 0.65f, 0.55f) : dim);
                    previous = next;
                }
                if (!done) continue;
                // Completed traces alternate on adjacent sides, like
                // neat footprints. Their angle follows the local curve.
                for (int foot = 1; foot <= 3; foot++)
                {
                    // Prints fall at t = 0.25, 0.5 and 0.75. The ±0.01 samples below stay within
                    // [0, 1].
                    float t = foot / 4f;
                    // Feet 1 and 3 are offset -9 and foot 2 +9, which alternates the sides.
                    float side = foot % 2 == 0 ? 9f : -9f;
                    Vector2 footing = Sample(a, b, t);
                    // A central difference gives the local direction of the curve, so each print
                    // lines up with the path.
                    Vector2 forward = (Sample(a, b, t + 0.01f) - Sample(a, b, t - 0.01f)).normalized;
                    Vector2 normal = new Vector2(-forward.y, forward.x);
                    footing += normal * side;
                    Oval(vh, footing, new Vector2(3.2f, 4.2f), filled, forward);
                    // Adds two small toe ovals 6 units ahead of the print, 3.7 units to either
                    // side.
                    Oval(vh, footing + forward * 6f + normal * 3.7f, new Vector2(1.8f, 2.5f), filled, forward);
                    Oval(vh, footing + forward * 6f - normal * 3.7f, new Vector2(1.8f, 2.5f), filled, forward);
                }
            }
        }
    }
}
