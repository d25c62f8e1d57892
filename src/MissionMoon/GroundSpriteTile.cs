/*
 * Draws a ground tile whose sprite is chosen from a 1024-slot atlas. The row comes from which of
 * the four neighbours are occupied (16 masks), and the column from an 8×8 repeating pattern offset
 * by the map's GroundArea.artSeed. Mask and pattern are also encoded into the tile colour. If the
 * atlas is not exactly 1024 long, or the chosen slot is empty, the plain sprite is used in white.
 * RefreshTile also redraws the four neighbours, since their masks depend on this cell.
 */
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine.Tilemaps;

namespace MissionMoon {
// [MovedFrom] возвращает прежние ссылки из карт при смене namespace.
[MovedFrom(true, "Kolobok", "Kolobok.Runtime", "GroundSpriteTile")]
public sealed class GroundSpriteTile : TileBase {
    public Sprite sprite;
    [Tooltip("Палитра, фон и материал грунта этого мира.")]
    public LunarWorldArt appearance;
    public const int PatternSide = 8;
    /// <summary>
    /// Bits 0–2 of the seed shift x and bits 3–5 shift y. Example: seed 11 and cell (-1,2) give
    /// x=PositiveMod(2,8)=2 and y=PositiveMod(3,8)=3, so the index is 2+8*3=26.
    /// </summary>
    public static int PatternIndex(Vector3Int p,int seed)=>
        PositiveMod(p.x+(seed&7),PatternSide)+PatternSide*PositiveMod(p.y+((seed>>3)&7),PatternSide);
    /// <summary>
    /// Keeps negative cells in 0..d-1: -3 with d=8 gives (-3+8)%8=5.
    /// </summary>
    static int PositiveMod(int n,int d)=>(n%d+d)%d;
    // Цвет точки атласа: канал R -> маска (ряд), G/B -> фрагмент 8×8.
    public Color PatternColor(int mask,int pattern)=>connectedSprites!=null&&connectedSprites.Length==1024&&connectedSprites[mask*64+pattern]
        ?new Color((mask+.5f)/16,(pattern%PatternSide+.5f)/PatternSide,(pattern/PatternSide+.5f)/PatternSide,1)
        :Color.white;
    // [Море Мечты] maskUp*1+maskRight*2+maskDown*4+maskLeft*8.
    [Header("Море Мечты: соединения и непрерывный рисунок")]
    [Tooltip("16 масок соседей × 64 фрагмента. Маска: верх=1, право=2, низ=4, лево=8.")]
    public Sprite[] connectedSprites=new Sprite[0];
    public override void GetTileData(Vector3Int p, ITilemap map, ref TileData data) {
        data.sprite = sprite; data.color = Color.white; data.transform = Matrix4x4.identity;
        // LockColor stops the tilemap's own colour from replacing the encoded colour set below.
        data.flags=TileFlags.LockColor; data.colliderType=Tile.ColliderType.Grid;
        if(connectedSprites==null||connectedSprites.Length!=1024)return;
        // Example: tiles above and below only give 1|4=5.
        int mask=
            (map.GetTile(p+Vector3Int.up)?1:0)|
            (map.GetTile(p+Vector3Int.right)?2:0)|
            (map.GetTile(p+Vector3Int.down)?4:0)|
            (map.GetTile(p+Vector3Int.left)?8:0);
        // A map without a GroundArea uses seed 0.
        var area=map.GetComponent<GroundArea>();int pattern=PatternIndex(p,area?area.artSeed:0);
        var candidate=connectedSprites[mask*64+pattern];
        if(candidate){data.sprite=candidate;data.color=PatternColor(mask,pattern);}
    }
    public override void RefreshTile(Vector3Int p, ITilemap map) {
        // Neighbours are redrawn too, because a change here alters their masks.
        map.RefreshTile(p);
        map.RefreshTile(p+Vector3Int.up/*maskUp*/);
        map.RefreshTile(p+Vector3Int.right/*maskRight*/);
        map.RefreshTile(p+Vector3Int.down/*maskDown*/);
        map.RefreshTile(p+Vector3Int.left/*maskLeft*/);
    }
}
}
