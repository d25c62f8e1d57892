/*
 * Draws an elliptical outline centred in the rect as 80 short line segments of width 2.4 in the
 * graphic's colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class MapSelectionRim : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect rect = rectTransform.rect;
            Vector2 center = rect.center;
            const int facets = 80;
            for (int i = 0; i < facets; i++)
            {
                float a = i * Mathf.PI * 2f / facets, b = (i + 1) * Mathf.PI * 2f / facets;
                // The radii are 47% of the width and 36% of the height. Example: a 200×100 rect
                // gives radii 94 and 36.
                Vector2 from = center + new Vector2(Mathf.Cos(a) * rect.width * 0.47f, Mathf.Sin(a) * rect.height * 0.36f);
                Vector2 to = center + new Vector2(Mathf.Cos(b) * rect.width * 0.47f, Mathf.Sin(b) * rect.height * 0.36f);
                MapMesh.Line(vh, from, to, 2.4f, color);
            }
        }
    }
}
