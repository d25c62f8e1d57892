/*
 * Stores one level as an asset and derives counts and effective settings from its placed objects.
 * CrystalCount and PartCount count only objects whose prefab carries a Pickup of the matching
 * kind, and EffectiveStarTimes picks the override, the rules' times or the default in that order.
 * ValidateData gathers every problem as a readable message instead of stopping at the first, and
 * LevelLayoutLoader refuses to load while any remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using MissionMoon.Core;

namespace MissionMoon
{
    /// <summary>
    /// Меняемые части уровня: настройки лабиринта, тайлы, объекты и правила.
    /// </summary>
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "Kolobok", "Kolobok.Runtime", "LevelData")]
    public sealed class LevelData : ScriptableObject
    {
        public int formatVersion = 1;
        public string levelId = "";

        public MazeSettings mazeSettings;
        public LevelRules rules;
        [HideInInspector] public StarTimes starTimes = StarTimes.Default;
        /// <summary>
        /// starTimes is read only when this flag is set; see EffectiveStarTimes.
        /// </summary>
        [HideInInspector] public bool overrideStarTimes;
        [HideInInspector] public CrystalGoals crystalGoals = new CrystalGoals(3, 4, 5);
        [HideInInspector] public bool overrideCrystalGoals;
        public MovementProfile movement;
        public TileBase groundBrush;
        public Vector3 entrance;
        public Vector3Int areaMin;
        /// <summary>
        /// The default 36×19 area at depth 1 passes the area check in ValidateData and matches the
        /// default kill bounds.
        /// </summary>
        public Vector3Int areaSize = new Vector3Int(36, 19, 1);
        public Vector2 killBoundsMin;
        public Vector2 killBoundsMax = new Vector2(36f, 19f);
        /// <summary>Thresholds derived from the number of crystals on the level.</summary>
        public CrystalGoals EffectiveCrystalGoals => CrystalGoals.ForTotal(CrystalCount);

        public int PartCount { get { int c = 0; if (objects != null) foreach (var o in objects) if (o != null && o.prefab && o.prefab.GetComponent<Pickup>() && o.pickupKind == PickupKind.Part) c++; return c; } }

        public LevelTileData[] tiles = new LevelTileData[0];
        public LevelObjectData[] objects = new LevelObjectData[0];

        public StarTimes EffectiveStarTimes => overrideStarTimes ? starTimes : (rules ? rules.starTimes : StarTimes.Default);

        public int CrystalCount
        {
            get
            {
                int count = 0;
                if (objects != null)
                    foreach (var o in objects)
                        if (o != null && o.prefab && o.prefab.GetComponent<Pickup>() && o.pickupKind == PickupKind.Crystal)
                            count++;
                return count;
            }
        }

        void OnValidate()
        {
            // In the editor an empty ID is replaced by a fresh 32-hex-digit GUID, so each asset
            // gets a lasting ID for save data to key on.
            if (string.IsNullOrEmpty(levelId)) levelId = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// With requirePlayable false only the gameplay rules are skipped (crystal count and goals,
        /// non-empty ground, part and exit counts); structural checks always run.
        /// </summary>
        public List<string> ValidateData(bool requirePlayable = true)
        {
            var issues = new List<string>();
            if (formatVersion != 1) issues.Add("Неизвестная версия данных уровня.");
            if (string.IsNullOrEmpty(levelId)) issues.Add("У уровня нет постоянного ID.");
            if (!rules) issues.Add("В данных уровня не назначены правила (Rules).");
            if (requirePlayable && CrystalCount < 5) issues.Add("На уровне нужно минимум 5 кристаллов.");
            if (requirePlayable)
            {
                var goals = EffectiveCrystalGoals;
                if (!goals.IsValid(CrystalCount)) issues.Add("Пороги звёзд: 0 < бронза < серебро < золото ≤ количество кристаллов.");
            }
            if (!movement) issues.Add("В данных уровня не назначен профиль движения (Movement).");
            if (!groundBrush) issues.Add("В данных уровня не назначена кисть грунта (Ground Brush).");
            if (areaMin.z != 0 || areaSize.x <= 0 || areaSize.y <= 0 || areaSize.z != 1)
                issues.Add("Некорректные границы игровой области.");
            if (killBoundsMax.x <= killBoundsMin.x || killBoundsMax.y <= killBoundsMin.y)
                issues.Add("Некорректные границы поражения.");
            var positions = new HashSet<Vector3Int>();
            if (tiles == null) issues.Add("Нет массива тайлов грунта.");
            else if (tiles.Length == 0) { if (requirePlayable) issues.Add("Уровень не содержит грунта."); }
            else
            {
                int invalidTiles = 0;
                foreach (var t in tiles)
                    if (t == null || !t.tile || t.position.z != 0 || !positions.Add(t.position))
                        invalidTiles++;
                if (invalidTiles > 0)
                    issues.Add("Не загружены или некорректны тайлы грунта: " + invalidTiles +
                               ". Проверьте назначение тайлов в данных уровня.");
            }

            var ids = new HashSet<string>();
            int parts = 0, exits = 0;
            if (objects == null) issues.Add("Нет массива объектов.");
            else foreach (var o in objects)
            {
                // Null objects or missing prefabs are reported and skipped, so the lookups below
                // never touch them.
                if (o == null || !o.prefab) { issues.Add("У объекта не назначен префаб."); continue; }
                var pickup = o.prefab.GetComponent<Pickup>();
                if (pickup)
                {
                    // Pickup IDs must be unique across all pickups of the level; objects without a
                    // Pickup need no ID.
                    if (string.IsNullOrEmpty(o.pickupId) || !ids.Add(o.pickupId)) issues.Add("Пустой или повторный ID предмета.");
                    if (o.pickupKind == PickupKind.Part) parts++;
                }
                // Exits are prefabs carrying LevelExit, whether or not they are pickups.
                if (o.prefab.GetComponent<LevelExit>()) exits++;
            }
            // E.g. 3 parts with 2 portals fail, and 0 parts fail even with one portal.
            if (requirePlayable && (parts < 1 || parts > 5 || exits != 1))
                issues.Add("Нужны от 1 до 5 деталей и один портал.");
            return issues;
        }
    }
}
