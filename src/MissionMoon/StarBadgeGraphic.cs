/*
 * Draws an award star for tiers 1–3. When the star is earned and the tier's sprite loads, the mesh
 * is one square quad showing it. Otherwise a rounded ten-point star is built, filled only when
 * earned and always outlined in the tier tint. Vertex changes also dirty the material so
 * mainTexture can switch textures.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class StarBadgeGraphic : MaskableGraphic
    {
        [Range(1, 3)] public int tier = 1;
        public bool earned;
        /// <summary>
        /// Counts the frames after enabling during which LateUpdate forces a full rebuild, so the
        /// badge is redrawn twice after being switched on.
        /// </summary>
        private int settleFrames;
        protected override void OnEnable()
        { base.OnEnable(); settleFrames = 2; }
        private void LateUpdate()
        {
            if (settleFrames <= 0) return;
            settleFrames--; SetAllDirty();
        }
        /// <summary>
        /// Tier 2 maps to Silver, 1 to Bronze and anything else to Gold. Each call performs a
        /// Resources.Load.
        /// </summary>
        public static Sprite Artwork(int tier) =>
            Resources.Load<Sprite>("UI/Awards/" + (tier==2?"Silver":tier==1?"Bronze":"Gold"));
        public override Texture mainTexture =>
            earned && Artwork(tier) ? Artwork(tier).texture : Texture2D.whiteTexture;
        public static Color Tint(int tier) => tier switch {2=>new Color(.74f,.84f,.94f),1=>new Color(.83f,.51f,.31f),_=>new Color(1f,.79f,.32f)};
        public override void SetVerticesDirty() { base.SetVerticesDirty(); SetMaterialDirty(); }
        public void SetEarned(bool value)
        {
            if (earned == value) return;
            earned = value; SetVerticesDirty();
        }
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Sprite art = earned ? Artwork(tier) : null;
            if (art)
            {
                Rect r = GetPixelAdjustedRect();
                // A square centred in the rect and sized by its shorter side keeps the artwork
                // undistorted.
                float side = Mathf.Min(r.width, r.height), cx = r.center.x, cy = r.center.y;
                Rect q = new Rect(cx - side/2f, cy - side/2f, side, side);
                Vector4 uv = UnityEngine.Sprites.DataUtility.GetOuterUV(art);
                vh.AddVert(new Vector2(q.xMin,q.yMin), color, new Vector2(uv.x,uv.y));
                vh.AddVert(new Vector2(q.xMin,q.yMax), color, new Vector2(uv.x,uv.w));
                vh.AddVert(new Vector2(q.xMax,q.yMax), color, new Vector2(uv.z,uv.w));
                vh.AddVert(new Vector2(q.xMax,q.yMin), color, new Vector2(uv.z,uv.y));
                vh.AddTriangle(0,1,2); vh.AddTriangle(0,2,3);
                return;
            }
            Rect rect = rectTransform.rect;
            Vector2 c = rect.center; float radius = Mathf.Min(rect.width,rect.height)*.44f;
            Vector2[] points = new Vector2[10];
            for (int i = 0; i < 10; i++)
            {
                // Points start straight up and step 36°. Even indices sit at full radius and odd
                // ones at 0.49 of it, and all stay relative to the centre until drawn.
                float angle = Mathf.PI/2f + i*Mathf.PI/5f;
                points[i] = new Vector2(Mathf.Cos(angle),Mathf.Sin(angle))*radius*(i%2==0?1f:.49f);
            }
            var silhouette = new List<Vector2>();
            for (int i = 0; i < 10; i++)
            {
                Vector2 tip = points[i];
                // Each point is rounded by a quadratic Bézier running from 14% toward its previous
                // neighbour, through the point, to 14% toward the next. With 6 samples per point
                // this yields 60 silhouette points.
                Vector2 before = Vector2.Lerp(tip, points[(i+9)%10], .14f);
                Vector2 after = Vector2.Lerp(tip, points[(i+1)%10], .14f);
                for (int p = 0; p <= 5; p++)
                {
                    float t = p/5f;
                    silhouette.Add((1-t)*(1-t)*before + 2*(1-t)*t*tip + t*t*after);
                }
            }
            Color shade = Tint(tier);
            int count = silhouette.Count;
            // Reached only when earned but the sprite failed to load. The fan lightens vertices
            // above the centre 25% toward white and darkens those below 12% toward black.
            if (earned)
            {
                vh.AddVert(c, Color.Lerp(shade,Color.white,.15f), Vector2.zero);
                for (int i = 0; i < count; i++)
                {
                    Vector2 p = silhouette[i] + c;
                    vh.AddVert(p, Color.Lerp(shade, silhouette[i].y > 0 ? Color.white : Color.black,
                        silhouette[i].y > 0 ? .25f : .12f), Vector2.zero);
                }
                for (int i = 0; i < count; i++) vh.AddTriangle(0,i+1,(i+1)%count+1);
            }
            float outlineWidth = earned ? 1.2f : 2f;
            // Each point gets three vertices: outlineWidth inside, on the edge, and 0.9 pixel
            // outside at zero alpha. l = 0 joins the first two into the line, and l = 1 the last
            // two into a feather.
            int lineStart = vh.currentVertCount;
            foreach (Vector2 p in silhouette)
            {
                Vector2 outward = p.normalized;
                Color edgeColor = earned ? Color.Lerp(shade, Color.white, .42f) : shade;
                vh.AddVert(c + p - outward*outlineWidth, edgeColor, Vector2.zero);
                vh.AddVert(c + p, edgeColor, Vector2.zero);
                edgeColor.a = 0;
                vh.AddVert(c + p + outward*.9f, edgeColor, Vector2.zero);
            }
            for (int i = 0; i < count; i++)
                for (int l = 0; l < 2; l++)
                {
                    int a = lineStart + i*3+l, b = lineStart + ((i+1)%count)*3+l;
                    vh.AddTriangle(a,b,b+1); vh.AddTriangle(a,b+1,a+1);
                }
        }
    }
}
