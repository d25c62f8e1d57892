/*
 * Defines a Tilemap ground tile. GetTileData always gives the assigned sprite untinted, unrotated
 * and colour-locked, with a sprite-shaped collider. RefreshTile repaints the whole 3×3 block
 * around a changed cell, including the cell itself.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using MissionMoon.Core;
namespace MissionMoon
{
    public sealed class RoundedGroundTile : TileBase
    {
        public Sprite sprite;
        public RoundedCorner corner;
        public override void GetTileData(Vector3Int p, ITilemap map, ref TileData data)
        {
            data.sprite = sprite;
            data.color = Color.white;
            data.transform = Matrix4x4.identity;
            data.flags = TileFlags.LockColor;
            data.colliderType = Tile.ColliderType.Sprite;
        }
        public override void RefreshTile(Vector3Int p, ITilemap map)
        {
            for (int y = -1; y <= 1; y++)
                for (int x = -1; x <= 1; x++) map.RefreshTile(p + new Vector3Int(x, y, 0));
        }
    }
}
