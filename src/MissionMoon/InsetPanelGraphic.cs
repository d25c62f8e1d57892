/*
 * Builds a rounded-rectangle panel mesh from four layers stacked back to front: a translucent dark
 * base, a rim, a rim-to-fill blend and the fill. OnPopulateMesh shrinks one rect step by step and
 * calls Shape for each layer, so each later layer covers the earlier one except at the margin left
 * showing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>
    /// Графика панели-"вставки" в окне выбора уровня.
    /// Заливка из нескольких слоёв + обводка, скруглённые углы.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class InsetPanelGraphic : MaskableGraphic
    {
        public Color fill = new Color(0.15f, 0.16f, 0.27f);
        public Color rim = new Color(0.48f, 0.46f, 0.65f);
        public float radius = 28f;

        /// <summary>
        /// Appends a convex 52-vertex outline, 13 per corner in 7.5° steps over 90°, clockwise from
        /// the top-right arc, and fills it as a fan of 50 triangles from its first vertex.
        /// </summary>
        void Shape(VertexHelper vh, Rect r, float rad, Color c)
        {
            int baseIndex = vh.currentVertCount;
            // Clamping keeps opposite corner arcs from overlapping on small rects.
            rad = Mathf.Min(rad, r.width / 2f, r.height / 2f);
            for (int i = 0; i < 4; i++)
            {
                float cx = (i < 2) ? r.xMax - rad : r.xMin + rad;
                float cy = (i == 0 || i == 3) ? r.yMax - rad : r.yMin + rad;
                Vector2 center = new Vector2(cx, cy);
                int startAngle = (i == 0) ? 90 : (i == 1) ? 0 : (i == 2) ? -90 : -180;
                for (int j = 0; j <= 12; j++)
                {
                    float angle = (startAngle - j * 7.5f) * Mathf.Deg2Rad;
                    vh.AddVert(center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * rad,
                               c, Vector2.zero);
                }
            }
            for (int i = 1; i < 51; i++) vh.AddTriangle(baseIndex, baseIndex + i, baseIndex + i + 1);
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = GetPixelAdjustedRect();
            // Тёмная подложка выступает снизу из-под обводки: даёт объём без
            // настоящей тени.
            Shape(vh, r, radius, new Color(0.035f, 0.045f, 0.090f, 0.70f));
            // Trimming only the bottom leaves a 3-unit strip of the dark base showing below the
            // rim.
            r.yMin += 3f;
            Shape(vh, r, radius, rim);
            // Each inset trims all sides, e.g. a 200×100 rect gives 200×97, then 196×93, then
            // 190×87, so the rim and blend each stay visible as a border.
            r.xMin += 2f; r.xMax -= 2f; r.yMin += 2f; r.yMax -= 2f;
            Shape(vh, r, radius - 2f, Color.Lerp(rim, fill, 0.55f));
            r.xMin += 3f; r.xMax -= 3f; r.yMin += 3f; r.yMax -= 3f;
            Shape(vh, r, radius - 5f, fill);
        }
    }
}
