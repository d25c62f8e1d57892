/*
 * Tests how a SolidGrid of wall cells becomes map segments in MazeMapGeometry and
 * MazeWallSkeleton, and how MapProjection turns and scales them for a window. Segments are
 * compared as sorted Key strings, so neither the direction of a segment nor the order of Lines
 * matters, and Query is checked against a brute-force bounding-box filter over Lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MissionMoon.Core;
using Xunit;

namespace MissionMoon.Tests.Core {
   public class MapGeometryTests {
      /// <summary>
      /// Puts the end with smaller X, then smaller Y, first, so (3,0)-(0,0) and (0,0)-(3,0) both
      /// give 0,0-3,0; invariant culture keeps keys like 1.5 the same under any locale.
      /// </summary>
      static string Key(MapSegment s) {
         var a = s.A; var b = s.B;
         if (a.X > b.X || (a.X == b.X && a.Y > b.Y)) { var t = a; a = b; b = t; }
         return string.Format(CultureInfo.InvariantCulture, "{0},{1}-{2},{3}", a.X, a.Y, b.X, b.Y);
      }

      static List<Cell> Block(int x0, int y0, int width, int height) {
         var cells = new List<Cell>();
         for (var y = y0; y < y0 + height; y++)
            for (var x = x0; x < x0 + width; x++) cells.Add(new Cell(x, y));
         return cells;
      }

      [Fact]
      public void Lines_MergeCollinearEdgesAndDropSharedOnes() {
         // An L of four cells and a lone cell two columns away: the L outline is six segments, the lone cell four,
         // and the bottom edges on y = 0 stay apart across the gap.
         var cells = new List<Cell> { new Cell(0, 0), new Cell(1, 0), new Cell(2, 0), new Cell(0, 1), new Cell(5, 0) };
         var map = new MazeMapGeometry(new SolidGrid(cells));
         var expected = new[] {
            "0,0-3,0", "3,0-3,1", "1,1-3,1", "1,1-1,2", "0,2-1,2", "0,0-0,2",
            "5,0-6,0", "6,0-6,1", "5,1-6,1", "5,0-5,1" };
         Assert.Equal(expected.OrderBy(k => k, StringComparer.Ordinal), map.Lines.Select(Key).OrderBy(k => k, StringComparer.Ordinal));
         Assert.Equal(new V2(0, 0), map.Min);
         Assert.Equal(new V2(6, 2), map.Max);

         // A rounded cell shares its straight sides with full cells like any other cell; its arc stays as short chords.
         var rounded = new SolidGrid(new[] { new Cell(1, 0) }, null, new[] { new RoundedCell(new Cell(0, 0), RoundedCorner.BottomRight) });
         var lines = new MazeMapGeometry(rounded).Lines.Select(Key).ToList();
         Assert.Contains("0,0-2,0", lines);
         Assert.DoesNotContain("1,0-1,1", lines);
         // Only the arc's chords are slanted, so this counts them; the empty grid below still
         // reports Max (1, 1), not (0, 0).
         Assert.Equal(32, new MazeMapGeometry(rounded).Lines.Count(s => s.A.X != s.B.X && s.A.Y != s.B.Y));
         var empty = new MazeMapGeometry(new SolidGrid(new Cell[0]));
         Assert.Empty(empty.Lines);
         Assert.Equal(new V2(1, 1), empty.Max);
      }

      [Fact]
      public void Query_ReturnsTheSegmentsThatMeetTheRectangle() {
         var maze = MazeGenerator.Generate(new MazeSettings { columns = 14, rows = 10, seed = 5 });
         var map = new MazeMapGeometry(new SolidGrid(maze.SolidCells));
         // The placeholder segment must be gone after the first Query, so Query is expected to
         // replace the list's contents rather than add to them.
         var output = new List<MapSegment> { new MapSegment() };
         // The whole maze, a small inner square, a partial strip, a zero-width line at x 16 and an
         // empty far area; the closed comparisons below also count segments that only touch an
         // edge.
         var windows = new[] {
            new[] { new V2(-5, -5), new V2(100, 100) }, new[] { new V2(7.5f, 7.5f), new V2(8.5f, 8.5f) },
            new[] { new V2(3, 14), new V2(29, 22) }, new[] { new V2(16, 0), new V2(16, 40) }, new[] { new V2(200, 200), new V2(210, 210) } };
         foreach (var window in windows) {
            V2 min = window[0], max = window[1];
            var expected = map.Lines.Where(s => Math.Max(s.A.X, s.B.X) >= min.X && Math.Min(s.A.X, s.B.X) <= max.X &&
               Math.Max(s.A.Y, s.B.Y) >= min.Y && Math.Min(s.A.Y, s.B.Y) <= max.Y).Select(Key).OrderBy(k => k, StringComparer.Ordinal).ToList();
            map.Query(min, max, output);
            Assert.Equal(expected, output.Select(Key).OrderBy(k => k, StringComparer.Ordinal));
         }
         map.Query(new V2(-5, -5), new V2(100, 100), output);
         Assert.Equal(map.Lines.Count, output.Count);
      }

      [Fact]
      public void Skeleton_ThinsWallsToCenterLinesAndDashesLoneCells() {
         var cells = Block(0, 0, 7, 3);
         cells.Add(new Cell(10, 5));
         var grid = new SolidGrid(cells);
         var lines = MazeWallSkeleton.Build(grid);
         // The 7 by 3 block thins to y 1.5 as three unit segments from 1.5 to 4.5, and the lone
         // cell becomes a dash through its centre; the keys are listed in ordinal order, where
         // "1.5" sorts before "10.2" because '.' comes before '0'.
         Assert.Equal(new[] { "1.5,1.5-2.5,1.5", "10.2,5.5-10.8,5.5", "2.5,1.5-3.5,1.5", "3.5,1.5-4.5,1.5" }, lines.Select(Key).OrderBy(k => k, StringComparer.Ordinal));

         // A plus keeps one centre line per arm, meeting in the middle cell.
         var plus = Block(0, 3, 9, 3).Union(Block(3, 0, 3, 9)).ToList();
         var arms = MazeWallSkeleton.Build(new SolidGrid(plus));
         Assert.All(arms, s => Assert.True(s.A.X == 4.5f && s.B.X == 4.5f || s.A.Y == 4.5f && s.B.Y == 4.5f));
         Assert.Equal(4, arms.Count(s => Key(s).Contains("4.5,4.5")));
         Assert.Empty(MazeWallSkeleton.Build(new SolidGrid(new Cell[0])));

         var schematic = new MazeMapGeometry(grid, true);
         // Passing true makes the geometry use the skeleton in Build's own order, while Max (11,
         // 6) still comes from the cell at (10, 5), not from the dash.
         Assert.Equal(lines.Select(Key), schematic.Lines.Select(Key));
         Assert.Equal(new V2(11, 6), schematic.Max);
         var output = new List<MapSegment>();
         schematic.Query(new V2(10, 5), new V2(11, 6), output);
         Assert.Equal(new[] { "10.2,5.5-10.8,5.5" }, output.Select(Key));
      }

      [Fact]
      public void Projection_RoundTripsAndFits() {
         var quarter = new MapProjection(new V2(3, 4), 2, (float)Math.PI / 2);
         var turned = quarter.Project(new V2(4, 4));
         // Point (4, 4) lies 1 to the right of the centre (3, 4); scaled by 2 and turned a
         // quarter, it lands at (0, 2).
         Assert.Equal(0, turned.X, 5);
         Assert.Equal(2, turned.Y, 5);
         foreach (var angle in new[] { 0f, 0.7f, -2.5f }) {
            var projection = new MapProjection(new V2(-3, 8), 1.7f, angle);
            foreach (var p in new[] { new V2(0, 0), new V2(12.5f, -4), new V2(-3, 8) }) {
               var back = projection.Unproject(projection.Project(p));
               Assert.Equal(p.X, back.X, 3);
               Assert.Equal(p.Y, back.Y, 3);
            }
         }

         Assert.Equal(2, MapProjection.Fit(new V2(4, 2), 8, 4, 0), 5);
         // A 4 by 2 size fills 8 by 4 at scale 2; a quarter turn makes it 2 wide and 4 tall, and
         // the smaller of 8 / 2 and 4 / 4 gives 1.
         Assert.Equal(1, MapProjection.Fit(new V2(4, 2), 8, 4, (float)Math.PI / 2), 5);
         // At the fitted scale the turned rectangle touches the window and does not leave it.
         var size = new V2(30, 12);
         var tilt = 0.6f;
         var scale = MapProjection.Fit(size, 30, 40, tilt);
         // Centred on the rectangle's middle, so the corners project around the origin and are
         // compared with half the window, 15 and 20.
         var fit = new MapProjection(size * 0.5f, scale, tilt);
         float maxX = 0, maxY = 0;
         foreach (var corner in new[] { new V2(0, 0), new V2(size.X, 0), new V2(0, size.Y), size }) {
            var p = fit.Project(corner);
            maxX = Math.Max(maxX, Math.Abs(p.X));
            maxY = Math.Max(maxY, Math.Abs(p.Y));
         }
         Assert.True(maxX <= 15.001f && maxY <= 20.001f);
         Assert.True(Math.Abs(maxX - 15) < 0.001f || Math.Abs(maxY - 20) < 0.001f);
      }
   }
}
