/*
 * Turns maze settings and per-room wall flags into a solid tile map, then answers graph questions
 * about the rooms. MazeLayout copies the settings, marks every tile solid, and carves out each
 * room plus every passage whose wall flag is false. Neighbors reads those same flags, Distances
 * runs a breadth-first search over them, and Farthest, Path and StarterMarkers all build on
 * Distances. StarterMarkers places the portal and parts by distance and scatters crystals over a
 * shuffled list of the remaining rooms.
 */
using System;
using System.Collections.Generic;
namespace MissionMoon.Core {
    /// <summary>Tile maze parameters.</summary>
    [Serializable]
    public sealed class MazeSettings {
        public int algorithmVersion = 1;
        public int columns = 12, rows = 12;
        public int seed = 104729;
        public int cellWidth = 3, cellHeight = 3, wallThickness = 1, floorThickness = 1;
        /// <summary>Percentage of extra passages (0-100).</summary>
        public int extraPassagesPercent;
        public bool openOuterBorder = true, openTopBorder = true;
        /// <summary>
        /// Every field is a value type, so the memberwise clone is fully independent of the source.
        /// </summary>
        public MazeSettings Copy() { return (MazeSettings)MemberwiseClone(); }
        /// <summary>
        /// Each column takes cellWidth tiles, and walls sit on both sides of every column; the
        /// defaults give 12 * 3 + 13 * 1 = 49 tiles. checked turns an int overflow into an
        /// OverflowException.
        /// </summary>
        public int TileWidth { get { return checked(columns * cellWidth + (columns + 1) * wallThickness); } }
        public int TileHeight { get { return checked(rows * cellHeight + (rows + 1) * floorThickness); } }
        public void Validate() {
            if (algorithmVersion != 1) throw new ArgumentException("Неизвестная версия генератора.");
            if (columns < 1 || columns > 50 || rows < 1 || rows > 50) throw new ArgumentException("Размер лабиринта: от 1 до 50 клеток по каждой оси.");
            if (cellWidth < 1 || cellWidth > 16 || cellHeight < 1 || cellHeight > 16) throw new ArgumentException("Свободная клетка: от 1 до 16 тайлов по каждой оси.");
            if (wallThickness < 1 || wallThickness > 16 || floorThickness < 1 || floorThickness > 16) throw new ArgumentException("Толщина стены и пола: от 1 до 16 тайлов.");
            if (extraPassagesPercent < 0 || extraPassagesPercent > 100) throw new ArgumentException("Дополнительные проходы: от 0 до 100 процентов.");
            // This check comes after the range tests, which already bound the sizes: the widest
            // accepted input is 50 * 16 + 51 * 16 = 1616 tiles, so the checked product cannot
            // overflow here.
            if (TileWidth > 512 || TileHeight > 512) throw new ArgumentException("Готовая карта не должна превышать 512×512 тайлов. Уменьшите размеры или толщину.");
        }
    }
    public struct MazeMarker { public readonly string Prefab; public readonly Cell Room; public MazeMarker(string prefab, Cell room) { Prefab = prefab; Room = room; } }
    /// <summary>Maze of rooms laid out on a regular tile grid.</summary>
    public sealed class MazeLayout {
        /// <summary>
        /// right[column,row] true means a wall on the room's east side, and up[column,row] true
        /// means a wall above it. Each shared wall is stored only once, on the western or lower
        /// room.
        /// </summary>
        private readonly bool[,] right, up, solid; // solid[x, y]; right/up are in room coordinates.
        public readonly MazeSettings Settings;
        public readonly int Width, Height;
        /// <summary>
        /// With an open outer border and at least three rooms in each direction, the start moves
        /// one room in from the corner; otherwise it is the corner room (0,0).
        /// </summary>
        public Cell Start { get { return !Settings.openOuterBorder || Settings.columns <= 2 || Settings.rows <= 2 ? new Cell(0, 0) : new Cell(1, 1); } }
        internal MazeLayout(MazeSettings settings, bool[,] rightWalls, bool[,] upWalls) {
            // The settings are copied, so later edits to the caller's object do not change the
            // layout; the wall arrays are kept by reference.
            Settings = settings.Copy(); Width = settings.TileWidth; Height = settings.TileHeight; right = rightWalls; up = upWalls; solid = new bool[Width, Height];
            for (var y = 0; y < Height; y++) for (var x = 0; x < Width; x++) solid[x, y] = true;
            for (var row = 0; row < settings.rows; row++) for (var column = 0; column < settings.columns; column++) {
                    // This is the room's origin in tiles. With the defaults, column 2 starts at 1
                    // + 2 * 4 = 9 and covers tiles 9 to 11, so its east passage is tile 12.
                    var x = settings.wallThickness + column * (settings.cellWidth + settings.wallThickness);
                    var y = settings.floorThickness + row * (settings.cellHeight + settings.floorThickness);
                    Clear(x, y, settings.cellWidth, settings.cellHeight);
                    // For the last column, a false flag clears the outer wall band, since x +
                    // cellWidth equals Width - wallThickness there.
                    if (!right[column, row]) Clear(x + settings.cellWidth, y, settings.wallThickness, settings.cellHeight);
                    if (!up[column, row]) Clear(x, y + settings.cellHeight, settings.cellWidth, settings.floorThickness);
                }
            // Top means the highest y, matching the meaning of up in room coordinates.
            if (settings.openTopBorder) Clear(0, Height - settings.floorThickness, Width, settings.floorThickness);
            // An open outer border clears all four edge bands, overlapping the top band cleared
            // above.
            if (settings.openOuterBorder) { Clear(0, 0, Width, settings.floorThickness); Clear(0, Height - settings.floorThickness, Width, settings.floorThickness); Clear(0, 0, settings.wallThickness, Height); Clear(Width - settings.wallThickness, 0, settings.wallThickness, Height); }
        }
        private void Clear(int x, int y, int w, int h) { for (var yy = y; yy < y + h; yy++) for (var xx = x; xx < x + w; xx++) solid[xx, yy] = false; }
        /// <summary>
        /// Anything outside the map counts as solid.
        /// </summary>
        public bool IsSolid(int x, int y) { return x < 0 || y < 0 || x >= Width || y >= Height || solid[x, y]; }
        public IEnumerable<Cell> SolidCells { get { for (var y = 0; y < Height; y++) for (var x = 0; x < Width; x++) if (solid[x, y]) yield return new Cell(x, y); } }
        /// <summary>
        /// Returns the midpoint of a room in tile units; with the defaults, room (0,0) is at (2.5,
        /// 2.5).
        /// </summary>
        public V2 Center(Cell room) { return new V2(Settings.wallThickness + room.X * (Settings.cellWidth + Settings.wallThickness) + Settings.cellWidth * 0.5f, Settings.floorThickness + room.Y * (Settings.cellHeight + Settings.floorThickness) + Settings.cellHeight * 0.5f); }
        public IEnumerable<Cell> Neighbors(Cell c) {
            // The order is east, north, west, south, and Path relies on it. West and south read
            // the neighbour's flags because each wall is stored on one side only.
            if (c.X + 1 < Settings.columns && !right[c.X, c.Y]) yield return new Cell(c.X + 1, c.Y);
            if (c.Y + 1 < Settings.rows && !up[c.X, c.Y]) yield return new Cell(c.X, c.Y + 1);
            if (c.X > 0 && !right[c.X - 1, c.Y]) yield return new Cell(c.X - 1, c.Y);
            if (c.Y > 0 && !up[c.X, c.Y - 1]) yield return new Cell(c.X, c.Y - 1);
        }
        public Dictionary<Cell, int> Distances(Cell start) {
            // Breadth-first search, so each value is the fewest room steps from start; rooms that
            // cannot be reached are absent from the dictionary.
            var result = new Dictionary<Cell, int>(); var q = new Queue<Cell>(); result.Add(start, 0); q.Enqueue(start);
            while (q.Count > 0) { var c = q.Dequeue(); foreach (var n in Neighbors(c)) if (!result.ContainsKey(n)) { result.Add(n, result[c] + 1); q.Enqueue(n); } }
            return result;
        }
        public Cell Farthest(Cell start) {
            var distances = Distances(start); var best = start;
            // Scans row by row and replaces the best only on a strictly larger distance, so ties
            // keep the earliest cell in that order. Every room must be reachable, because the
            // dictionary indexer throws KeyNotFoundException for a missing one.
            for (var y = 0; y < Settings.rows; y++) for (var x = 0; x < Settings.columns; x++) { var c = new Cell(x, y); if (distances[c] > distances[best]) best = c; }
            return best;
        }
        public Cell[] Path(Cell start, Cell finish) {
            // An unreachable finish yields an empty array.
            var distances = Distances(start); var result = new List<Cell>(); var current = finish; if (!distances.ContainsKey(finish)) return result.ToArray();
            result.Add(current);
            while (!current.Equals(start)) {
                // Steps back to the first neighbour, in Neighbors order, that is one step closer
                // to start. Such a neighbour exists for every reached room other than start, so
                // the walk ends at start.
                foreach (var n in Neighbors(current)) if (distances[n] == distances[current] - 1) {
                        current = n; result.Add(n); break;
                    }
            }
            // The walk ran from finish back to start; reversing puts start first and finish last,
            // or gives a single element when they are equal.
            result.Reverse();
            return result.ToArray();
        }
        /// <summary>Portal goes to the room farthest from the start; parts are spread apart; crystals fill shuffled free rooms.</summary>
        public MazeMarker[] StarterMarkers(int crystals = 12) {
            // Five rooms are needed: one each for the start and the portal, and three for the
            // parts.
            if (Settings.columns * Settings.rows < 5) throw new ArgumentException("Для стартового набора нужны минимум 5 клеток. Отключите набор и расставьте предметы вручную.");
            var result = new List<MazeMarker>(); var used = new HashSet<Cell>(); used.Add(Start);
            // Start gets no marker, but it is reserved so that nothing is placed on it.
            var finish = Farthest(Start); used.Add(finish); result.Add(new MazeMarker("Portal", finish));
            var distancesFrom = new List<Dictionary<Cell, int>> { Distances(Start), Distances(finish) };
            foreach (var prefab in new[] { "Part", "Part", "Part" }) {
                Cell best = Start; var bestScore = -1;
                for (var y = 0; y < Settings.rows; y++) for (var x = 0; x < Settings.columns; x++) {
                        var c = new Cell(x, y); if (used.Contains(c)) continue;
                        // A room's score is its BFS distance to the nearest of start, the portal
                        // and the parts already placed. The highest score wins, with the first
                        // cell in row-major order taking ties, and the winner's distances join the
                        // list for the next part.
                        var score = int.MaxValue; foreach (var d in distancesFrom) score = Math.Min(score, d[c]);
                        if (score > bestScore) { bestScore = score; best = c; }
                    }
                used.Add(best); distancesFrom.Add(Distances(best)); result.Add(new MazeMarker(prefab, best));
            }
            var free = new List<Cell>();
            for (var y = 0; y < Settings.rows; y++) for (var x = 0; x < Settings.columns; x++) { var c = new Cell(x, y); if (!used.Contains(c)) free.Add(c); }
            var random = new MazeRandom(Settings.seed ^ 0x51ed270b); // separate stream from topology.
            // Shuffles the free rooms from the back, swapping each slot with an index drawn by
            // MazeRandom.Next(i + 1).
            for (var i = free.Count - 1; i > 0; i--) { var j = random.Next(i + 1); var swap = free[i]; free[i] = free[j]; free[j] = swap; }
            // Places at most crystals markers, limited by the number of free rooms: the defaults
            // leave 144 - 5 = 139 free rooms, so 12 crystals fit. A zero or negative count places
            // none.
            for (var i = 0; i < Math.Min(crystals, free.Count); i++) result.Add(new MazeMarker("Crystal", free[i]));
            return result.ToArray();
        }
    }
}
