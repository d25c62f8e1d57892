/*
 * Draws one slice of a shared segment list as lines. Configure stores the list, the projection,
 * the width and an index range, then marks the mesh dirty. The rebuild projects each segment's
 * endpoints into canvas space. Several instances can draw different ranges of the same list.
 */
using System.Collections.Generic;
using MissionMoon.Core;
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class MapStrokeGraphic : MaskableGraphic
    {
        List<MapSegment> source;
        MapProjection projection;
        int from, count;
        float thickness;

        public void Configure(List<MapSegment> lines, MapProjection frame, float width, int start, int length)
        {
            source = lines;
            projection = frame;
            thickness = width;
            from = start;
            count = length;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            // Nothing is drawn until Configure has supplied a list.
            if (source == null) return;
            // The range is cut at the list's end, so a start past the end draws nothing.
            for (int i = from; i < from + count && i < source.Count; i++)
            {
                var segment = source[i];
                V2 a = projection.Project(segment.A), b = projection.Project(segment.B);
                MapMesh.Line(vh, new Vector2(a.X, a.Y), new Vector2(b.X, b.Y), thickness, color);
            }
        }
    }
}
