/*
 * Renders a saved level inside a UI rectangle. Show converts the level's tile entries into cells,
 * rebuilds a schematic MazeMapGeometry only when the level changes, and marks the mesh dirty.
 * OnPopulateMesh then fits and projects every wall line, the entrance and each exit object into
 * the rect without rotation.
 */
using System.Collections.Generic;
using MissionMoon.Core;
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>
    /// Read-only preview of a saved maze: the wall boundary, the entrance and the
    /// level exits.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class LevelPreviewGraphic : MaskableGraphic
    {
        LevelData level;
        MazeMapGeometry geometry;
        [Min(1)] public float lineWidth = 4;

        public void Show(LevelData data)
        {
            // The cache is reused for the same level; the mesh is still redrawn on every call.
            if (level != data || geometry == null)
            {
                level = data;
                var cells = new List<Cell>();
                var rounds = new List<RoundedCell>();
                if (data && data.tiles != null)
                    foreach (var entry in data.tiles)
                        if (entry != null && entry.tile)
                        {
                            var c = new Cell(entry.position.x, entry.position.y);
                            cells.Add(c);
                            if (entry.tile is RoundedGroundTile rounded) rounds.Add(new RoundedCell(c, rounded.corner));
                        }
                geometry = new MazeMapGeometry(new SolidGrid(cells, corners: rounds), true);
            }
            SetVerticesDirty();
        }
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (geometry == null || !level) return;
            var r = rectTransform.rect;
            // Centres the geometry bounds and fits them with a 16 px margin on each side, at angle
            // 0.
            var f = new MapProjection((geometry.Min + geometry.Max) * .5f, MapProjection.Fit(geometry.Max - geometry.Min,
                r.width - 32, r.height - 32, 0), 0);
            float grid = canvas ? Mathf.Max(.001f, canvas.scaleFactor) : 1;
            // Rounds the width to an even number of device pixels. Example: width 4 at scale 1.5
            // gives round(3)*2 = 6 px, which is 4 canvas units; the floor is 2 px.
            float w = Mathf.Max(2, Mathf.Round(lineWidth * grid * .5f) * 2) / grid;
            foreach (var s in geometry.Lines)
            {
                var a = f.Project(s.A); var b = f.Project(s.B);
                var pa = new Vector2(a.X, a.Y) + r.center;
                var pb = new Vector2(b.X, b.Y) + r.center;
                if (canvas) { pa = RectTransformUtility.PixelAdjustPoint(pa, rectTransform, canvas);
                    pb = RectTransformUtility.PixelAdjustPoint(pb, rectTransform, canvas); }
                MapMesh.Line(vh, pa, pb, w, new Color(.66f, .68f, .88f));
            }
            // The entrance and exits are projected from their x and y only, ignoring z and tile
            // rotation.
            var e = f.Project(new V2(level.entrance.x, level.entrance.y));
            MapMesh.Disc(vh, new Vector2(e.X, e.Y) + r.center, 3.5f, StarBadgeGraphic.Tint(3));
            foreach (var o in level.objects)
                if (o != null && o.prefab && o.prefab.GetComponent<LevelExit>())
                {
                    var p = f.Project(new V2(o.position.x, o.position.y));
                    MapMesh.Disc(vh, new Vector2(p.X, p.Y) + r.center, 3.5f, new Color(.46f, .86f, .92f));
                }
        }
    }
}
