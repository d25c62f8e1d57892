/*
 * Exposes the terrain texture to the canvas renderer and, on rebuild, emits one quad per section
 * across the rect's width. SetTerrain replaces both texture and tint in one call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>
    /// Draws the map terrain texture across the rect in horizontal
    /// sections of a fixed width.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class MapTerrainGraphic : MaskableGraphic
    {
        public Texture2D terrain;
        [Min(100f)] public float sectionWidth = 2800f;

        public override Texture mainTexture
        {
            // Falls back to the built-in white texture when no terrain is set, although the mesh
            // is then empty.
            get { return terrain ? terrain : Graphic.s_WhiteTexture; }
        }

        public void SetTerrain(Texture2D source, Color tint)
        {
            terrain = source;
            color = tint;
            // Marks layout, vertices and material dirty, because both the texture and the colour
            // change.
            SetAllDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (!terrain) return;
            Rect rect = rectTransform.rect;
            // Every other section is mirrored horizontally, so adjacent
            // sections meet at matching texture edges.
            for (int section = 0; section * sectionWidth < rect.width; section++)
            {
                float left = section * sectionWidth;
                float width = Mathf.Min(sectionWidth, rect.width - left);
                float u0 = section % 2 == 1 ? 1f : 0f;
                // Trace with section 2800 and rect width 7000: section 0 uses u 0→1, section 1
                // uses u 1→0, and the partial section 2 (1400 wide) uses u 0→0.5. A partial odd
                // section would use 1→0.5.
                float u1 = section % 2 == 0 ? width / sectionWidth : 1f - width / sectionWidth;
                int origin = vh.currentVertCount;
                vh.AddVert(new Vector2(rect.xMin + left, rect.yMin), color, new Vector2(u0, 0f));
                vh.AddVert(new Vector2(rect.xMin + left, rect.yMax), color, new Vector2(u0, 1f));
                vh.AddVert(new Vector2(rect.xMin + left + width, rect.yMax), color, new Vector2(u1, 1f));
                vh.AddVert(new Vector2(rect.xMin + left + width, rect.yMin), color, new Vector2(u1, 0f));
                vh.AddTriangle(origin, origin + 1, origin + 2);
                vh.AddTriangle(origin, origin + 2, origin + 3);
            }
        }
    }
}
