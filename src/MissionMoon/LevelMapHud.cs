/*
 * Draws the ground tilemap as a wall outline in two views: a circular minimap that follows the
 * hero, and a map window that is laid out next to its legend. Initialize resolves the canvas
 * references, scans level objects, builds a MazeMapGeometry and subscribes to tilemap edits. After
 * that, LateUpdate calls Refresh every frame. Refresh rebuilds the geometry only when the ground
 * changed or the wall style setting differs, rereads markers, and shows one view depending on
 * session.MapOpen. Each view computes a MapProjection of centre, scale and angle and passes lines
 * and markers to Paint. Nothing runs until Initialize has set the session.
 */
using System;
using System.Collections.Generic;
using MissionMoon.Core;
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>
    /// Two views of one cached maze boundary: permanent HUD and modal map.
    /// </summary>
    [DefaultExecutionOrder(150)]
    public sealed class LevelMapHud : MonoBehaviour
    {
        /// <summary>
        /// Assigned once in Initialize; its presence also acts as the initialized flag that
        /// Initialize and Refresh check before doing anything.
        /// </summary>
        GameSession session;
        /// <summary>
        /// Edits to this tilemap mark the geometry dirty, and its transform defines the local space
        /// that every map coordinate uses.
        /// </summary>
        UnityEngine.Tilemaps.Tilemap ground;
        [Header("Сохранённые объекты Canvas — положение меняется только в редакторе")]
        public MapSettings settings;
        public RectTransform minimap;
        public GameObject mapWindow;
        public MapStrokeGraphic miniContours, fullContours;
        public MapMarkerGraphic miniMarkers, fullMarkers;
        public Button enlarge, close;
        /// <summary>
        /// Found by the names "Card" and "Legend" under the map window; when either is null, the
        /// full map falls back to fitting its root rect.
        /// </summary>
        RectTransform fullCard, fullLegend;
        /// <summary>
        /// Direct RectTransform children of the legend, measured every frame the map is open to
        /// size the legend area.
        /// </summary>
        RectTransform[] legendItems = new RectTransform[0];
        /// <summary>
        /// Starts true and is set by TilesChanged; RebuildGeometry clears it.
        /// </summary>
        bool geometryDirty = true;
        /// <summary>
        /// These start empty so that loops over them run zero times until ScanObjects replaces
        /// them.
        /// </summary>
        Pickup[] pickups = new Pickup[0];
        LevelExit[] goals = new LevelExit[0];
        Hazard[] dangers = new Hazard[0];
        /// <summary>
        /// Reused list that ReadMarkers clears and refills each frame; exposed read-only as
        /// LiveMarkers.
        /// </summary>
        readonly List<MapMark> markers = new List<MapMark>();
        /// <summary>
        /// Scratch list for the minimap's spatial query; cleared before each query.
        /// </summary>
        readonly List<MapSegment> localLines = new List<MapSegment>();
        /// <summary>
        /// drawnMin/drawnMax bound the wall line endpoints; fullMin/fullMax widen that box with
        /// object and entrance positions for the full map.
        /// </summary>
        V2 drawnMin, drawnMax, fullMin, fullMax;
        /// <summary>
        /// Style the current geometry was built with; Refresh rebuilds when settings.wallStyle
        /// differs, and SurfaceMark uses it for marker height.
        /// </summary>
        MapWallStyle builtStyle;
        /// <summary>
        /// Unscaled time before which ReadMarkers will not rescan the objects root.
        /// </summary>
        float scanAfter;

        /// <summary>
        /// Null until the first RebuildGeometry; Refresh returns early while it is null.
        /// </summary>
        public MazeMapGeometry Geometry { get; private set; }
        public int GeometryBuilds { get; private set; }
        public IReadOnlyList<MapMark> LiveMarkers => markers;
        public RectTransform MiniRoot { get; private set; }
        public GameObject FullRoot { get; private set; }
        /// <summary>
        /// Free space left and right of the map-plus-legend block; only updated in the
        /// card-and-legend layout.
        /// </summary>
        public Vector2 FullSideMargins { get; private set; }
        public MapProjection MiniProjection { get; private set; }
        public MapProjection FullProjection { get; private set; }

        /// <summary>
        /// Groups the layout root, the stroke graphics that share the wall lines, and the marker
        /// graphic of one view.
        /// </summary>
        sealed class Drawing
        {
            public RectTransform Root;
            public readonly List<MapStrokeGraphic> Strokes = new List<MapStrokeGraphic>();
            public MapMarkerGraphic Marks;
        }
        Drawing mini, full;

        void Awake() => ResolveBindings();

        /// <summary>
        /// Only fills references that are still unassigned. It looks for direct children named
        /// "Minimap" and "FullLabyrinthMap", then takes the first matching component inside each,
        /// inactive ones included. The first Button under the minimap becomes enlarge and the first
        /// under the window becomes close.
        /// </summary>
        public void ResolveBindings()
        {
            if (!minimap)
            {
                var found = transform.Find("Minimap");
                // The as-cast yields null when the child has a plain Transform, and
                // MissingBindings then reports minimap.
                if (found) minimap = found as RectTransform;
            }
            if (!mapWindow)
            {
                var found = transform.Find("FullLabyrinthMap");
                if (found) mapWindow = found.gameObject;
            }
            if (minimap)
            {
                if (!miniContours) miniContours = minimap.GetComponentInChildren<MapStrokeGraphic>(true);
                if (!miniMarkers) miniMarkers = minimap.GetComponentInChildren<MapMarkerGraphic>(true);
                if (!enlarge) enlarge = minimap.GetComponentInChildren<Button>(true);
            }
            if (mapWindow)
            {
                if (!fullContours) fullContours = mapWindow.GetComponentInChildren<MapStrokeGraphic>(true);
                if (!fullMarkers) fullMarkers = mapWindow.GetComponentInChildren<MapMarkerGraphic>(true);
                if (!close) close = mapWindow.GetComponentInChildren<Button>(true);
            }
        }

        /// <summary>
        /// Returns a comma-separated list of the references that are still null, or an empty string
        /// when all are set.
        /// </summary>
        string MissingBindings()
        {
            var missing = new List<string>();
            if (!settings) missing.Add("settings (Assets/Settings/Map/Map.asset)");
            if (!minimap) missing.Add("minimap");
            if (!mapWindow) missing.Add("mapWindow");
            if (!miniContours) missing.Add("miniContours");
            if (!fullContours) missing.Add("fullContours");
            if (!miniMarkers) missing.Add("miniMarkers");
            if (!fullMarkers) missing.Add("fullMarkers");
            if (!enlarge) missing.Add("enlarge");
            if (!close) missing.Add("close");
            return string.Join(", ", missing);
        }

        /// <summary>
        /// The order matters. The session is set before ScanObjects and RebuildGeometry because
        /// both read session.level. Objects are scanned before geometry so that their positions
        /// widen the full-map bounds. Canvas.ForceUpdateCanvases makes rect sizes current for the
        /// first Refresh. A throw leaves session unset, so a later call tries again.
        /// </summary>
        public void Initialize(GameSession owner, Font uiFont)
        {
            if (session) return;     // Safe when an owner calls again.
            ResolveBindings();
            var missing = MissingBindings();
            if (missing.Length > 0)
                throw new InvalidOperationException(
                    $"Не удалось подключить карту у Canvas '{name}'. Отсутствуют: {missing}.");
            session = owner;
            ground = session.level.ground;
            MiniRoot = minimap; FullRoot = mapWindow;
            // The drawing root is the contour graphic's parent, not minimap itself; its rect
            // supplies the sizes used for fitting.
            mini = new Drawing { Root = miniContours.transform.parent as RectTransform, Marks = miniMarkers };
            mini.Strokes.Add(miniContours);
            full = new Drawing { Root = fullContours.transform.parent as RectTransform, Marks = fullMarkers };
            full.Strokes.Add(fullContours);
            fullCard = mapWindow.transform.Find("Card") as RectTransform;
            fullLegend = fullCard ? fullCard.Find("Legend") as RectTransform : null;
            if (fullLegend)
            {
                var items = new List<RectTransform>();
                // Enumerating a Transform visits only its direct children, so nested legend
                // content is not measured separately.
                foreach (Transform child in fullLegend) if (child is RectTransform r) items.Add(r);
                legendItems = items.ToArray();
            }
            if (enlarge.onClick == null) enlarge.onClick = new Button.ButtonClickedEvent();
            if (close.onClick == null) close.onClick = new Button.ButtonClickedEvent();
            // These listeners are added once, because a repeat Initialize returns at the session
            // check.
            enlarge.onClick.AddListener(session.ToggleMap);
            close.onClick.AddListener(session.CloseMap);
            ScanObjects();
            RebuildGeometry();
            // Static event raised for every tilemap; OnDestroy removes the handler.
            UnityEngine.Tilemaps.Tilemap.tilemapTileChanged += TilesChanged;
            Canvas.ForceUpdateCanvases();
            Refresh();
        }

        void OnDestroy() => UnityEngine.Tilemaps.Tilemap.tilemapTileChanged -= TilesChanged;
        /// <summary>
        /// Filters the global event to the ground tilemap and defers the rebuild to the next
        /// Refresh.
        /// </summary>
        void TilesChanged(UnityEngine.Tilemaps.Tilemap map, UnityEngine.Tilemaps.Tilemap.SyncTile[] changes)
        { if (map == ground) geometryDirty = true; }

        /// <summary>
        /// Only solid cells holding a RoundedGroundTile get a corner entry, and the Schematic style
        /// selects the schematic geometry mode. Example: lines (0,0)-(4,0) and (4,0)-(4,3) give
        /// drawn bounds (0,0)-(4,3). A pickup at local (6,-1) then widens the full bounds to
        /// (0,-1)-(6,3).
        /// </summary>
        public void RebuildGeometry()
        {
            if (!ground) return;
            var cells = TilemapCells.Read(ground);
            var rounds = new List<RoundedCell>();
            foreach (var c in cells)
            {
                var tile = ground.GetTile<RoundedGroundTile>(new Vector3Int(c.X, c.Y, 0));
                if (tile) rounds.Add(new RoundedCell(c, tile.corner));
            }
            builtStyle = settings.wallStyle;
            Geometry = new MazeMapGeometry(new SolidGrid(cells, corners: rounds), builtStyle == MapWallStyle.Schematic);
            GeometryBuilds++; geometryDirty = false;
            drawnMin = Geometry.Min; drawnMax = Geometry.Max;
            // With lines present, the box comes from the actual endpoints rather than
            // Geometry.Min/Max. Starting at infinities lets the first point set both corners.
            if (Geometry.Lines.Count > 0)
            {
                drawnMin = new V2(float.PositiveInfinity, float.PositiveInfinity);
                drawnMax = new V2(float.NegativeInfinity, float.NegativeInfinity);
                foreach (var line in Geometry.Lines)
                    foreach (var p in new[] { line.A, line.B })
                    { drawnMin = new V2(Mathf.Min(drawnMin.X, p.X), Mathf.Min(drawnMin.Y, p.Y)); drawnMax = new V2(Mathf.Max(drawnMax.X, p.X), Mathf.Max(drawnMax.Y, p.Y)); }
            }
            fullMin = drawnMin; fullMax = drawnMax;
            foreach (var pickup in pickups) if (pickup) IncludeFullPoint(Local(pickup.transform.position));
            foreach (var goal in goals) if (goal) IncludeFullPoint(Local(goal.transform.position));
            foreach (var danger in dangers) if (danger) IncludeFullPoint(Local(danger.transform.position));
            // This uses the last scanned arrays; RebuildGeometry itself never rescans.
            if (session.level.entrance) IncludeFullPoint(Local(session.level.entrance.position));
        }
        void IncludeFullPoint(V2 p)
        {
            fullMin = new V2(Mathf.Min(fullMin.X, p.X), Mathf.Min(fullMin.Y, p.Y));
            fullMax = new V2(Mathf.Max(fullMax.X, p.X), Mathf.Max(fullMax.Y, p.Y));
        }
        /// <summary>
        /// Collects components under the objects root, inactive ones included, and schedules the
        /// next scan half a second later.
        /// </summary>
        void ScanObjects()
        {
            if (!session || !session.level.objectsRoot) return;
            var root = session.level.objectsRoot;
            pickups = root.GetComponentsInChildren<Pickup>(true);
            goals = root.GetComponentsInChildren<LevelExit>(true);
            dangers = root.GetComponentsInChildren<Hazard>(true);
            scanAfter = Time.unscaledTime + .5f;
        }

        /// <summary>
        /// Converts to the ground's local space and drops z. The tilemap's rotation is therefore
        /// applied later through the projection angle, not baked into the points.
        /// </summary>
        V2 Local(Vector3 world)
        {
            var p = ground.transform.InverseTransformPoint(world);
            return new V2(p.x, p.y);
        }

        /// <summary>Markers are read every frame; level objects are rescanned at most twice a second.</summary>
        void ReadMarkers()
        {
            // Pickups are shown or hidden by their kind's setting and exits are always shown.
            // Dangers and the entrance depend on their flags. The hero is snapped to a surface
            // only while its model reports Grounded.
            markers.Clear();
            if (Time.unscaledTime >= scanAfter) ScanObjects();
            foreach (var pickup in pickups)
                if (pickup && pickup.gameObject.activeInHierarchy && (pickup.kind == PickupKind.Crystal ? settings.showCrystals : settings.showParts))
                    markers.Add(new MapMark(Local(pickup.transform.position), pickup.kind == PickupKind.Crystal ? MapMarkKind.Crystal : MapMarkKind.Part, pickup.element));
            foreach (var goal in goals)
                if (goal && goal.gameObject.activeInHierarchy) markers.Add(new MapMark(Local(goal.transform.position), MapMarkKind.Portal));
            foreach (var danger in dangers)
                if (settings.showDangers && danger && danger.gameObject.activeInHierarchy) markers.Add(new MapMark(Local(danger.transform.position), MapMarkKind.Danger));
            if (settings.showEntrance && session.level.entrance) markers.Add(SurfaceMark(session.level.entrance.position, MapMarkKind.Entrance));
            if (session.hero) markers.Add(session.hero.Model != null && session.hero.Model.Grounded
                ? SurfaceMark(session.hero.transform.position, MapMarkKind.Hero)
                : new MapMark(Local(session.hero.transform.position), MapMarkKind.Hero));
        }
        /// <summary>
        /// Places the marker on the top of the solid cell below it, searching up to
        /// three cells down; otherwise it stays where it is.
        /// </summary>
        MapMark SurfaceMark(Vector3 world, MapMarkKind kind)
        {
            // Example: a position of local (2.3, 5.7) checks cells (2,5), (2,4), (2,3) and (2,2).
            // If (2,4) is solid and (2,5) is empty, the mark lands at (2.3, 5), or at (2.3, 4.5)
            // in the Schematic style.
            var p = Local(world);
            int x = Mathf.FloorToInt(p.X), y = Mathf.FloorToInt(p.Y);
            for (int row = y; row >= y - 3; row--)
            {
                if (ground.HasTile(new Vector3Int(x, row, 0)) && !ground.HasTile(new Vector3Int(x, row + 1, 0)))
                    return new MapMark(new V2(p.X, row + (builtStyle == MapWallStyle.Schematic ? .5f : 1f)), kind, PartVariant.Engine, true);
            }
            return new MapMark(p, kind);
        }
        /// <summary>
        /// Runs after this frame's movement, so markers and the view centre use final positions.
        /// </summary>
        void LateUpdate() => Refresh();
        public void Refresh()
        {
            if (!session || !MiniRoot) return;
            // A null State hides both views.
            bool running = session.State != null;
            MiniRoot.gameObject.SetActive(running && !session.MapOpen);
            FullRoot.SetActive(running && session.MapOpen);
            if (!running) { return; }
            // Also rebuilds when the wall style was changed in settings since the last build.
            if (geometryDirty || builtStyle != settings.wallStyle) RebuildGeometry();
            if (Geometry == null) return;
            ReadMarkers();
            // GridLayout's clockwise tilemap angle is counter-clockwise visual rotation.
            float ccw = session.level.ground.transform.eulerAngles.z * Mathf.Deg2Rad;
            if (session.MapOpen)
            {
                // Works on copies so that the hero's position widens only this frame's bounds.
                var fMin = fullMin; var fMax = fullMax;
                // A player beyond the cropped cave is included without changing cached geometry.
                if (session.hero) { var h = Local(session.hero.transform.position); fMin = new V2(Mathf.Min(fMin.X, h.X), Mathf.Min(fMin.Y, h.Y)); fMax = new V2(Mathf.Max(fMax.X, h.X), Mathf.Max(fMax.Y, h.Y)); }
                V2 span = fMax - fMin;
                float s;
                if (fullCard && fullLegend)
                {
                    // The legend box starts at 38x42 and grows to cover each item. With top-left
                    // anchors, an item's right edge is x plus width and its bottom is minus y plus
                    // height.
                    float legendWidth = 38, legendHeight = 42;
                    foreach (var item in legendItems)
                    {
                        var text = item.GetComponent<Text>();
                        float itemWidth = text ? text.preferredWidth : item.rect.width, itemHeight = text ? text.preferredHeight : item.rect.height;
                        legendWidth = Mathf.Max(legendWidth, item.anchoredPosition.x + itemWidth);
                        legendHeight = Mathf.Max(legendHeight, -item.anchoredPosition.y + itemHeight);
                    }
                    var padding = fullCard.GetComponent<ModalPadding>();
                    // When ModalPadding is present, its original size and content offset are used
                    // instead of the live rect, which it may alter.
                    Vector2 cardSize = padding ? padding.OriginalSize : fullCard.rect.size, content = padding ? padding.ContentOffset : Vector2.zero;
                    const float header = 100, pad = 44, legendGap = 64;
                    float viewportWidth = cardSize.x, viewportHeight = cardSize.y - header - pad;
                    // The width reserves 112 px plus the gap and the legend, and the height
                    // reserves 32 px; Max(1, ...) keeps both positive on tiny cards. Example: a
                    // 900x600 card with a 200 px legend fits into 524x424.
                    s = MapProjection.Fit(span, Mathf.Max(1, viewportWidth - 112 - legendGap - legendWidth), Mathf.Max(1, viewportHeight - 32), ccw);
                    // Shape-only padding: 16 px around the centred projected AABB.
                    float absCos = Mathf.Abs(Mathf.Cos(ccw)), absSin = Mathf.Abs(Mathf.Sin(ccw));
                    // Bounding box of the rotated span. Example: a 10x4 span at 90 degrees gives
                    // cos 0 and sin 1, so the box is 4 wide and 10 tall.
                    float innerWidth = span.X * absCos + span.Y * absSin, innerHeight = span.X * absSin + span.Y * absCos;
                    const float mapPadding = 16;
                    float mapWidth = innerWidth * s + 2 * mapPadding, mapHeight = innerHeight * s + 2 * mapPadding;
                    // Centres the map, gap and legend as one block. Example: viewport 900, map
                    // 400, gap 64, legend 200 gives left = (900-400-64-200)/2 = 118.
                    float left = (viewportWidth - innerWidth * s - legendGap - legendWidth) * .5f;
                    full.Root.pivot = full.Root.anchorMin = full.Root.anchorMax = new Vector2(0, 1);
                    full.Root.sizeDelta = new Vector2(mapWidth, mapHeight);
                    // The root is moved up and left by the padding so the 16 px border surrounds
                    // the shape. It is centred vertically below the header and shifted by the
                    // content offset.
                    full.Root.anchoredPosition = new Vector2(left - mapPadding + content.x, -header - (viewportHeight - innerHeight * s - 2 * mapPadding) * .5f - content.y);
                    fullLegend.pivot = fullLegend.anchorMin = fullLegend.anchorMax = new Vector2(0, 1);
                    fullLegend.anchoredPosition = new Vector2(left + innerWidth * s + legendGap + content.x, -header - (viewportHeight - legendHeight) * .5f - content.y);
                    FullSideMargins = new Vector2(left, viewportWidth - left - innerWidth * s - legendGap - legendWidth);
                } else
                {
                    // Without a card and legend, the map simply fits its root rect with a 16 px
                    // margin on each side.
                    var r = full.Root.rect;
                    s = MapProjection.Fit(span, Mathf.Max(1, r.width - 32), Mathf.Max(1, r.height - 32), ccw);
                }
                var f = new MapProjection((fMin + fMax) * .5f, s, ccw);
                FullProjection = f;
                // The line width is clamped to 0.5..6 px and the marker size to 4..24 px.
                Paint(full, Geometry.Lines, f, Mathf.Clamp(settings.lineWidth, .5f, 6), Mathf.Clamp(settings.fullMarkerSize, 4, 24));
            }
            else
            {
                var hero = Local(session.hero.transform.position);
                var maze = session.level.data ? session.level.data.mazeSettings : null;
                // GetSpan receives the maze settings, which are null when the level has no data.
                var span = settings.GetSpan(maze);
                var r = mini.Root.rect;
                // The view area's furthest circle is the unscaled map's inscribed radius.
                float s = Mathf.Min(r.width / span.x, r.height / span.y);
                float circleRadius = Mathf.Min(r.width, r.height) * .5f;
                // Example: a 200x200 rect with a 40x40 span gives s = 5, a circle radius of 100 px
                // and a visible radius of 20 units.
                float rotatedRadius = circleRadius / Mathf.Max(.001f, s);
                // Keeps markers clear of the rim by at least heroEdgePadding, or half a marker
                // plus 3 px.
                float edgeInset = Mathf.Max(settings.heroEdgePadding, settings.miniMarkerSize * .5f + 3);
                float clampRadius = Mathf.Max(0, circleRadius - edgeInset) / Mathf.Max(.001f, s);
                // With keepViewInsideLevel set, the centre comes from CameraFrame.CircleCenter
                // using the geometry bounds and both radii; otherwise it is the hero.
                V2 center = settings.keepViewInsideLevel
                    ? CameraFrame.CircleCenter(hero, Geometry.Min, Geometry.Max, rotatedRadius, clampRadius) : hero;
                V2 size = drawnMax - drawnMin;
                if (size.X <= 24 && size.Y <= 24)
                {
                    // A small cave is centred and scaled to fit the circle.
                    center = (drawnMin + drawnMax) * .5f;
                    // Fits the diagonal into the inset circle. Example: a 12x16 cave has a
                    // diagonal of 20; a circle radius of 100 with an inset of 10 gives s = 180/20
                    // = 9 and a visible radius of about 11.1.
                    s = (circleRadius - edgeInset) * 2 / Mathf.Max(1, Mathf.Sqrt(size.X * size.X + size.Y * size.Y));
                    rotatedRadius = circleRadius / s;
                }
                var f = new MapProjection(center, s, ccw);
                MiniProjection = f;
                // A square with half-size radius plus one covers the visible circle at any
                // rotation, so only nearby lines are painted.
                float halo = rotatedRadius + 1; localLines.Clear();
                Geometry.Query(center - new V2(halo, halo), center + new V2(halo, halo), localLines);
                Paint(mini, localLines, f, Mathf.Clamp(settings.lineWidth, .5f, 6), Mathf.Clamp(settings.miniMarkerSize, 4, 24));
            }
        }
        void Paint(Drawing drawing, List<MapSegment> lines, MapProjection frame, float width, float markerSize)
        {
            // Lines are split into chunks of 12000 per stroke graphic, capped at the number of
            // strokes in the list. Example: 30000 lines ask for ceil(2.5) = 3 chunks.
            int used = Mathf.Max(1, Mathf.CeilToInt(lines.Count / 12000f));
            used = Mathf.Min(used, drawing.Strokes.Count);
            for (int i = 0; i < drawing.Strokes.Count; i++)
            {
                var s = drawing.Strokes[i];
                s.gameObject.SetActive(i < used);
                if (i < used) s.color = settings.wallColor;
                if (i < used) s.Configure(lines, frame, width, i * 12000, Mathf.Min(12000, lines.Count - i * 12000));
            }
            var maze = session.level.data ? session.level.data.mazeSettings : null;
            // Falls back to a cell size of 3 units when there are no maze settings.
            float cellSize = maze != null ? Mathf.Min(maze.cellWidth, maze.cellHeight) : 3;
            // A marker never exceeds 55% of a cell on screen. Example: scale 5 and cell 3 give
            // 8.25 px, which wins over a setting of 12; Max(2, ...) sets a 2 px floor.
            float size = Mathf.Min(markerSize, frame.Scale * Mathf.Max(1, cellSize) * .55f);
            drawing.Marks.Configure(markers, frame, Mathf.Max(2, size));
        }
    }
}
