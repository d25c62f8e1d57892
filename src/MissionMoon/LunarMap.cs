/*
 * Draws the lunar map's UI from flat-coloured geometry instead of textures and places its markers.
 * MapMesh appends triangles, quads and triangle fans to a VertexHelper, and the disc, ring and
 * lock graphics rebuild their meshes from it whenever Unity repopulates them. MapMarkerGraphic
 * projects each MapMark through a MapProjection and assigns it to one of a fixed pool of pre-made
 * Image slots. MapNodeView restyles one level node from its unlock state, reward tier and
 * selection.
 */
using System.Collections.Generic;
using MissionMoon.Core;
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    // ---- vector drawing (no textures) ----------------------------------------
    static class MapMesh
    {
        public static void Triangle(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Color color)
        {
            // Vertex indices are absolute within the helper, so the triangle must use the count
            // taken before its vertices are added; Line and Disc follow the same pattern.
            int i = vh.currentVertCount;
            vh.AddVert(a, color, Vector2.zero); vh.AddVert(b, color, Vector2.zero); vh.AddVert(c, color, Vector2.zero);
            vh.AddTriangle(i, i + 1, i + 2);
        }
        public static void Line(VertexHelper vh, Vector2 a, Vector2 b, float width, Color color)
        {
            // Segments shorter than about 0.003 units are skipped, since normalizing a near-zero
            // perpendicular gives no usable direction.
            Vector2 d = b - a; if (d.sqrMagnitude < 1e-5f) return;
            // The perpendicular (-d.y, d.x), scaled to half the width, offsets both ends, so for
            // width 3 each edge sits 1.5 units off the centre line and the four corners form a
            // quad of two triangles.
            Vector2 n = new Vector2(-d.y, d.x).normalized * width * .5f;
            int i = vh.currentVertCount;
            vh.AddVert(a + n, color, Vector2.zero); vh.AddVert(b + n, color, Vector2.zero);
            vh.AddVert(b - n, color, Vector2.zero); vh.AddVert(a - n, color, Vector2.zero);
            vh.AddTriangle(i, i + 1, i + 2); vh.AddTriangle(i, i + 2, i + 3);
        }
        public static void Disc(VertexHelper vh, Vector2 center, float radius, Color color, int sides = 20)
        {
            int origin = vh.currentVertCount;
            vh.AddVert(center, color, Vector2.zero);
            for (int i = 0; i < sides; i++)
            {
                float a = i * Mathf.PI * 2f / sides;
                vh.AddVert(center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius, color, Vector2.zero);
            }
            // The modulo wraps the last triangle back to the first rim vertex and closes the fan;
            // with sides = 20 this adds 21 vertices and 20 triangles.
            for (int i = 0; i < sides; i++) vh.AddTriangle(origin, origin + 1 + i, origin + 1 + (i + 1) % sides);
        }
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class MapDiscGraphic : MaskableGraphic
    {
        // true = base ring, false = sand disc
        public bool ring;
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            // The radius fits the smaller side of the rect, so a 100×60 rect gives a 30-unit disc
            // centred on the local origin.
            float radius = Mathf.Min(rectTransform.rect.width, rectTransform.rect.height) * 0.5f;
            if (!ring) { MapMesh.Disc(vh, Vector2.zero, radius, color, 64); return; }
            const int n = 64;
            for (int i = 0; i < n; i++)
            {
                float a = i * Mathf.PI * 2f / n, b = (i + 1) * Mathf.PI * 2f / n;
                // 64 segments, each 3 units wide, run on a circle 1.5 units inside the radius, so
                // the stroke's outer edge touches the rect's inscribed circle.
                MapMesh.Line(vh, new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * (radius - 1.5f),
                                 new Vector2(Mathf.Cos(b), Mathf.Sin(b)) * (radius - 1.5f), 3f, color);
            }
        }
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class MapLockGraphic : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            // The lock is centred on rect.center and built from fixed unit sizes, so it does not
            // scale with the rect.
            Vector2 c = rectTransform.rect.center;
            const int n = 16;
            for (int i = 0; i < n; i++)
            {
                // Angles run only from 0 to π, tracing the upper half of an ellipse 10 wide and 14
                // tall, raised 2 units above the centre.
                float a = Mathf.PI * i / n, b = Mathf.PI * (i + 1) / n;   // upper half = shackle
                MapMesh.Line(vh, c + new Vector2(Mathf.Cos(a) * 5f, Mathf.Sin(a) * 7f + 2f),
                                 c + new Vector2(Mathf.Cos(b) * 5f, Mathf.Sin(b) * 7f + 2f), 2.5f, color);
            }
            // One 12-unit-thick line from x −8 to 8 at y −4 forms the lock body as a 16×12 block
            // under the shackle.
            MapMesh.Line(vh, c + new Vector2(-8f, -4f), c + new Vector2(8f, -4f), 12f, color);
        }
    }

    // ---- marker layer ---------------------------------------------------------
    public struct MapMark
    {
        public V2 Position;
        public MapMarkKind Kind;
        public PartVariant Element;
        public bool OnSurface;
        public MapMark(V2 position, MapMarkKind kind, PartVariant element = PartVariant.Engine, bool onSurface = false)
        { Position = position; Kind = kind; Element = element; OnSurface = onSurface; }
    }

    public sealed class MapMarkerGraphic : MonoBehaviour
    {
        /// <summary>
        /// Configure never creates Images, so any visible marks beyond this pool's length are not
        /// shown.
        /// </summary>
        public Image[] slots = new Image[0];
        public Sprite hero;
        public Sprite portal;
        public Sprite crystal;
        public Sprite part;
        public Sprite danger;
        public Sprite entrance;
        /// <summary>
        /// Limits the capacity warning to once per component lifetime.
        /// </summary>
        bool capacityReported;

        public void Configure(List<MapMark> marks, MapProjection frame, float size)
        {
            Rect bounds = ((RectTransform)transform).rect;
            int count = 0;
            // герой выводится вторым проходом, поверх остальных символов
            for (int pass = 0; pass < 2; pass++)
            foreach (var m in marks)
            {
                // Non-hero marks are placed on pass 0 and the hero on pass 1, so the hero always
                // takes a later slot than every other visible mark.
                if ((m.Kind == MapMarkKind.Hero) != (pass == 1)) continue;
                V2 q = frame.Project(m.Position);
                Vector2 anchor = new Vector2(q.X, q.Y);
                // Surface marks are lifted by half the marker size so the icon sits on the ground
                // line instead of being centred on it; with size 24 the anchor moves up 12.
                if (m.OnSurface) anchor.y += size * .5f;
                // Marks projected outside this RectTransform's rect are skipped without consuming
                // a slot.
                if (!bounds.Contains(anchor)) continue;
                if (count >= slots.Length)
                {
                    if (!capacityReported)
                    {
                        Debug.LogWarning("Недостаточно сохранённых Image-маркеров карты.", this);
                        capacityReported = true;
                    }
                    // The break leaves only the current pass; the next pass reaches the same check
                    // and stops as well.
                    break;
                }
                Image image = slots[count++];
                // A missing slot still consumes its index, so that mark is not shown and the
                // following marks move on to the next slots.
                if (!image) continue;
                image.sprite = SpriteFor(m.Kind);
                image.color = Color.white;
                image.preserveAspect = true;
                image.raycastTarget = false;
                image.rectTransform.anchoredPosition = anchor;
                image.rectTransform.sizeDelta = new Vector2(size, size);
                // A kind with no sprite assigned hides its slot instead of showing a plain white
                // square.
                image.gameObject.SetActive(image.sprite != null);
            }
            // Slots not used in this call are deactivated, so marks that left the view or the list
            // disappear; checking activeSelf first avoids redundant SetActive calls.
            for (int i = count; i < slots.Length; i++)
                if (slots[i] && slots[i].gameObject.activeSelf) slots[i].gameObject.SetActive(false);
        }

        Sprite SpriteFor(MapMarkKind kind)
        {
            switch (kind)
            {
                case MapMarkKind.Hero: return hero;
                case MapMarkKind.Portal: return portal;
                case MapMarkKind.Crystal: return crystal;
                case MapMarkKind.Part: return part;
                case MapMarkKind.Danger: return danger;
                // Any kind not listed above uses the entrance sprite.
                default: return entrance;
            }
        }
    }

    public sealed class MapNodeView : MonoBehaviour
    {
        public Image pad;
        public Image halo;
        public Text label;
        public GameObject locked;
        public StarBadgeGraphic reward;
        public Graphic selectionRim; // always hidden; selection uses the halo

        public void Show(int world, int number, bool unlocked, int tier, bool current, bool selected)
        {
            // The label is the 1-based world and the number as given, joined by an en dash: world
            // 0 and number 3 give "1–3".
            label.text = (world + 1) + "–" + number;
            label.color = unlocked ? new Color(0.025f, 0.055f, 0.11f) : new Color(0.28f, 0.29f, 0.32f);
            pad.color = unlocked ? Color.white : new Color(0.72f, 0.73f, 0.77f, 0.85f);
            if (locked) locked.SetActive(false);
            // The badge shows only for a positive tier, and the tier is clamped to at least 1 so
            // the hidden badge never receives 0; the dirty calls make it rebuild its mesh and
            // material.
            reward.gameObject.SetActive(tier > 0);
            reward.tier = Mathf.Max(1, tier); reward.earned = true;
            reward.SetVerticesDirty(); reward.SetMaterialDirty();
            halo.gameObject.SetActive(selected);
            halo.color = new Color(0.24f, 0.49f, 0.95f, 0.45f);
            if (selectionRim) selectionRim.gameObject.SetActive(false);
        }
    }
}
