/*
 * Checks CameraFrame's framing helpers and PlayerInventory's victory rewards with fixed numbers.
 * The inventory calls must keep their written order, since each one sees the crystals and last
 * token left by the calls before it.
 */
using System;
using System.Linq;
using MissionMoon.Core;
using Xunit;

namespace MissionMoon.Tests.Core {
   public class CameraAndInventoryTests {
      [Fact]
      public void InsideLevel_KeepsTheViewWithinBounds() {
         Assert.Equal(10, CameraFrame.InsideLevel(10, 4, 0, 30));
         // A centre of 1 is pulled to 4, so a half-width of 4 starts the view at the level edge 0;
         // 29 goes to 30 − 4 = 26; a fifth argument of 1 lets the centre sit one closer, at 3.
         Assert.Equal(4, CameraFrame.InsideLevel(1, 4, 0, 30));
         Assert.Equal(26, CameraFrame.InsideLevel(29, 4, 0, 30));
         Assert.Equal(3, CameraFrame.InsideLevel(1, 4, 0, 30, 1));
         // A level narrower than the view shows its middle; negative extents count as zero.
         Assert.Equal(5, CameraFrame.InsideLevel(1, 8, 0, 10));
         Assert.Equal(0, CameraFrame.InsideLevel(-2, -4, 0, 30, -1));
      }

      [Fact]
      public void CircleCenter_PullsInsideButStaysNearTheHero() {
         V2 min = new V2(0, 0), max = new V2(20, 10);
         Assert.Equal(new V2(10, 5), CameraFrame.CircleCenter(new V2(10, 5), min, max, 3, 1));
         // The hero at x 1 would need the centre at 0 + 3 = 3, but the centre may move only the
         // safe radius 1 from the hero, so it stops at 2; with 5 it reaches 3.
         Assert.Equal(new V2(2, 5), CameraFrame.CircleCenter(new V2(1, 5), min, max, 3, 1));
         Assert.Equal(new V2(3, 5), CameraFrame.CircleCenter(new V2(1, 5), min, max, 3, 5));
         // The safe radius never exceeds the view radius.
         Assert.Equal(new V2(-2, 5), CameraFrame.CircleCenter(new V2(-5, 5), min, max, 3, 100));
      }

      [Fact]
      public void KeepVisible_HoldsTheTargetInsideTheSafeBand() {
         Assert.Equal(0, CameraFrame.KeepVisible(0, 0, 10, 1, 0.2f, 0.8f));
         // The numbers fit a band from 0.2 to 0.8 across a span of twice 10 around the centre,
         // which reaches 6 past it: the target's far edge 8 + 1 = 9 puts the centre at 9 − 6 = 3.
         Assert.Equal(3, CameraFrame.KeepVisible(0, 8, 10, 1, 0.2f, 0.8f), 4);
         Assert.Equal(-3, CameraFrame.KeepVisible(0, -8, 10, 1, 0.2f, 0.8f), 4);
         // A target too big for the band is centred in it; the band edges are clamped around the middle.
         Assert.Equal(7, CameraFrame.KeepVisible(0, 7, 10, 6, 0.2f, 0.8f), 4);
         Assert.Equal(10.9f, CameraFrame.KeepVisible(0, 7, 10, 6, 0.1f, 0.3f), 4);
      }

      [Fact]
      public void TurnBlend_EasesFromZeroToOne() {
         Assert.Equal(new[] { 0f, 0f, 0.5f, 1f, 1f }, new[] { -1f, 0f, 0.5f, 1f, 2f }.Select(CameraFrame.TurnBlend));
         Assert.True(CameraFrame.TurnBlend(0.02f) < 0.0001f && CameraFrame.TurnBlend(0.98f) > 0.9999f);
         for (var t = 0.05f; t <= 1; t += 0.05f) Assert.True(CameraFrame.TurnBlend(t) > CameraFrame.TurnBlend(t - 0.05f));
      }

      [Fact]
      public void RewardVictory_PaysOncePerToken() {
         var inventory = new PlayerInventory { crystals = 4 };
         Assert.True(inventory.RewardVictory("win-1", "moon-1", 5));
         Assert.Equal(9, inventory.crystals);
         Assert.False(inventory.RewardVictory("win-1", "moon-1", 5));
         Assert.True(inventory.RewardVictory("win-2", "moon-2", 0));
         Assert.Equal("moon-2", inventory.lastLevelId);
         // None of these refusals touches the crystals or the stored token.
         Assert.False(inventory.RewardVictory("", "moon-3", 1));
         Assert.False(inventory.RewardVictory(null, "moon-3", 1));
         Assert.False(inventory.RewardVictory("win-3", "", 1));
         Assert.False(inventory.RewardVictory("win-3", "moon-3", -1));
         Assert.Equal(9, inventory.crystals);
         Assert.Equal("win-2", inventory.lastRewardToken);
         // Adding int.MaxValue to 9 crystals stops at int.MaxValue instead of wrapping to a
         // negative count.
         Assert.True(inventory.RewardVictory("win-3", "moon-3", int.MaxValue));
         Assert.Equal(int.MaxValue, inventory.crystals);
      }
   }
}
