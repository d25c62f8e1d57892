/*
 * Draws an exit icon on a 44-unit design grid: stroked lines for a door frame, a filled four-sided
 * door leaf, and an arrow pointing left out of the frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class ExitDoorGraphic : MaskableGraphic
    {
        /// <summary>
        /// Fills a convex polygon as a triangle fan from the first point. It scales x by width/44
        /// and y by height/44 separately, while the strokes use one scale taken from the shorter
        /// side.
        /// </summary>
        private void Polygon(VertexHelper vh, params Vector2[] points)
        {
            Rect r = GetPixelAdjustedRect();
            int start = vh.currentVertCount;
            foreach (Vector2 p in points)
            {
                vh.AddVert(new Vector2(r.xMin + p.x * r.width / 44, r.yMin + p.y * r.height / 44), color, Vector2.zero);
            }

            for (int i = 1; i < points.Length - 1; i++)
            {
                vh.AddTriangle(start, start + i, start + i + 1);
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            // One scale taken from the shorter side keeps the strokes in proportion; each stroke
            // is 3 grid units wide.
            float scale = Mathf.Min(r.width, r.height) / 44f;
            System.Action<float, float, float, float> line = (x, y, a, b) =>
                UIGlyphMesh.Line(vh, new Vector2(r.xMin + x * scale, r.yMin + y * scale), new Vector2(r.xMin + a * scale, r.yMin + b * scale), 3 * scale, color);
            line(15, 30, 15, 38);
            line(15, 38, 27, 38);
            line(15, 14, 15, 6);
            line(15, 6, 39, 6);
            Polygon(vh, new Vector2(28, 41), new Vector2(39, 36), new Vector2(39, 6), new Vector2(28, 11));
            // The arrow shaft runs from x 3 to x 22 at y 22, and two heads lead back from its tip
            // at (3, 22).
            line(3, 22, 22, 22);
            line(3, 22, 11, 30);
            line(3, 22, 11, 14);
        }
    }
}
