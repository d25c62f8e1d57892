/*
 * Draws the rectangle as one quad whose top edge uses the graphic's color and whose bottom edge
 * uses the same color with alpha 0, so the tint fades out from top to bottom.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>Прозрачный краситель: запрещённая сторона закрашена меньше чем на ячейку.</summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class BoundaryTintGraphic : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            Color clear = color;
            clear.a = 0;
            vh.AddVert(new Vector2(r.xMin, r.yMax), color, Vector2.zero);
            vh.AddVert(new Vector2(r.xMax, r.yMax), color, Vector2.zero);
            vh.AddVert(new Vector2(r.xMax, r.yMin), clear, Vector2.zero);
            vh.AddVert(new Vector2(r.xMin, r.yMin), clear, Vector2.zero);
            // Vertices 0 to 3 run top-left, top-right, bottom-right, bottom-left, and triangles
            // 0-1-2 and 0-2-3 cover the quad.
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(0, 2, 3);
        }
    }
}
