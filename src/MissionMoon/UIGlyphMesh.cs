/*
 * Adds an antialiased line segment to a UI mesh as three quads across its width: a solid core
 * flanked by 1-pixel feathers that fade to zero alpha.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    public static class UIGlyphMesh
    {
        public static void Line(VertexHelper vh, Vector2 a, Vector2 b,
            float width, Color color)
        {
            Vector2 normal = new Vector2(-(b-a).y, (b-a).x).normalized;
            int start = vh.currentVertCount;
            Color edge = color; edge.a = 0f;
            // Rows go from the outer feather on the normal side to the opposite one, each pairing
            // the a and b ends, so quad i joins rows i and i + 1.
            Vector2[] p =
            {
                a + normal*(width*.5f+1), b + normal*(width*.5f+1),
                a + normal*width*.5f, b + normal*width*.5f,
                a - normal*width*.5f, b - normal*width*.5f,
                a - normal*(width*.5f+1), b - normal*(width*.5f+1)
            };
            for (int i = 0; i < 8; i++)
                vh.AddVert(p[i], i < 2 || i >= 6 ? edge : color, Vector2.zero);
            for (int i = 0; i < 3; i++)
            {
                int q = start + i * 2;
                vh.AddTriangle(q, q + 1, q + 3);
                vh.AddTriangle(q, q + 3, q + 2);
            }
        }
    }
}
