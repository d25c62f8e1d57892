/*
 * Draws a soft elliptical shadow filling the rect. It uses a centre vertex plus 12 rings of 64
 * vertices, stitched into a centre fan and ring quads, with alpha fading outward.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class SoftContactShadowGraphic : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            Vector2 c = r.center;
            vh.AddVert(c, color, Vector2.zero);
            int rings = 12, segments = 64;
            for (int ring = 1; ring <= rings; ring++)
            {
                float t = ring / (float)rings;
                Color shade = color;
                // Alpha falls as (1 − t²)^1.4. For example, t = 0.5 keeps about 0.67 of the base
                // alpha, and the outermost ring at t = 1 is fully transparent.
                shade.a *= Mathf.Pow(Mathf.Max(0f,1f-t*t),1.4f);
                for (int s = 0; s < segments; s++)
                {
                    float a = s * Mathf.PI * 2f / segments;
                    vh.AddVert(c + new Vector2(Mathf.Cos(a)*r.width*.5f,
                        Mathf.Sin(a)*r.height*.5f)*t, shade, Vector2.zero);
                }
            }
            for (int s = 0; s < segments; s++)
                vh.AddTriangle(0, 1+s, 1+((s+1)%segments));
            for (int ring = 1; ring < rings; ring++)
                for (int s = 0; s < segments; s++)
                {
                    // Ring r's vertices start at index 1 + (r − 1)·64, because vertex 0 is the
                    // centre.
                    int next = (s+1)%segments, a=1+(ring-1)*segments+s, b=1+(ring-1)*segments+next, c2=1+ring*segments+next, d=1+ring*segments+s;
                    vh.AddTriangle(a,b,c2); vh.AddTriangle(a,c2,d);
                }
        }
    }
}
