/*
 * Describes one grid cell filled as a rounded piece and produces its outline polygon in world
 * coordinates.
 */
using System;

namespace MissionMoon.Core
{
    [Serializable]
    public struct RoundedCell
    {
        public Cell Cell;
        public RoundedCorner Corner;

        public RoundedCell(Cell cell, RoundedCorner corner)
        {
            Cell = cell;
            Corner = corner;
        }

        /// <summary>Quarter-circle polygon of the cell, rotated towards its corner.</summary>
        public V2[] Polygon()
        {
            V2[] points = new V2[34];
            for (int i = 0; i <= 32; i++)
            {
                float angle = -(float)Math.PI / 2 + (float)Math.PI / 2 * i / 32;
                // Points 0 to 32 trace the arc from (0,0) to (1,1) around (0,1), with both ends
                // set exactly; point 33 at (1,0) closes the solid part.
                V2 p = i == 32 ? new V2(1, 1) : i == 0 ? new V2(0, 0) : new V2((float)Math.Cos(angle), 1 + (float)Math.Sin(angle));
                points[i] = ToWorld(p);
            }
            points[33] = ToWorld(new V2(1, 0));
            return points;
        }

        private V2 ToWorld(V2 p)
        {
            int n = Corner == RoundedCorner.BottomRight ? 0 : Corner == RoundedCorner.TopRight ? 1 : Corner == RoundedCorner.TopLeft ? 2 : 3;
            // Each pass turns the point 90° counterclockwise about the cell centre, moving the
            // solid corner from (1,0) to (1,1), (0,1) and then (0,0); any corner value not tested
            // gets three turns.
            for (int i = 0; i < n; i++) p = new V2(1 - p.Y, p.X);
            return Cell.Vector + p;
        }
    }
}
