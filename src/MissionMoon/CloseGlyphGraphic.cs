/*
 * Draws a cross as two strokes from corner to corner, inset 6% from each edge, with a stroke width
 * of 10.5% of the shorter side; a 100 by 60 rect gives a width of 6.3.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>Единая векторная иконка закрытия для игровых окон.</summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class CloseGlyphGraphic : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            Vector2 a = new Vector2(r.xMin + r.width * 0.06f, r.yMin + r.height * 0.06f);
            Vector2 b = new Vector2(r.xMax - r.width * 0.06f, r.yMax - r.height * 0.06f);
            float width = Mathf.Min(r.width, r.height) * 0.105f;
            UIGlyphMesh.Line(vh, a, b, width, color);
            // Swapping the y of the two ends gives the other diagonal.
            UIGlyphMesh.Line(vh, new Vector2(a.x, b.y), new Vector2(b.x, a.y), width, color);
        }
    }
}
