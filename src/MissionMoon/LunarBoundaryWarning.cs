/*
 * Shows a warning text and a red screen tint when the player's position rises above a height taken
 * from the ground tilemap. RefreshHeight scans the ground cells for the highest filled row and
 * caches that result until the tilemap, its cell bounds or a tile-change event marks it stale. It
 * also raises the top of the level's kill bounds so it stays above the warning zone. While a
 * session can play, Update refreshes the height each frame and eases Intensity toward a 0–1 target
 * that drives both the text and the tint.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

namespace MissionMoon
{
    public sealed class LunarBoundaryWarning : MonoBehaviour
    {
        [Header("Высота предупреждения")]
        [Tooltip("Предупреждение начинается на этой высоте над верхней поверхностью самого высокого тайла уровня.")]
        [InspectorName("Тайлов над верхней платформой"), Min(0)] public float tilesAboveHighestPlatform = 5;
        [InspectorName("Плавное усиление, тайлы"), Min(0.1f)] public float fadeSpanTiles = 2;
        public LunarRabbitMotor motor;
        public Text warning;
        public BoundaryTintGraphic tint;
        public float HighestPlatform { get; private set; }
        /// <summary>
        /// Negative offsets are clamped to zero, so the warning never starts below the highest
        /// platform.
        /// </summary>
        public float WarningHeight { get { return HighestPlatform + Mathf.Max(0, tilesAboveHighestPlatform); } }
        public float Intensity { get; private set; }
        Tilemap sampledGround;
        BoundsInt sampledBounds;
        /// <summary>
        /// Starts true so that the first RefreshHeight always scans the tilemap.
        /// </summary>
        bool heightDirty = true;

        void OnEnable() { Tilemap.tilemapTileChanged += TilesChanged; }
        void OnDisable() { Tilemap.tilemapTileChanged -= TilesChanged; }
        /// <summary>
        /// The tile-change event is static and fires for every tilemap, so only changes to the
        /// sampled ground mark the cached height as stale.
        /// </summary>
        void TilesChanged(Tilemap map, Tilemap.SyncTile[] changes) { if (map == sampledGround) heightDirty = true; }

        public void RefreshHeight()
        {
            if (!motor || !motor.level || !motor.level.ground) return;
            var ground = motor.level.ground;
            if (ground != sampledGround) { sampledGround = ground; heightDirty = true; }
            // A change in cell bounds also forces a rescan, even when no change event was seen.
            if (!ground.cellBounds.Equals(sampledBounds)) { sampledBounds = ground.cellBounds; heightDirty = true; }
            if (heightDirty)
            {
                HighestPlatform = float.NegativeInfinity;
                // Adding 1 to a cell's row gives the top surface of that tile: a tile in row 7
                // gives a height of 8.
                foreach (var cell in TilemapCells.Read(ground)) HighestPlatform = Mathf.Max(HighestPlatform, cell.Y + 1);
                // An empty ground tilemap leaves the value at negative infinity, so it falls back
                // to 0.
                if (float.IsNegativeInfinity(HighestPlatform)) HighestPlatform = 0;
                heightDirty = false;
            }
            var kill = motor.level.killBoundsMax;
            // The kill bound is only ever raised, never lowered. For example, with the highest
            // platform at 8 and an offset of 5, the warning height is 13 and the kill top becomes
            // at least 17.
            kill.y = Mathf.Max(kill.y, WarningHeight + 4);
            motor.level.killBoundsMax = kill;
        }

        void Update()
        {
            if (!warning) return;
            bool playing = motor && motor.Model != null && motor.session && motor.session.CanPlay;
            // Outside play, the text, the intensity and the tint alpha are all cleared.
            if (!playing)
            {
                warning.text = "";
                Intensity = 0;
                if (tint) tint.color = new Color(0.34f, 0.015f, 0.04f, 0);
                return;
            }
            RefreshHeight();
            var p = motor.Model.Position;
            // With a warning height of 13 and a fade span of 2, Y=14 gives a target of 0.5. Y≤13
            // gives 0 and Y≥15 gives 1. The span is clamped to at least 0.1.
            float target = Mathf.InverseLerp(WarningHeight, WarningHeight + Mathf.Max(0.1f, fadeSpanTiles), p.Y);
            // Unscaled time keeps the fade running while the game is paused. At 2 per second, a
            // full change takes half a second.
            Intensity = Mathf.MoveTowards(Intensity, target, Time.unscaledDeltaTime * 2);
            // The text stays visible while the intensity fades out, until it drops to 0.05 or
            // below.
            warning.text = p.Y >= WarningHeight || Intensity > 0.05f ? "Осторожно! Не улети!" : "";
            // The tint alpha peaks at 0.65 when the intensity is full.
            if (tint) tint.color = new Color(0.34f, 0.015f, 0.04f, Intensity * 0.65f);
        }
    }
}
