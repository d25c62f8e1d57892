/*
 * Tests MazeGenerator.Generate and the MazeLayout it returns: that a seed fixes the maze, that
 * every room is reachable, that tiles match the room and wall sizes in MazeSettings, that
 * distances, paths and starter markers agree, and that out-of-range settings are refused. The
 * layout is read only through its queries, such as Neighbors, Distances, Path, IsSolid and
 * StarterMarkers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MissionMoon.Core;
using Xunit;

namespace MissionMoon.Tests.Core {
   public class MazeTests {
      static MazeSettings Settings(int columns, int rows, int seed, int extra = 0) {
         return new MazeSettings { columns = columns, rows = rows, seed = seed, extraPassagesPercent = extra };
      }

      /// <summary>
      /// Each link is seen from both of its rooms, so the summed neighbour counts are halved: two
      /// joined rooms sum to 2 and give 1.
      /// </summary>
      static int Passages(MazeLayout maze) {
         var count = 0;
         for (var y = 0; y < maze.Settings.rows; y++)
            for (var x = 0; x < maze.Settings.columns; x++) count += maze.Neighbors(new Cell(x, y)).Count();
         return count / 2;
      }

      [Fact]
      public void Generate_SameSeedGivesSameMaze() {
         var first = MazeGenerator.Generate(Settings(12, 9, 42));
         var again = MazeGenerator.Generate(Settings(12, 9, 42));
         var other = MazeGenerator.Generate(Settings(12, 9, 43));
         Assert.Equal(first.SolidCells, again.SolidCells);
         Assert.NotEqual(first.SolidCells, other.SolidCells);
         Assert.Throws<ArgumentNullException>(() => MazeGenerator.Generate(null));
      }

      [Fact]
      public void EveryRoomIsReachableFromStart() {
         // A single room, a two-column strip, a large seed, the widest 50 columns, and a maze with
         // 35 percent extra passages.
         var cases = new[] { Settings(1, 1, 5), Settings(2, 7, 5), Settings(12, 12, 104729), Settings(50, 30, 9), Settings(20, 15, 77, 35) };
         foreach (var settings in cases) {
            var maze = MazeGenerator.Generate(settings);
            var rooms = settings.columns * settings.rows;
            Assert.Equal(rooms, maze.Distances(maze.Start).Count);
            // Without extra passages the maze is perfect: a tree of rooms, exactly one route between any two.
            if (settings.extraPassagesPercent == 0) Assert.Equal(rooms - 1, Passages(maze));
            else Assert.True(Passages(maze) > rooms - 1);
         }
         Assert.Equal(new Cell(1, 1), MazeGenerator.Generate(Settings(3, 3, 1)).Start);
         Assert.Equal(new Cell(0, 0), MazeGenerator.Generate(Settings(2, 7, 1)).Start);
      }

      [Fact]
      public void Tiles_AgreeWithSettingsAndRooms() {
         var settings = new MazeSettings { columns = 6, rows = 5, seed = 7, cellWidth = 3, cellHeight = 2, wallThickness = 2, floorThickness = 1, openOuterBorder = false, openTopBorder = false };
         var maze = MazeGenerator.Generate(settings);
         // Each column takes a room of 3 plus a wall of 2 and the left border adds 2: 6 × 5 + 2 =
         // 32; rows take 2 + 1, so 5 × 3 + 1 = 16.
         Assert.Equal(32, settings.TileWidth);
         Assert.Equal(16, settings.TileHeight);
         Assert.Equal(settings.TileWidth, maze.Width);
         Assert.Equal(settings.TileHeight, maze.Height);
         var solid = new HashSet<Cell>(maze.SolidCells);
         // Running from −1 to Width includes a ring just outside the grid, which IsSolid must
         // report as solid.
         for (var y = -1; y <= maze.Height; y++)
            for (var x = -1; x <= maze.Width; x++) {
               var inside = x >= 0 && y >= 0 && x < maze.Width && y < maze.Height;
               Assert.Equal(maze.IsSolid(x, y), !inside || solid.Contains(new Cell(x, y)));
               if (inside && (x < 2 || y < 1 || x >= maze.Width - 2 || y >= maze.Height - 1)) Assert.True(maze.IsSolid(x, y));
            }
         for (var row = 0; row < settings.rows; row++)
            for (var column = 0; column < settings.columns; column++) {
               var room = new Cell(column, row);
               int left = 2 + column * 5, bottom = 1 + row * 3;
               var center = maze.Center(room);
               // Room (0, 0) has its lower-left tile at (2, 1) and a 3 by 2 floor, so its centre
               // is (3.5, 2).
               Assert.Equal(left + 1.5f, center.X);
               Assert.Equal(bottom + 1f, center.Y);
               for (var y = bottom; y < bottom + 2; y++)
                  for (var x = left; x < left + 3; x++) Assert.False(maze.IsSolid(x, y));
               var neighbors = maze.Neighbors(room).ToList();
               // Tile left + 3 lies in the wall between this room and the next column and is open
               // exactly when the two rooms are linked; bottom + 2 does the same between rows.
               if (column + 1 < settings.columns) Assert.Equal(!neighbors.Contains(new Cell(column + 1, row)), maze.IsSolid(left + 3, bottom));
               if (row + 1 < settings.rows) Assert.Equal(!neighbors.Contains(new Cell(column, row + 1)), maze.IsSolid(left, bottom + 2));
            }

         // The same settings object is changed and reused, so the second maze below has both
         // borders open.
         settings.openTopBorder = true;
         var topOpen = MazeGenerator.Generate(settings);
         Assert.False(topOpen.IsSolid(0, topOpen.Height - 1));
         Assert.True(topOpen.IsSolid(0, 0));
         settings.openOuterBorder = true;
         var open = MazeGenerator.Generate(settings);
         Assert.False(open.IsSolid(0, 0));
         Assert.False(open.IsSolid(open.Width - 1, 5));
      }

      [Fact]
      public void Farthest_IsAtMaximumDistanceAndPathWalksThere() {
         var maze = MazeGenerator.Generate(Settings(15, 11, 2024));
         var distances = maze.Distances(maze.Start);
         var farthest = maze.Farthest(maze.Start);
         Assert.Equal(distances.Values.Max(), distances[farthest]);
         var path = maze.Path(maze.Start, farthest);
         // The path lists both ends, so it holds one room more than its distance.
         Assert.Equal(distances[farthest] + 1, path.Length);
         Assert.Equal(maze.Start, path[0]);
         Assert.Equal(farthest, path[path.Length - 1]);
         for (var i = 1; i < path.Length; i++) Assert.Contains(path[i], maze.Neighbors(path[i - 1]));
         Assert.Equal(new[] { maze.Start }, maze.Path(maze.Start, maze.Start));
      }

      [Fact]
      public void StarterMarkers_PortalFarthestThreePartsCrystalsInFreeRooms() {
         var maze = MazeGenerator.Generate(Settings(8, 6, 31));
         var markers = maze.StarterMarkers();
         Assert.Equal("Portal", markers[0].Prefab);
         Assert.Equal(maze.Farthest(maze.Start), markers[0].Room);
         Assert.Equal(new[] { "Part", "Part", "Part" }, markers.Skip(1).Take(3).Select(m => m.Prefab));
         Assert.All(markers.Skip(4), m => Assert.Equal("Crystal", m.Prefab));
         // 48 rooms give a portal, three parts and twelve crystals.
         Assert.Equal(16, markers.Length);
         var rooms = markers.Select(m => m.Room).ToList();
         rooms.Add(maze.Start);
         // Adding the start and counting distinct rooms shows that no two markers share a room and
         // none sits on the start.
         Assert.Equal(rooms.Count, rooms.Distinct().Count());
         // The first part goes where it is farthest from both the start and the portal.
         var fromStart = maze.Distances(maze.Start);
         var fromPortal = maze.Distances(markers[0].Room);
         Func<Cell, int> score = c => Math.Min(fromStart[c], fromPortal[c]);
         var free = fromStart.Keys.Where(c => !c.Equals(maze.Start) && !c.Equals(markers[0].Room));
         Assert.Equal(free.Max(score), score(markers[1].Room));
         Assert.Equal(markers.Select(m => m.Room), maze.StarterMarkers().Select(m => m.Room));

         // Five rooms hold the start, the portal and three parts, and leave none for crystals.
         Assert.Equal(4, MazeGenerator.Generate(Settings(5, 1, 3)).StarterMarkers().Length);
         // 7 is the four fixed markers plus 3.
         Assert.Equal(7, maze.StarterMarkers(3).Length);
         Assert.Equal(8, MazeGenerator.Generate(Settings(3, 3, 3)).StarterMarkers().Length);
         // Four rooms cannot hold the start, the portal and three parts.
         Assert.Throws<ArgumentException>(() => MazeGenerator.Generate(Settings(2, 2, 3)).StarterMarkers());
      }

      [Fact]
      public void Validate_RefusesOutOfRangeSettings() {
         // Each entry breaks one setting just past its range; the last two make a map 30 × (16 +
         // 2) + 2 = 542 tiles across or high.
         var bad = new List<Action<MazeSettings>> {
            s => s.algorithmVersion = 2,
            s => s.columns = 0, s => s.columns = 51, s => s.rows = 0, s => s.rows = 51,
            s => s.cellWidth = 0, s => s.cellHeight = 17,
            s => s.wallThickness = 0, s => s.floorThickness = 17,
            s => s.extraPassagesPercent = -1, s => s.extraPassagesPercent = 101,
            s => { s.columns = 30; s.cellWidth = 16; s.wallThickness = 2; },
            s => { s.rows = 30; s.cellHeight = 16; s.floorThickness = 2; },
         };
         foreach (var change in bad) {
            // A fresh object for each change, so only that one change is in play.
            var settings = new MazeSettings();
            change(settings);
            Assert.Throws<ArgumentException>(() => settings.Validate());
            Assert.Throws<ArgumentException>(() => MazeGenerator.Generate(settings));
         }
         // Exactly 512 tiles is still allowed.
         var widest = new MazeSettings { columns = 30, cellWidth = 15, wallThickness = 2, rows = 30, cellHeight = 15, floorThickness = 2 };
         widest.Validate();
         Assert.Equal(512, MazeGenerator.Generate(widest).Width);
      }
   }
}
