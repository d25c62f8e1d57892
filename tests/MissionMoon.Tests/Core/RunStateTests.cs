/*
 * xUnit facts that pin down the run model. A RunState is built from a crystal total, the required
 * part names, and either a time limit or crystal goals. It accepts crystals, parts, damage, ticks
 * and finishing only while it is in the playing phase. Once the run is won or defeated, it refuses
 * further changes. CrystalGoals and StarTimes supply the thresholds that grade a run, and their
 * IsValid checks reject thresholds that cannot be used.
 */
using System;
using System.Linq;
using MissionMoon.Core;
using Xunit;

namespace MissionMoon.Tests.Core {
   public class RunStateTests {
      /// <summary>
      /// Builds a run that is already started, with three crystals by default and "engine" and
      /// "wing" required, for tests that need a live run.
      /// </summary>
      static RunState Playing(int crystals = 3) {
         var run = new RunState(crystals, new[] { "engine", "wing" }, 60f);
         run.Start();
         return run;
      }

      [Fact]
      public void Crystals_CountOnceEachCappedAtTotalOnlyWhilePlaying() {
         var run = new RunState(2, new[] { "engine" }, 60f);
         // Before Start the run is not playing, so the same id that counts later is refused here.
         Assert.False(run.CollectCrystal("c1"));
         run.Start();
         Assert.True(run.CollectCrystal("c1"));
         Assert.False(run.CollectCrystal("c1"));
         // Empty and null ids are both refused rather than counted as crystals.
         Assert.False(run.CollectCrystal(""));
         Assert.False(run.CollectCrystal(null));
         Assert.True(run.CollectCrystal("c2"));
         // A third new id is refused because the count is capped at the total of 2.
         Assert.False(run.CollectCrystal("c3"));
         Assert.Equal(2, run.CrystalCount);
         run.CollectPart("engine");
         run.Finish();
         // Finish, Reset and Start give a fresh count, and "c1" counts again, so the ids seen in
         // the earlier run are forgotten.
         run.Reset();
         run.Start();
         Assert.Equal(0, run.CrystalCount);
         Assert.True(run.CollectCrystal("c1"));
         // A negative crystal total is rejected when the run is constructed.
         Assert.Throws<ArgumentOutOfRangeException>(() => new RunState(-1, new string[0], 60f));
      }

      [Fact]
      public void Parts_OnlyRequiredOnesCount() {
         var run = new RunState(3, new[] { "engine", "wing" }, 60f);
         Assert.False(run.CollectPart("engine"));
         run.Start();
         // A name that is not in the required list does not count as a part.
         Assert.False(run.CollectPart("spoon"));
         Assert.True(run.CollectPart("engine"));
         Assert.False(run.CollectPart("engine"));
         Assert.Equal(1, run.PartCount);
         Assert.True(run.HasPart("engine"));
         Assert.False(run.HasPart("wing"));
      }

      [Fact]
      public void Damage_EndsTheRunAfterMaxHearts() {
         var run = new RunState(3, new[] { "engine" }, 60f);
         Assert.False(run.Damage());
         run.Start();
         // The loop deals one hit fewer than MaxHearts; each hit reports true and the run keeps
         // playing until the final hit.
         for (var i = 1; i < RunState.MaxHearts; i++) {
            Assert.True(run.Damage());
            Assert.Equal(RunPhase.Playing, run.Phase);
         }
         Assert.True(run.Damage());
         Assert.Equal(RunPhase.Defeated, run.Phase);
         Assert.Equal(0, run.Hearts);
         // Once defeated, damage, parts and finishing are all refused.
         Assert.False(run.Damage());
         Assert.False(run.CollectPart("engine"));
         Assert.False(run.Finish());
         // Start does not bring a defeated run back to playing.
         run.Start();
         Assert.Equal(RunPhase.Defeated, run.Phase);
      }

      [Fact]
      public void Tick_CountsOnlyPlayingTime() {
         var run = new RunState(3, new[] { "engine" }, 60f);
         run.Tick(5);
         run.Start();
         run.Tick(2);
         // A negative tick adds nothing, so the total is 2 + 0.5 = 2.5.
         run.Tick(-4);
         run.Tick(0.5f);
         Assert.Equal(2.5f, run.Elapsed);
         run.CollectPart("engine");
         run.Finish();
         // After a finish the clock no longer advances.
         run.Tick(3);
         Assert.Equal(2.5f, run.Elapsed);
      }

      [Fact]
      public void Finish_NeedsEveryPartAndKeepsTheCrystalTier() {
         // This overload takes crystal goals of 2, 5 and 8 in place of a time limit.
         var run = new RunState(10, new[] { "engine", "wing" }, new CrystalGoals(2, 5, 8));
         run.Start();
         for (var i = 0; i < 5; i++) run.CollectCrystal("c" + i);
         run.CollectPart("engine");
         // Finishing with only one of the two required parts fails and leaves the run playing.
         Assert.False(run.Finish());
         Assert.Equal(RunPhase.Playing, run.Phase);
         run.CollectPart("wing");
         Assert.True(run.Finish());
         Assert.Equal(RunPhase.Won, run.Phase);
         // Five crystals reach the threshold of 5 but not 8, so the tier is 2, matching Tier(5)
         // below.
         Assert.Equal(2, run.StarFlags);
         Assert.False(run.Finish());
         // A won run refuses late crystals just as a defeated one does.
         Assert.False(run.CollectCrystal("late"));

         var empty = Playing();
         empty.CollectPart("engine");
         empty.CollectPart("wing");
         Assert.True(empty.Finish());
         // With no crystals collected the flags stay at 0, even though the run is won.
         Assert.Equal(0, empty.StarFlags);
         // With zero crystals and no required parts, finishing succeeds at once.
         var none = new RunState(0, new string[0], 60f);
         none.Start();
         Assert.True(none.Finish());
      }

      [Fact]
      public void CrystalGoals_ThresholdsAndTiers() {
         var goals = CrystalGoals.ForTotal(8);
         // The examples show the top goal equals the total, e.g. 8 gives 4, 6, 8 and 5 gives 3, 4,
         // 5; a total of 0 still gives goals of 1.
         Assert.Equal(new CrystalGoals(4, 6, 8), goals);
         Assert.Equal(new CrystalGoals(3, 4, 5), CrystalGoals.ForTotal(5));
         Assert.Equal(new CrystalGoals(1, 1, 1), CrystalGoals.ForTotal(0));
         Assert.True(goals.IsValid(8));
         // The top goal of 8 does not fit a total of 7.
         Assert.False(goals.IsValid(7));
         // The goals derived for a total of 2 fail their own check.
         Assert.False(CrystalGoals.ForTotal(2).IsValid(2));
         // A zero first goal fails, and so do goals that are not strictly increasing (2,2,3 and
         // 1,3,3).
         Assert.False(new CrystalGoals(0, 1, 2).IsValid(5));
         Assert.False(new CrystalGoals(2, 2, 3).IsValid(5));
         Assert.False(new CrystalGoals(1, 3, 3).IsValid(5));

         var tiers = new CrystalGoals(2, 5, 8);
         // Tier counts the goals reached: 1→0, 2 and 4→1, 5 and 7→2, 8 and above→3.
         Assert.Equal(new[] { 0, 1, 1, 2, 2, 3, 3 }, new[] { 1, 2, 4, 5, 7, 8, 20 }.Select(tiers.Tier));
         // CountFor maps tiers 1 to 3 back to their thresholds.
         Assert.Equal(new[] { 2, 5, 8 }, new[] { 1, 2, 3 }.Select(tiers.CountFor));
      }

      [Fact]
      public void StarTimes_FlagWithinTheLimitAndRefuseUnusableLimits() {
         var times = new StarTimes(1, 2, 90);
         // The limit is inclusive: exactly 90 seconds yields flag 1, and 90.01 yields 0.
         Assert.Equal(1, times.Flags(90));
         Assert.Equal(0, times.Flags(90.01f));
         Assert.Equal(120f, StarTimes.Default.Seconds);
         Assert.True(times.IsValid);
         // Zero, negative, NaN and infinite limits all make StarTimes invalid.
         foreach (var bad in new[] { 0f, -1f, float.NaN, float.PositiveInfinity })
            Assert.False(new StarTimes(bad).IsValid);
      }
   }
}
