// Stand-in for Unity's scripting API: grids and tilemaps (UnityEngine, UnityEngine.Tilemaps), written from how the scripts call them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Tilemaps;

namespace UnityEngine {
   public class GridLayout : Behaviour {
      public enum CellLayout { Rectangle = 0 }
      public enum CellSwizzle { XYZ = 0 }
      internal Vector3 size = new Vector3(1f, 1f, 0f);

      internal virtual GridLayout Layout => this;
      /// <summary>
      /// Has no setter here, while Unity's Grid lets scripts set cellSize.
      /// </summary>
      public Vector3 cellSize => Layout.size;
      /// <summary>
      /// Always zero here, while Unity's Grid has a settable cellGap.
      /// </summary>
      public Vector3 cellGap => Vector3.zero;
      public CellLayout cellLayout => CellLayout.Rectangle;
      public CellSwizzle cellSwizzle => CellSwizzle.XYZ;

      public Vector3 CellToWorld(Vector3Int cellPosition) {
         Vector3 s = cellSize, g = cellGap;
         return transform.TransformPoint(new Vector3(cellPosition.x * (s.x + g.x), cellPosition.y * (s.y + g.y), cellPosition.z * (s.z + g.z)));
      }
   }

   public sealed class Grid : GridLayout { }
}

namespace UnityEngine.Tilemaps {
   [Flags]
   public enum TileFlags { None = 0, LockColor = 1 }

   public struct TileData {
      public Sprite sprite { get; set; }
      public Color color { get; set; }
      public Matrix4x4 transform { get; set; }
      public TileFlags flags { get; set; }
      public Tile.ColliderType colliderType { get; set; }
   }

   public abstract class TileBase : ScriptableObject {
      public virtual void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData) { }
      public virtual void RefreshTile(Vector3Int position, ITilemap tilemap) => tilemap.RefreshTile(position);
   }

   public class Tile : TileBase {
      public enum ColliderType { None = 0, Sprite = 1, Grid = 2 }
      public Sprite sprite;
      public Color color = Color.white;
      public ColliderType colliderType = ColliderType.Sprite;
      /// <summary>
      /// Leaves tileData.flags at its incoming value, unlike Unity's Tile, which copies its own
      /// flags field.
      /// </summary>
      public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData) {
         tileData.sprite = sprite;
         tileData.color = color;
         tileData.transform = Matrix4x4.identity;
         tileData.colliderType = colliderType;
      }
   }

   public class ITilemap {
      readonly Tilemap map;
      internal ITilemap(Tilemap map) { this.map = map; }
      public T GetComponent<T>() => map.GetComponent<T>();
      public TileBase GetTile(Vector3Int position) => map.GetTile(position);
      public void RefreshTile(Vector3Int position) => map.RefreshData(position);
   }

   public sealed class TilemapRenderer : Renderer { }

   public sealed class Tilemap : GridLayout {
      public struct SyncTile {
         internal SyncTile(Vector3Int position, TileBase tile, TileData tileData) { this.position = position; this.tile = tile; this.tileData = tileData; }
         public Vector3Int position { get; }
         public TileBase tile { get; }
         public TileData tileData { get; }
      }

      public static event Action<Tilemap, SyncTile[]> tilemapTileChanged;

      readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
      readonly Dictionary<Vector3Int, TileData> data = new Dictionary<Vector3Int, TileData>();
      BoundsInt bounds;

      public Grid layoutGrid {
         get {
            for (Transform t = transform.parent; t != null; t = t.parent)
               if (t.GetComponent<Grid>() is Grid g && g) return g;
            return null;
         }
      }
      internal override GridLayout Layout { get { Grid g = layoutGrid; return g ? g : (GridLayout)this; } }
      public BoundsInt cellBounds => bounds;

      public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out TileBase t) && t ? t : null;
      public T GetTile<T>(Vector3Int position) where T : TileBase => GetTile(position) as T;
      public bool HasTile(Vector3Int position) => GetTile(position) != null;

      public void SetTiles(Vector3Int[] positionArray, TileBase[] tileArray) {
         if (positionArray == null || tileArray == null) throw new ArgumentNullException(positionArray == null ? nameof(positionArray) : nameof(tileArray));
         if (positionArray.Length != tileArray.Length) throw new ArgumentException("Length of positionArray and tileArray do not match");
         var previous = new Dictionary<Vector3Int, TileBase>();
         var changed = new List<Vector3Int>();
         for (int i = 0; i < positionArray.Length; i++) {
            Vector3Int p = positionArray[i];
            TileBase tile = tileArray[i] ? tileArray[i] : null, old = GetTile(p);
            if (ReferenceEquals(old, tile)) continue;
            if (tile == null) tiles.Remove(p);
            else { tiles[p] = tile; Grow(p); }
            if (!previous.ContainsKey(p)) { previous[p] = old; changed.Add(p); }
         }
         foreach (Vector3Int p in changed) {
            TileBase by = GetTile(p) ?? previous[p];
            if (by == null) { RefreshData(p); continue; }
            try { by.RefreshTile(p, new ITilemap(this)); }
            catch (Exception e) { Debug.LogException(e, this); }
         }
         Raise(changed);
      }

      public void ClearAllTiles() {
         var cleared = tiles.Keys.ToList();
         tiles.Clear();
         data.Clear();
         bounds = new BoundsInt();
         Raise(cleared);
      }

      public void CompressBounds() {
         if (tiles.Count == 0) { bounds = new BoundsInt(); return; }
         bool first = true;
         foreach (Vector3Int p in tiles.Keys) {
            if (first) { bounds = new BoundsInt(p, new Vector3Int(1, 1, 1)); first = false; }
            else Grow(p);
         }
      }

      public void RefreshAllTiles() {
         foreach (Vector3Int p in tiles.Keys.ToList()) RefreshData(p);
      }

      public int GetTilesRangeCount(Vector3Int startPosition, Vector3Int endPosition) => InRange(startPosition, endPosition).Count;

      public int GetTilesRangeNonAlloc(Vector3Int startPosition, Vector3Int endPosition, Vector3Int[] positions, TileBase[] tiles) {
         List<Vector3Int> found = InRange(startPosition, endPosition);
         int count = Math.Min(found.Count, Math.Min(positions.Length, tiles.Length));
         for (int i = 0; i < count; i++) { positions[i] = found[i]; tiles[i] = GetTile(found[i]); }
         return count;
      }

      public int GetUsedTilesCount() {
         var distinct = new HashSet<object>(ReferenceEqualityComparer.Instance);
         foreach (TileBase t in tiles.Values) if (t) distinct.Add(t);
         return distinct.Count;
      }

      List<Vector3Int> InRange(Vector3Int a, Vector3Int b) {
         int x0 = Math.Min(a.x, b.x), x1 = Math.Max(a.x, b.x), y0 = Math.Min(a.y, b.y), y1 = Math.Max(a.y, b.y), z0 = Math.Min(a.z, b.z), z1 = Math.Max(a.z, b.z);
         return tiles.Keys.Where(p => p.x >= x0 && p.x <= x1 && p.y >= y0 && p.y <= y1 && p.z >= z0 && p.z <= z1 && GetTile(p) != null)
            .OrderBy(p => p.z).ThenBy(p => p.y).ThenBy(p => p.x).ToList();
      }

      void Grow(Vector3Int p) {
         if (bounds.xMax - bounds.xMin <= 0 || bounds.yMax - bounds.yMin <= 0 || bounds.zMax - bounds.zMin <= 0) {
            bounds = new BoundsInt(p, new Vector3Int(1, 1, 1));
            return;
         }
         int xMin = Math.Min(bounds.xMin, p.x), yMin = Math.Min(bounds.yMin, p.y), zMin = Math.Min(bounds.zMin, p.z);
         int xMax = Math.Max(bounds.xMax, p.x + 1), yMax = Math.Max(bounds.yMax, p.y + 1), zMax = Math.Max(bounds.zMax, p.z + 1);
         bounds = new BoundsInt(new Vector3Int(xMin, yMin, zMin), new Vector3Int(xMax - xMin, yMax - yMin, zMax - zMin));
      }

      internal void RefreshData(Vector3Int position) {
         TileBase tile = GetTile(position);
         if (tile == null) { data.Remove(position); return; }
         var d = new TileData { color = Color.white, transform = Matrix4x4.identity };
         try { tile.GetTileData(position, new ITilemap(this), ref d); }
         catch (Exception e) { Debug.LogException(e, this); }
         data[position] = d;
      }

      void Raise(List<Vector3Int> changed) {
         if (changed.Count == 0 || tilemapTileChanged == null) return;
         SyncTile[] sync = changed.Select(p => new SyncTile(p, GetTile(p), data.TryGetValue(p, out TileData d) ? d : default)).ToArray();
         foreach (Action<Tilemap, SyncTile[]> handler in tilemapTileChanged.GetInvocationList()) {
            try { handler(this, sync); }
            catch (Exception e) { Debug.LogException(e); }
         }
      }
   }
}
