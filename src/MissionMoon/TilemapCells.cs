/*
 * Collects every non-empty tile of a Tilemap as a Cell from its x and y. All tiles must sit in
 * layer Z = 0, and the read fails loudly when tiles exist but the bounds yield none.
 */
using System;
using System.Collections.Generic;
using MissionMoon.Core;
using UnityEngine;
using UnityEngine.Tilemaps;
namespace MissionMoon
{
    public static class TilemapCells
    {
        public static List<Cell> Read(Tilemap map)
        {
            if (map == null) throw new ArgumentNullException(nameof(map));
            BoundsInt bounds = map.cellBounds;
            // The z span always includes 0, and max serves as an inclusive end, so one is taken
            // off the exclusive bounds max. For example, xMin 0 and xMax 5 reads x 0–4, and empty
            // bounds collapse to the min.
            Vector3Int min = new Vector3Int(bounds.xMin, bounds.yMin, Math.Min(0, bounds.zMin));
            Vector3Int max = new Vector3Int(
                Math.Max(bounds.xMin, bounds.xMax - 1),
                Math.Max(bounds.yMin, bounds.yMax - 1),
                Math.Max(0, bounds.zMax - 1));
            int rangeCount = map.GetTilesRangeCount(min, max);
            var cells = new List<Cell>(rangeCount);
            if (rangeCount > 0)
            {
                var positions = new Vector3Int[rangeCount];
                var tiles = new TileBase[rangeCount];
                int count = map.GetTilesRangeNonAlloc(min, max, positions, tiles);
                for (int i = 0; i < count; i++)
                    if (tiles[i] != null)
                    {
                        Vector3Int p = positions[i];
                        if (p.z != 0)
                            throw new InvalidOperationException(
                                "Грунт должен лежать в слое Z = 0.");
                        cells.Add(new Cell(p.x, p.y));
                    }
            }
            // An empty result while tiles are present means the bounds missed them, so this throws
            // instead of returning nothing.
            if (cells.Count == 0 && map.GetUsedTilesCount() > 0)
                throw new InvalidOperationException(
                    "В Tilemap есть тайлы, но её границы не позволяют прочитать " +
                    "клетки. Проверьте Origin и Size у Ground в Inspector: глубина " +
                    "Size Z должна быть не меньше 1. Геометрия не перезаписывается.");
            return cells;
        }
    }
}
