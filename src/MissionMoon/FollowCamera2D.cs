/*
 * Moves an orthographic camera toward the target plus an offset, smoothing with SmoothDamp on
 * unscaled time. The ideal frame is first clamped to the bounds of the level's ground tilemap with
 * CameraFrame.InsideLevel. It is then adjusted with CameraFrame.KeepVisible against the safe
 * viewport fractions, using the movement radius plus visualPadding. Ground bounds are cached from
 * the occupied cells and rescanned only when the tilemap changes or a tile-change event marks them
 * dirty. The first frame, and any target jump of more than 8 units, resets the camera onto the
 * desired frame before smoothing.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using MissionMoon.Core;

namespace MissionMoon
{
    /// <summary>Мягкая 2D-камера с проверкой границ уровня.</summary>
    [DefaultExecutionOrder(100)]
    public sealed class FollowCamera2D : MonoBehaviour
    {
        public Transform target;
        public Vector2 offset = new Vector2(0, 0.5f);
        [Tooltip("Использовать общую настройку камеры из Movement. Отключите для отдельной настройки этой камеры.")]
        public bool useMovementProfile = true;
        [Min(0.01f)] public float smoothTime = 0.28f;
        [Tooltip("Следовать за зайцем с учётом границ уровня.")]
        public bool useLevelEdges = true;
        [Min(0)] public float outsidePadding = 0.4f;
        public GameLevel level;
        [Tooltip("Запас видимости под верхней панелью и над экранными кнопками.")]
        public Vector2 safeViewportMin = new Vector2(0.08f, 0.14f);
        [Tooltip("Запас видимости под верхней панелью и над экранными кнопками.")]
        public Vector2 safeViewportMax = new Vector2(0.92f, 0.82f);
        [Min(0)] public float visualPadding = 0.18f;
        /// <summary>
        /// The target position from the previous frame, used to spot jumps.
        /// </summary>
        private Vector3 lastTarget;
        private Vector3 velocity;
        private bool positioned;
        private Tilemap sampledGround;
        /// <summary>
        /// Starts true so the first read scans the tilemap.
        /// </summary>
        private bool boundsDirty = true;
        private bool hasBounds;
        private Vector2 localMin;
        private Vector2 localMax;
        private Camera view;

        private void Awake()
        {
            view = GetComponent<Camera>();
            // The event is static, so OnDestroy removes the handler to keep it from outliving this
            // component.
            Tilemap.tilemapTileChanged += TilesChanged;
        }

        private void OnDestroy()
        {
            Tilemap.tilemapTileChanged -= TilesChanged;
        }

        /// <summary>
        /// Only changes to the current level's ground mark the bounds dirty; changes to other
        /// tilemaps are ignored.
        /// </summary>
        private void TilesChanged(Tilemap map, Tilemap.SyncTile[] changes)
        {
            if (level && map == level.ground)
            {
                boundsDirty = true;
            }
        }

        private bool ReadBounds(out Vector2 min, out Vector2 max)
        {
            min = max = Vector2.zero;
            if (!level || !level.ground)
            {
                return false;
            }

            Tilemap ground = level.ground;
            if (sampledGround != ground || boundsDirty)
            {
                sampledGround = ground;
                boundsDirty = false;
                hasBounds = false;
                // Each cell spans X to X+1 and Y to Y+1, so cells at x 2 and x 5 give a local x
                // range from 2 to 6.
                foreach (Cell c in TilemapCells.Read(ground))
                {
                    if (!hasBounds)
                    {
                        localMin = new Vector2(c.X, c.Y);
                        localMax = new Vector2(c.X + 1, c.Y + 1);
                        hasBounds = true;
                    }
                    else
                    {
                        localMin = new Vector2(Mathf.Min(localMin.x, c.X), Mathf.Min(localMin.y, c.Y));
                        localMax = new Vector2(Mathf.Max(localMax.x, c.X + 1), Mathf.Max(localMax.y, c.Y + 1));
                    }
                }
            }

            // An empty ground tilemap has no bounds, so level clamping is skipped.
            if (!hasBounds)
            {
                return false;
            }

            // All four corners are transformed, so a rotated or mirrored tilemap still gives a
            // correct axis-aligned box. Bit 0 of i picks max x and bit 1 picks max y.
            for (int i = 0; i < 4; i++)
            {
                Vector3 world = ground.transform.TransformPoint(new Vector3(
                    (i & 1) == 0 ? localMin.x : localMax.x,
                    (i & 2) == 0 ? localMin.y : localMax.y,
                    0));
                if (i == 0)
                {
                    min = max = world;
                    continue;
                }

                min = new Vector2(Mathf.Min(min.x, world.x), Mathf.Min(min.y, world.y));
                max = new Vector2(Mathf.Max(max.x, world.x), Mathf.Max(max.y, world.y));
            }

            return true;
        }

        private Vector3 DesiredFrame(Vector3 point)
        {
            Vector3 candidate = point + (Vector3)offset;
            candidate.z = -10;
            if (useLevelEdges && view && view.orthographic && ReadBounds(out Vector2 min, out Vector2 max))
            {
                // The horizontal half-extent is orthographicSize times aspect; the vertical one is
                // orthographicSize.
                candidate.x = CameraFrame.InsideLevel(candidate.x,
                    view.orthographicSize * view.aspect, min.x, max.x, outsidePadding);
                candidate.y = CameraFrame.InsideLevel(candidate.y,
                    view.orthographicSize, min.y, max.y, outsidePadding);
            }

            // The visibility adjustment runs after the level clamp, so its result decides the
            // final position.
            return VisibleFrame(candidate, point);
        }

        private Vector3 VisibleFrame(Vector3 position, Vector3 point)
        {
            if (view && view.orthographic)
            {
                // Without a movement profile, the radius falls back to 0.46; with the default
                // padding this gives 0.64 units around the target.
                float radius = (level && level.movement ? level.movement.radius : 0.46f) + visualPadding;
                position.x = CameraFrame.KeepVisible(position.x, point.x,
                    view.orthographicSize * view.aspect, radius, safeViewportMin.x, safeViewportMax.x);
                position.y = CameraFrame.KeepVisible(position.y, point.y,
                    view.orthographicSize, radius, safeViewportMin.y, safeViewportMax.y);
            }
            position.z = -10;
            return position;
        }

        private void LateUpdate()
        {
            if (!target)
            {
                return;
            }

            if (!view)
            {
                view = GetComponent<Camera>();
            }
            Vector3 point = target.position;
            Vector3 current = transform.position;
            // Вход и телепорт ставят камеру сразу.
            if (!positioned || Vector2.Distance(lastTarget, point) > 8)
            {
                current = DesiredFrame(point);
                positioned = true;
                // Clearing the velocity stops motion from before the jump from carrying over into
                // the smoothing.
                velocity = Vector3.zero;
            }

            // When no unscaled time has passed, the position stays as it is. The movement
            // profile's cameraSmoothTime is used when it is enabled and present, and the speed has
            // no upper limit.
            current = Time.unscaledDeltaTime > 0
                ? Vector3.SmoothDamp(current, DesiredFrame(point), ref velocity,
                    useMovementProfile && level && level.movement
                        ? level.movement.cameraSmoothTime
                        : smoothTime,
                    float.PositiveInfinity, Time.unscaledDeltaTime)
                : current;

            // The smoothed position goes through the same visibility adjustment, because smoothing
            // on its own trails behind the target.
            current = VisibleFrame(current, point);

            lastTarget = point;
            current.z = -10;
            transform.position = current;
            // Rotation is reset every frame to keep the view axis-aligned, which the per-axis
            // frame math relies on.
            transform.rotation = Quaternion.identity;
        }
    }
}
