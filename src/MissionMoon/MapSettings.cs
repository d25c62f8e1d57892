/*
 * Asset holding the map's display options: how much of the maze the round view covers, the padding
 * around the hero marker, line and marker sizes, wall style and colour, and marker toggles.
 * GetSpan turns the visible area into maze units, multiplying by the cell pitch when the area is
 * given in base cells.
 */
using MissionMoon.Core;
using UnityEngine;

namespace MissionMoon
{
    public sealed class MapSettings : ScriptableObject
    {
        [Header("Область круглой карты")]
        [Tooltip("Base Cells — базовые ячейки генератора; Tiles — отдельные тайлы. Больше область — мельче схема.")]
        public MapAreaUnits areaUnits = MapAreaUnits.BaseCells;
        /// <summary>
        /// Measured in base cells or in tiles, depending on areaUnits.
        /// </summary>
        public Vector2 visibleArea = new Vector2(6f, 6f);
        [Tooltip("Сдвигать обзор внутрь лабиринта у его краёв, сохраняя зайца в круге.")]
        public bool keepViewInsideLevel = true;
        [Tooltip("Запас от края круга до маркера зайца в единицах Canvas.")]
        [Range(6f, 48f)] public float heroEdgePadding = 18f;
        [Range(0.5f, 6f)] public float lineWidth = 3f;
        [Range(4f, 24f)] public float miniMarkerSize = 12f;
        [Range(4f, 24f)] public float fullMarkerSize = 14f;
        [Header("Схема")]
        public MapWallStyle wallStyle;
        public Color wallColor = new Color(0.25f, 0.36f, 0.28f);
        [Header("Маркеры")]
        public bool showCrystals = true;
        [Header("Маркеры")]
        public bool showParts = true;
        [Header("Маркеры")]
        public bool showDangers = true;
        [Header("Маркеры")]
        public bool showEntrance = true;

        public Vector2 GetSpan(MazeSettings maze)
        {
            // Each axis is floored at 1 unit before any scaling.
            float width = Mathf.Max(1f, visibleArea.x);
            float height = Mathf.Max(1f, visibleArea.y);
            if (areaUnits == MapAreaUnits.BaseCells)
            {
                // One base cell spans a cell plus one wall, and 3 is used when there is no maze.
                // Example: 6 cells with cellWidth 2 and wallThickness 1 give 18. Tiles are
                // returned unscaled.
                width *= maze != null ? maze.cellWidth + maze.wallThickness : 3f;
                height *= maze != null ? maze.cellHeight + maze.floorThickness : 3f;
            }
            return new Vector2(width, height);
        }
    }
}
