/*
 * Marks a rectangle of cells on its tilemap as the play area, tests cells against it, and converts
 * it to a PlayArea. On enable it redraws all tiles, so tiles that read artSeed pick up its current
 * value.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using MissionMoon.Core;

namespace MissionMoon {
[DisallowMultipleComponent]
[RequireComponent(typeof(Tilemap))]
public sealed class GroundArea : MonoBehaviour {
    [Min(1)] public int width = 36;
    [Min(1)] public int height = 19;
    [Header("Игровая область в клетках этой Tilemap")]
    public int minX;
    [Header("Игровая область в клетках этой Tilemap")]
    public int minY;

    [Tooltip("Seed рисунка грунта, независимый от коллизий.")]
    public int artSeed;

    /// <summary>
    /// Bounds are half-open and only layer z=0 counts: with minX 0 and width 36, x runs from 0 to
    /// 35.
    /// </summary>
    public bool Contains(Vector3Int p)=>p.z==0 && p.x>=minX && p.y>=minY && p.x<minX+width && p.y<minY+height;

    public PlayArea ToCore()=>new PlayArea(minX,minY,width,height);
    void OnEnable() {
        GetComponent<Tilemap>().RefreshAllTiles();
    }
}
}
