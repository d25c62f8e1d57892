/*
 * Tests RabbitPhysics movement, GridSweep casts and fits, and JumpReach on small SolidGrid
 * layouts, mostly a row of floor cells at y 0 whose top face is y 1. A body is placed with
 * Teleport and advanced by Step(dt, axis, jump) in fixed frames of Dt; the order of Step calls
 * matters, since jump buffering, coyote time and air jumps depend on earlier frames.
 */
using System;
using System.Collections.Generic;
using MissionMoon.Core;
using Xunit;

namespace MissionMoon.Tests.Core {
   public class RabbitPhysicsTests {
      /// <summary>
      /// Step refuses 0.012 but takes 0.011, so 0.01 stays inside its limit.
      /// </summary>
      const float Dt = 0.01f;

      static List<Cell> Floor(int from, int to) {
         var cells = new List<Cell>();
         for (var x = from; x <= to; x++) cells.Add(new Cell(x, 0));
         return cells;
      }

      /// <summary>
      /// Puts the body centre at 1 + Radius + Skin + 0.001, just above the floor top, so it starts
      /// resting without overlapping; Teleport throws on overlap.
      /// </summary>
      static RabbitPhysics OnFloor(List<Cell> cells, float x, FloorTuning tuning = null) {
         tuning = tuning ?? new FloorTuning();
         var physics = new RabbitPhysics(new SolidGrid(cells), tuning);
         physics.Teleport(new V2(x, 1 + tuning.Radius + tuning.Skin + 0.001f));
         return physics;
      }

      static void Run(RabbitPhysics physics, float seconds, float axis, bool jump = false) {
         // The frame count is rounded so float error cannot drop a frame, and jump is held only on
         // the first frame, so one Run makes at most one press.
         for (var i = 0; i < (int)Math.Round(seconds / Dt); i++) physics.Step(Dt, axis, jump && i == 0);
      }

      [Fact]
      public void Teleport_IntoGroundThrows() {
         var grid = new SolidGrid(Floor(-5, 5));
         // A centre at y 1.2 is expected to overlap the floor, for round and flat feet alike.
         Assert.Throws<ArgumentException>(() => new RabbitPhysics(grid, new FloorTuning()).Teleport(new V2(0.5f, 1.2f)));
         Assert.Throws<ArgumentException>(() => new RabbitPhysics(grid, new FloorTuning { FlatFeet = true }).Teleport(new V2(0.5f, 1.2f)));
         var physics = new RabbitPhysics(grid, new FloorTuning());
         physics.Teleport(new V2(0.5f, 3f));
         Assert.Equal(new V2(0.5f, 3f), physics.Position);
         Assert.False(physics.Grounded);
      }

      [Fact]
      public void Walk_RightAlongFloorAndBrake() {
         var physics = OnFloor(Floor(-5, 40), 0.5f);
         Assert.True(physics.Grounded);
         var start = physics.Position;
         for (var i = 0; i < 100; i++) {
            physics.Step(Dt, 1, false);
            Assert.True(physics.Grounded);
            Assert.Equal(start.Y, physics.Position.Y, 2);
         }
         Assert.Equal(physics.Tuning.Speed, physics.Velocity.X, 3);
         // One second at full speed, less the short acceleration at the start.
         Assert.InRange(physics.Position.X - start.X, 4.3f, 4.8f);
         Assert.Equal(physics.Position.X - start.X, physics.RolledDistance, 3);
         Run(physics, 0.2f, 0);
         Assert.Equal(0f, physics.Velocity.X);
      }

      [Fact]
      public void Jump_RisesAndLands() {
         var physics = OnFloor(Floor(-5, 40), 0.5f);
         var groundY = physics.Position.Y;
         var top = groundY;
         var airborne = 0;
         physics.Step(Dt, 0, true);
         for (var i = 0; i < 300 && !physics.Grounded; i++) {
            physics.Step(Dt, 0, false);
            top = Math.Max(top, physics.Position.Y);
            airborne++;
         }
         Assert.True(physics.Grounded);
         Assert.Equal(1, physics.JumpCount);
         Assert.Equal(groundY, physics.Position.Y, 2);
         var tuning = physics.Tuning;
         // The peak must fall within 95 to 102 percent of the ideal rise v² / 2g.
         Assert.InRange(top - groundY, 0.95f * tuning.JumpSpeed * tuning.JumpSpeed / (2 * tuning.Gravity), 1.02f * tuning.JumpSpeed * tuning.JumpSpeed / (2 * tuning.Gravity));
         Assert.InRange(airborne, 80, 110);

         // A long fall keeps to the terminal speed, in the flight mode too.
         var flight = OnFloor(Floor(-5, 5), 0.5f, new FloorTuning { FloatingFlight = true });
         flight.Teleport(new V2(0.5f, 100));
         Run(flight, 2, 0);
         Assert.Equal(-flight.Tuning.TerminalSpeed, flight.Velocity.Y, 3);
      }

      [Fact]
      public void Jump_BufferCoyoteAndAirJumps() {
         // Pressed shortly before landing, the jump fires on touching down.
         var physics = OnFloor(Floor(-5, 40), 0.5f);
         physics.Step(Dt, 0, true);
         while (physics.Velocity.Y >= 0 || physics.Position.Y > 1.7f) physics.Step(Dt, 0, false);
         // The body is now falling and below y 1.7, so this press comes in the air shortly before
         // landing.
         physics.Step(Dt, 0, true);
         Run(physics, 0.15f, 0);
         // The second jump counts and the body is airborne again, so the buffered press fired on
         // touching down.
         Assert.Equal(2, physics.JumpCount);
         Assert.False(physics.Grounded);

         // Just off a ledge the ground jump still counts; later, without air jumps, a press does nothing.
         physics = OnFloor(Floor(-5, 0), 0.5f);
         while (physics.Grounded) physics.Step(Dt, 1, false);
         // The floor ends at x 1; after walking right until the first frame off the ledge, this
         // press still counts as a ground jump.
         physics.Step(Dt, 1, true);
         Assert.Equal(1, physics.JumpCount);
         Assert.Equal(0, physics.AirJumpCount);
         // After 0.3 seconds in the air, a press with no air jumps leaves JumpCount at 1.
         Run(physics, 0.3f, 0);
         physics.Step(Dt, 0, true);
         Assert.Equal(1, physics.JumpCount);

         physics = OnFloor(Floor(-5, 40), 0.5f, new FloorTuning { ExtraAirJumps = 1 });
         physics.Step(Dt, 0, true);
         Run(physics, 0.3f, 0);
         physics.Step(Dt, 0, true);
         Run(physics, 0.05f, 0);
         physics.Step(Dt, 0, true);
         // The third press finds the single air jump used; JumpCount counts both the ground and
         // the air jump, AirJumpCount only the air one.
         Assert.Equal(2, physics.JumpCount);
         Assert.Equal(1, physics.AirJumpCount);
      }

      [Fact]
      public void Wall_StopsHorizontalMotion() {
         var cells = Floor(-5, 20);
         for (var y = 1; y <= 4; y++) cells.Add(new Cell(5, y));
         var physics = OnFloor(cells, 0.5f);
         for (var i = 0; i < 200; i++) {
            physics.Step(Dt, 1, false);
            Assert.False(physics.OverlapsTerrain(physics.Position));
         }
         // The wall's left face is x 5, so the body stops Radius plus Skin short of it.
         Assert.Equal(5 - physics.Tuning.Radius - physics.Tuning.Skin, physics.Position.X, 2);
         Assert.Equal(0f, physics.Velocity.X);
         Assert.True(physics.Grounded);
      }

      [Fact]
      public void Step_RefusesLongFramesAndIgnoresEmptyOnes() {
         var physics = OnFloor(Floor(-5, 5), 0.5f);
         var start = physics.Position;
         Assert.Throws<ArgumentOutOfRangeException>(() => physics.Step(0.012f, 1, false));
         physics.Step(0, 1, true);
         physics.Step(-0.01f, 1, true);
         Assert.Equal(start, physics.Position);
         Assert.Equal(0, physics.JumpCount);
         physics.Step(0.011f, 1, false);
         Assert.True(physics.Position.X > start.X);
      }

      [Fact]
      public void FlatFeet_StandPastAnEdgeAndFitBesideAWall() {
         var cells = Floor(-5, 0);
         for (var y = 1; y <= 3; y++) cells.Add(new Cell(-3, y));
         var grid = new SolidGrid(cells);
         const float r = 0.47f;
         // 0.2 past the edge the round body meets the corner; the flat box still lands on the top face.
         var round = GridSweep.Cast(grid, new V2(1.2f, 3), new V2(0, -3), r);
         Assert.True(round.Found);
         Assert.True(round.Normal.Y < 0.99f);
         var flat = GridSweep.CastFlat(grid, new V2(1.2f, 3), new V2(0, -3), r);
         Assert.True(flat.Found);
         Assert.Equal(new V2(0, 1), flat.Normal);
         // The box's bottom starts at 3 − 0.47 = 2.53 and meets the top face at 1 after 1.53 = 2 −
         // r of the 3-long cast.
         Assert.Equal((2 - r) / 3, flat.Fraction, 4);
         // At x 1.6 the box's edge is at 1.13, past the floor; with the extra 0.2 it reaches 1.6 −
         // 0.47 − 0.2 = 0.93 and lands again.
         Assert.False(GridSweep.CastFlat(grid, new V2(1.6f, 3), new V2(0, -3), r).Found);
         Assert.True(GridSweep.CastFlat(grid, new V2(1.6f, 3), new V2(0, -3), r, 0.2f).Found);

         // Beside the wall, the padding overlaps: the point is moved out by it; a body inside the wall cannot fit.
         V2 fitted;
         // The wall's right face is x −2; at −2 + r + 0.05 the 0.2 padding overlaps it by 0.15,
         // and the point is moved out to −2 + r + 0.2.
         Assert.True(GridSweep.TryFitFlat(grid, new V2(-2 + r + 0.05f, 2), r, 0.2f, out fitted));
         Assert.Equal(-2 + r + 0.2f, fitted.X, 3);
         Assert.False(GridSweep.OverlapsFlat(grid, fitted, r, 0.2f));
         Assert.False(GridSweep.TryFitFlat(grid, new V2(-2 + r - 0.1f, 2), r, 0.2f, out fitted));
         Assert.True(GridSweep.TryFitFlat(grid, new V2(0.5f, 2), r, 0.2f, out fitted));
         Assert.Equal(new V2(0.5f, 2), fitted);

         var tuning = new FloorTuning { FlatFeet = true, SideWallPadding = 0.2f };
         var rabbit = OnFloor(cells, 1.2f, tuning);
         Run(rabbit, 0.5f, 0);
         Assert.True(rabbit.Grounded);
         // Flat feet hold x 1.2 on the edge, while the round body slides off the corner and drops
         // below the floor top.
         Assert.Equal(1.2f, rabbit.Position.X, 3);
         var roundRabbit = OnFloor(cells, 1.2f);
         Run(roundRabbit, 0.5f, 0);
         Assert.True(roundRabbit.Position.Y < 1);
      }

      [Fact]
      public void RoundedCell_SolidOnlyTowardsItsCorner() {
         var corners = new[] { RoundedCorner.BottomLeft, RoundedCorner.BottomRight, RoundedCorner.TopRight, RoundedCorner.TopLeft };
         var solidPoints = new[] { new V2(0.05f, 0.05f), new V2(0.95f, 0.05f), new V2(0.95f, 0.95f), new V2(0.05f, 0.95f) };
         for (var i = 0; i < 4; i++) {
            var grid = new SolidGrid(new Cell[0], null, new[] { new RoundedCell(new Cell(3, 2), corners[i]) });
            var offset = new V2(3, 2);
            // Near its own corner each rounded cell is solid; near the other three corners and at
            // the middle it is open.
            for (var j = 0; j < 4; j++) Assert.Equal(i == j, grid.Overlaps(offset + solidPoints[j], 0.02f));
            Assert.False(grid.Overlaps(offset + new V2(0.5f, 0.5f), 0.02f));
         }
         // Falling onto a rounded bottom-right cell meets a slope facing up and to the left, not a flat top.
         var slope = new SolidGrid(new Cell[0], null, new[] { new RoundedCell(new Cell(0, 0), RoundedCorner.BottomRight) });
         var hit = GridSweep.Cast(slope, new V2(0.6f, 3), new V2(0, -3), 0.2f);
         Assert.True(hit.Found);
         Assert.True(hit.Normal.X < -0.3f && hit.Normal.Y > 0.3f);
         var full = GridSweep.Cast(new SolidGrid(new[] { new Cell(0, 0) }), new V2(0.6f, 3), new V2(0, -3), 0.2f);
         Assert.Equal(new V2(0, 1), full.Normal);
         // The larger fraction means the body travels further before touching the slope than
         // before touching a full cell's top at the same x.
         Assert.True(hit.Fraction > full.Fraction);
      }

      [Fact]
      public void JumpReach_MeasuresTheDefaultJump() {
         var tuning = new FloorTuning();
         var reach = JumpReach.Measure(tuning);
         var peak = tuning.JumpSpeed * tuning.JumpSpeed / (2 * tuning.Gravity);
         // The smooth start is calibrated so the jump keeps the height of an instant one.
         Assert.InRange(reach.Rise, 0.97f * peak, 1.01f * peak);
         Assert.InRange(reach.Seconds, 0.85f, 1.1f);
         // Horizontal reach stays between 80 and 100 percent of full AirSpeed for the whole time
         // aloft.
         Assert.InRange(reach.Range, 0.8f * tuning.AirSpeed * reach.Seconds, tuning.AirSpeed * reach.Seconds);
         var uncalibrated = JumpReach.Measure(new FloorTuning { PreserveJumpHeight = false });
         Assert.True(uncalibrated.Rise > reach.Rise + 0.2f);
         Assert.Throws<InvalidOperationException>(() => JumpReach.Measure(new FloorTuning { JumpSpeed = 1000, JumpStartTime = 0 }));
      }
   }
}
