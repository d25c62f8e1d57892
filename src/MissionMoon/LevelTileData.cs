using UnityEngine;
using UnityEngine.Tilemaps;

namespace MissionMoon
{
    /// <summary>Editor-saved grid tile, restored into a fresh tilemap at load.</summary>
    [System.Serializable]
    public sealed class LevelTileData
    {
        /// <summary>
        /// Integer cell coordinates on the tilemap grid, not a world position.
        /// </summary>
        public Vector3Int position;
        public TileBase tile;
    }
}
