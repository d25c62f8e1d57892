/*
 * Loads a LevelData into the scene's existing GameLevel containers. Awake picks the preview level
 * or the GameLevel's data, passes it through GameNavigation.EnterGame and calls Load; Load
 * validates, clears old objects, copies settings, rebuilds ground tiles, spawns objects relative
 * to the grid origin and reconfigures LunarSpace in the same scene. Any failure is caught in
 * Awake, which sets LoadFailed and disables the session rather than letting it run on a half-built
 * level.
 */
using System;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace MissionMoon
{
    /// <summary>Подставляет данные выбранного LevelData в уже настроенные контейнеры сцены.</summary>
    [DefaultExecutionOrder(-400)]
    [RequireComponent(typeof(GameLevel))]
    public sealed class LevelLayoutLoader : MonoBehaviour
    {
        public LevelData previewLevel;
        public LevelCatalog catalog;
        public GameSession session;
        public bool LoadFailed { get; private set; }

        void Awake()
        {
            try
            {
                var level = GetComponent<GameLevel>();
                var data = previewLevel ? previewLevel : (level ? level.data : null);
                data = GameNavigation.EnterGame(data);
                Load(data);
            }
            catch (Exception e)
            {
                LoadFailed = true;
                Debug.LogException(e, this);
                if (session)
                {
                    session.enabled = false;
                    if (session.hud) session.hud.ShowError(e.Message);
                }
            }
        }

        // Optional callbacks replace Instantiate/Destroy for the level's objects.
        public void Load(LevelData data, Func<GameObject,Transform,GameObject> instantiate = null, Action<GameObject> destroy = null, bool requirePlayable = true)
        {
            if (!data) throw new InvalidOperationException("Не выбран файл данных уровня.");
            var issues = data.ValidateData(requirePlayable);
            // Passing validation guarantees non-null tile entries, objects and prefabs, which the
            // loops below rely on.
            if (issues.Count > 0) throw new InvalidOperationException(string.Join("\n", issues));
            var level = GetComponent<GameLevel>();
            if (!level.ground || !level.entrance || !level.objectsRoot)
                throw new InvalidOperationException("У игровой сцены не назначены контейнеры уровня.");

            // Walks children backwards since removal shifts later indices. In play mode Destroy
            // waits until the end of the frame, so the child is hidden and detached first to leave
            // objectsRoot at once.
            for (int i = level.objectsRoot.childCount - 1; i >= 0; i--)
            {
                var child = level.objectsRoot.GetChild(i).gameObject;
                if (destroy != null) destroy(child);
                else if (Application.isPlaying) { child.SetActive(false); child.transform.SetParent(null, false); Destroy(child); }
                else DestroyImmediate(child);
            }

            level.data = data;
            level.rules = data.rules;
            level.movement = data.movement;
            level.groundBrush = data.groundBrush;
            level.killBoundsMin = data.killBoundsMin;
            level.killBoundsMax = data.killBoundsMax;

            var ground = level.ground.GetComponent<GroundArea>();
            if (!ground) throw new InvalidOperationException("На сцене не назначен GroundArea грунта.");
            ground.minX = data.areaMin.x; ground.minY = data.areaMin.y;
            ground.width = data.areaSize.x; ground.height = data.areaSize.y;
            // The seed falls back to 0 without maze settings.
            ground.artSeed = data.mazeSettings != null ? data.mazeSettings.seed : 0;
            var groundBrush = data.groundBrush as GroundSpriteTile;
            var groundRenderer = level.ground.GetComponent<TilemapRenderer>();
            // The material is swapped only for a GroundSpriteTile brush whose appearance has a
            // ground material; otherwise the renderer keeps its own.
            if (groundRenderer && groundBrush && groundBrush.appearance && groundBrush.appearance.groundMaterial)
                groundRenderer.sharedMaterial = groundBrush.appearance.groundMaterial;

            var positions = new Vector3Int[data.tiles.Length];
            var tilesToPlace = new TileBase[data.tiles.Length];
            for (int i = 0; i < tilesToPlace.Length; i++)
            {
                positions[i] = data.tiles[i].position;
                tilesToPlace[i] = data.tiles[i].tile;
            }
            // Clearing first drops the previous level's tiles; CompressBounds then shrinks the
            // tilemap bounds to the tiles just set.
            level.ground.ClearAllTiles();
            level.ground.SetTiles(positions, tilesToPlace);
            level.ground.CompressBounds();
            level.ground.RefreshAllTiles();
            // Data positions are relative to cell 0's world position: with the origin at (-18,
            // -9.5, 0), an entrance of (2, 3, 0) lands at (-16, -6.5, 0).
            var gridOrigin = level.ground.CellToWorld(Vector3Int.zero);
            level.entrance.position = gridOrigin + data.entrance;

            foreach (var o in data.objects)
            {
                var item = instantiate != null ? instantiate(o.prefab, level.objectsRoot)
                                               : Instantiate(o.prefab, level.objectsRoot);
                item.name = o.name;
                item.transform.position = gridOrigin + o.position;
                item.transform.rotation = o.rotation;
                item.transform.localScale = o.scale;
                var spawn = item.GetComponent<LevelSpawn>();
                // Each spawned object gets a LevelSpawn recording its source prefab, added when
                // the prefab lacks one.
                if (!spawn) spawn = item.AddComponent<LevelSpawn>();
                spawn.sourcePrefab = o.prefab;
                var pickup = item.GetComponent<Pickup>();
                if (pickup)
                {
                    pickup.id = o.pickupId;
                    pickup.kind = o.pickupKind;
                    pickup.element = o.element;
                }
            }

            // The hero is moved to the entrance only in edit mode.
            if (!Application.isPlaying && session && session.hero) session.hero.transform.position = level.entrance.position;
            foreach (var sky in FindObjectsByType<LunarSpace>(FindObjectsSortMode.None))
                if (sky.gameObject.scene == gameObject.scene) sky.Configure(data);
            // Pushes all transform changes to 2D physics now, so colliders match their new
            // positions before the next simulation step or query.
            Physics2D.SyncTransforms();
        }
    }
}
