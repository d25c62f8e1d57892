/*
 * Draws a rounded-rectangle button mesh with a vertical colour gradient in one of three palettes.
 * OnPopulateMesh samples a 40-point clockwise outline, Inset shrinks it into concentric rings, and
 * Shade colours each vertex by its height in the rect. The action style gets only a 1.1-pixel soft
 * edge around the body, while the other styles get a lilac or gold rim first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class SoftButtonGraphic : MaskableGraphic
    {
        public bool lilac;
        public bool actionStyle;
        public float radius = 36f;
        /// <summary>
        /// Blends from the bottom colour at the rect's lower edge to the top colour at its upper
        /// edge, clamped outside it, then multiplies by the graphic's color. Lilac wins over
        /// actionStyle.
        /// </summary>
        private Color Shade(float y)
        {
            Rect r = GetPixelAdjustedRect();
            Color top = lilac ? new Color(.78f,.73f,.9f) : actionStyle
                ? new Color(1f, .92f, .66f)
                : new Color(.18f,.3f,.46f);
            Color bottom = lilac ? new Color(.53f,.48f,.69f) : actionStyle
                ? new Color(.86f, .67f, .32f)
                : new Color(.055f,.13f,.24f);
            return Color.Lerp(bottom, top,
                Mathf.InverseLerp(r.yMin, r.yMax, y)) * color;
        }

        private static Vector2[] Inset(Vector2[] p, float amount)
        {
            Vector2[] result = new Vector2[p.Length];
            for (int i = 0; i < p.Length; i++)
            {
                Vector2 a = (p[i] - p[(i + p.Length - 1) % p.Length]).normalized;
                Vector2 b = (p[(i + 1) % p.Length] - p[i]).normalized;
                Vector2 na = new Vector2(a.y, -a.x), nb = new Vector2(b.y, -b.x);
                // Pushes each vertex along the sum of the two adjacent edge normals, which point
                // inward because the outline runs clockwise. Dividing by 1 + dot keeps each edge
                // exactly amount away: a straight run gives na*amount, and a right angle gives a
                // diagonal of amount·√2.
                result[i] = p[i] + (na + nb) * (amount / Mathf.Max(0.01f, 1f + Vector2.Dot(na,nb)));
            }
            return result;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            // Capping at half the height stops the top and bottom arcs from overlapping.
            float rad = Mathf.Min(radius, r.height*.5f);
            Vector2[] outer = new Vector2[40];
            int n = 0;
            for (int corner = 0; corner < 4; corner++)
            {
                Vector2 c = new Vector2((corner < 2 ? r.xMax-rad : r.xMin+rad),
                    (corner==0 || corner==3 ? r.yMax-rad : r.yMin+rad));
                float start = corner switch {0=>90,1=>0,2=>-90,_=>-180};
                for (int s=0;s<10;s++)
                {
                    // Each corner sweeps 90° downward in 10 samples with both ends included. For
                    // example, corner 0 goes from 90° to 0° around the top-right centre, so four
                    // corners fill all 40 slots.
                    float a = (start - s*90f/9f) * Mathf.Deg2Rad;
                    outer[n++] = c + new Vector2(Mathf.Cos(a),Mathf.Sin(a))*rad;
                }
            }
            if (actionStyle)
            {
                Vector2[] inner = Inset(outer, 1.1f);
                for (int i = 0; i < 40; i++)
                {
                    int j = (i+1)%40, k=vh.currentVertCount;
                    Color a = Shade(outer[i].y); a.a = 0f;
                    Color b = Shade(outer[j].y); b.a = 0f;
                    vh.AddVert(outer[i], a, Vector2.zero); vh.AddVert(outer[j], b, Vector2.zero);
                    vh.AddVert(inner[j], Shade(inner[j].y), Vector2.zero); vh.AddVert(inner[i], Shade(inner[i].y), Vector2.zero);
                    vh.AddTriangle(k,k+1,k+2); vh.AddTriangle(k,k+2,k+3);
                }
                int center = vh.currentVertCount;
                foreach (Vector2 p in inner) vh.AddVert(p, Shade(p.y), Vector2.zero);
                // The body is a fan rooted at the first inner vertex, which covers the convex
                // outline with 38 triangles.
                for (int i=1;i<39;i++) vh.AddTriangle(center,center+i,center+i+1);
                return;
            }
            Color rim = lilac ? new Color(.86f,.82f,.97f) : new Color(.96f,.79f,.45f);
            // The bands are 0–1.2 px (rim fading in from transparent), 1.2–2.4 px (solid rim) and
            // 2.4–4 px (body gradient).
            Vector2[][] rings = { outer, Inset(outer,1.2f), Inset(outer,2.4f), Inset(outer,4f) };
            for (int ring=0; ring<3; ring++)
            {
                for (int i=0;i<40;i++)
                {
                    int j=(i+1)%40, k=vh.currentVertCount;
                    Vector2 a=rings[ring][i], b=rings[ring][j], c=rings[ring+1][j], d=rings[ring+1][i];
                    Color inside = ring == 0 ? new Color(rim.r,rim.g,rim.b,0f) : rim*color;
                    vh.AddVert(a, ring==2?Shade(a.y):inside, Vector2.zero);
                    vh.AddVert(b, ring==2?Shade(b.y):inside, Vector2.zero);
                    vh.AddVert(c, ring==2?Shade(c.y):rim*color, Vector2.zero);
                    vh.AddVert(d, ring==2?Shade(d.y):rim*color, Vector2.zero);
                    vh.AddTriangle(k,k+1,k+2); vh.AddTriangle(k,k+2,k+3);
                }
            }
            int center2 = vh.currentVertCount;
            for (int i = 0; i < 40; i++) { Vector2 p=rings[3][i]; vh.AddVert(p, Shade(p.y), Vector2.zero); }
            for (int i = 1; i < 39; i++) vh.AddTriangle(center2, center2+i, center2+i+1);
        }
    }
}
