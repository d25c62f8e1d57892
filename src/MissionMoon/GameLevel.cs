/*
 * Describes one placed level: its ground Tilemap, entrance, pickup container, rules and movement
 * profile. It converts between Unity world positions and level-local coordinates whose origin is
 * the world position of Tilemap cell (0,0). ReadGrid turns the painted ground into a SolidGrid and
 * throws on layouts it cannot represent. ValidateLevel runs ReadGrid together with scene checks
 * and collects every problem as a message instead of throwing. StarTimes and LevelId take the
 * LevelData asset first and fall back to LevelRules.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using MissionMoon.Core;

namespace MissionMoon
{
    /// <summary>Одна копия уровня: Tilemap — источник проверенной солидной клетки.</summary>
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "Kolobok", "Kolobok.Runtime", "PrototypeLevel")]
    public sealed class GameLevel : MonoBehaviour
    {
        public LevelData data;

        public Tilemap ground;
        public Transform entrance, objectsRoot;
        public Vector2 killBoundsMin = new Vector2(-3, -4), killBoundsMax = new Vector2(39, 23);

        public LevelRules rules;
        public MovementProfile movement;
        /// <summary>
        /// The lookup falls through LevelData, then LevelRules, then StarTimes.Default.
        /// </summary>
        public StarTimes StarTimes { get { return data ? data.EffectiveStarTimes : (rules ? rules.starTimes : StarTimes.Default); } }
        /// <summary>
        /// Unlike StarTimes there is no default, so either data or rules must be assigned.
        /// </summary>
        public string LevelId { get { return data ? data.levelId : rules.levelId; } }

        public TileBase groundBrush;

        /// <summary>Начало клетчатого мира: левый нижний угол Tilemap.</summary>
        public Vector2 Origin { get { return ground.CellToWorld(Vector3Int.zero); } }
        /// <summary>Перевод мировой точки в локальные координаты уровня.</summary>
        public V2 ToCore(Vector2 world) { Vector2 local = world - Origin; return new V2(local.x, local.y); }
        /// <summary>
        /// Inverse of ToCore. With the origin at (-5, 2), the local point (3, 1) maps to the world
        /// point (-2, 3).
        /// </summary>
        public Vector2 ToWorld(V2 local) { return Origin + new Vector2(local.X, local.Y); }

        /// <summary>Читает из Unity-сетки только реально заполненные клетки грунта.</summary>
        public SolidGrid ReadGrid()
        {
            // Failures here are thrown as InvalidOperationException, and ValidateLevel turns their
            // messages into issues.
            if (!ground || !ground.layoutGrid) throw new System.InvalidOperationException("У уровня нет Tilemap грунта.");
            GridLayout layout = ground.layoutGrid;
            Vector3 scale = ground.transform.lossyScale;
            // Квадратная сетка допустима. Перенос можно сравнивать границами
            // клеток, но вращение и масштаб требуют отдельного согласованного
            // Transform-слоя, а не первого численного обхода.
            if (Mathf.Abs(layout.cellSize.x - 1f) > 1e-5f || Mathf.Abs(layout.cellSize.y - 1f) > 1e-5f || scale != Vector3.one || Quaternion.Angle(ground.transform.rotation, Quaternion.identity) > .001f || layout.cellLayout != GridLayout.CellLayout.Rectangle || (layout.cellGap.sqrMagnitude > 1e-5f || layout.cellSwizzle != GridLayout.CellSwizzle.XYZ))
                throw new System.InvalidOperationException("Контроллер v0.1 требует квадратную сетку 1×1, без поворота, масштаба и промежутков. Перенос сетки допустим.");
            List<Cell> cells = TilemapCells.Read(ground);
            // A ground Tilemap with no painted cells is rejected.
            if (cells.Count == 0) throw new System.InvalidOperationException("Tilemap грунта пустая.");
            GroundArea area = ground.GetComponent<GroundArea>();
            List<RoundedCell> roundedGround = new List<RoundedCell>();
            // Each painted cell is checked for a RoundedGroundTile, and its corner is recorded
            // alongside the cell.
            for (int i = 0; i < cells.Count; i++)
            {
                RoundedGroundTile roundedTile = ground.GetTile(new Vector3Int(cells[i].X, cells[i].Y, 0)) as RoundedGroundTile;
                if (roundedTile) roundedGround.Add(new RoundedCell(cells[i], roundedTile.corner));
            }
            // The playable area is optional and stays null when the Tilemap has no GroundArea
            // component.
            return new SolidGrid(cells, area ? area.ToCore() : null, roundedGround);
        }

        public List<string> ValidateLevel()
        {
            List<string> issues = new List<string>();
            if (!entrance) issues.Add("Не назначен вход.");
            if (!objectsRoot) issues.Add("Не назначен контейнер предметов.");
            if (!rules) issues.Add("Не назначены правила уровня.");
            if (!movement) issues.Add("Не назначен профиль движения.");
            // The radius plus skin must stay below .49, which keeps the padded diameter under one
            // cell. The jump start time must lie between 0 and 0.35.
            if (movement) { if (movement.radius <= 0f || movement.radius + movement.skin >= .49f || movement.speed <= 0f || movement.acceleration <= 0f || movement.minimumJumpHeight <= 0f || movement.gravity <= 0f || movement.terminalSpeed <= 0f || movement.jumpStartTime < 0f || movement.jumpStartTime > .35f) issues.Add("Проверьте параметры движения и прыжка."); }
            SolidGrid space = null; try { space = ReadGrid(); } catch (System.Exception ex) { issues.Add(ex.Message); }
            // With flatFeet, the padded radius and side padding must fit through TryFitFlat.
            // Otherwise the bare radius circle must not overlap the ground beyond a tolerance of
            // .0001.
            if (space != null && entrance && movement && !(movement.flatFeet ? GridSweep.TryFitFlat(space, ToCore(entrance.position), movement.radius + movement.skin, movement.sideWallPadding, out _) : !space.Overlaps(ToCore(entrance.position), movement.radius, .0001f))) issues.Add("Вход пересекает грунт или слишком узок для бокового отступа.");
            if (space != null && entrance && !space.IsPlayable(ToCore(entrance.position))) issues.Add("Вход находится за игровой областью Ground Area.");
            if (entrance && movement)
            {
                // Пересечение с любым триггером опасности является ошибкой.
                Physics2D.SyncTransforms(); List<Collider2D> touching = new List<Collider2D>();
                // SyncTransforms pushes moved transforms into the physics scene first, so the
                // overlap sees current collider positions. Triggers are included because hazards
                // may be triggers.
                ContactFilter2D filter = new ContactFilter2D { useTriggers = true }; Physics2D.OverlapCircle(entrance.position, movement.radius, filter, touching);
                foreach (Collider2D collider in touching) if (collider && collider.GetComponentInParent<Hazard>()) { issues.Add("Вход пересекает опасность."); break; }
            }
            if (objectsRoot)
            {
                HashSet<string> ids = new HashSet<string>(); int parts = 0;
                foreach (Pickup item in objectsRoot.GetComponentsInChildren<Pickup>(true))
                {
                    // A missing id and a repeated id produce the same message, named after the
                    // object.
                    if (string.IsNullOrEmpty(item.id) || !ids.Add(item.id)) issues.Add("Пустой или повторный ID: " + item.name);
                    if (item.kind == PickupKind.Part) parts++;
                    // Each pickup is tested as a circle of radius 0.1 against the ground.
                    if (space != null && space.Overlaps(ToCore(item.transform.position), .1f, .0001f)) issues.Add("Предмет внутри грунта: " + item.name);
                }
                if (parts < 1 || parts > 5) issues.Add("Для этого прототипа требуется от 1 до 5 деталей.");
                // Exactly one LevelExit is required, counting inactive objects.
                if (objectsRoot.GetComponentsInChildren<LevelExit>(true).Length != 1) issues.Add("Нужен ровно один портал.");
            }
            return issues;
        }
        private void OnDrawGizmos()
        {
            if (!entrance) return;
            // Without a movement profile the gizmo falls back to a radius of .36.
            Gizmos.color = new Color(.8f, .65f, .2f); Gizmos.DrawWireSphere(entrance.position, movement ? movement.radius : .36f);
        }
    }
}
