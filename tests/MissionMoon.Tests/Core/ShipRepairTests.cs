/*
 * Checks ShipRepairRules, which prices each repair stage either by splitting a parts total or by
 * reading a four-entry price list. TryRestore advances a stage only when the parts cover its cost,
 * and NewReward pays only the gain over an earlier best.
 */
using System;
using MissionMoon.Core;
using Xunit;

namespace MissionMoon.Tests.Core {
   public class ShipRepairTests {
      [Fact]
      public void Cost_SplitsTheTotalIntoFourEqualShares() {
         // Totals below Stages are raised to Stages. Each stage then costs the floor or the
         // ceiling of parts/4, and the costs sum to parts. For example, a total of 10 gives stages
         // costing between 2 and 3, with the first stage at 3.
         for (var total = 0; total <= 23; total++) {
            var parts = Math.Max(ShipRepairRules.Stages, total);
            int low = parts / 4, high = (parts + 3) / 4, sum = 0;
            for (var stage = 0; stage < ShipRepairRules.Stages; stage++) {
               var cost = ShipRepairRules.Cost(total, stage);
               Assert.InRange(cost, low, high);
               sum += cost;
            }
            Assert.Equal(parts, sum);
            Assert.Equal(high, ShipRepairRules.Cost(total, 0));
            // A negative stage is priced like stage 0; stages at or past the end cost nothing.
            Assert.Equal(ShipRepairRules.Cost(total, 0), ShipRepairRules.Cost(total, -3));
            Assert.Equal(0, ShipRepairRules.Cost(total, ShipRepairRules.Stages));
            Assert.Equal(0, ShipRepairRules.Cost(total, 9));
         }
      }

      [Fact]
      public void Cost_ReadsAPriceList() {
         var prices = new[] { 5, 0, 2, 7 };
         // A zero entry in the list is charged as 1.
         Assert.Equal(new[] { 5, 1, 2, 7 }, new[] { ShipRepairRules.Cost(prices, 0), ShipRepairRules.Cost(prices, 1), ShipRepairRules.Cost(prices, 2), ShipRepairRules.Cost(prices, 3) });
         Assert.Equal(0, ShipRepairRules.Cost(prices, 4));
         // A null list is accepted only for stages past the end; for a real stage it throws, and
         // lists that are not four long throw as well.
         Assert.Equal(0, ShipRepairRules.Cost((int[])null, 4));
         Assert.Throws<ArgumentException>(() => ShipRepairRules.Cost((int[])null, 0));
         Assert.Throws<ArgumentException>(() => ShipRepairRules.Cost(new[] { 1, 2, 3 }, 0));
         Assert.Throws<ArgumentException>(() => ShipRepairRules.Cost(new[] { 1, 2, 3, 4, 5 }, 2));
      }

      [Fact]
      public void TryRestore_SpendsOnlyWhenAffordable() {
         int stage = 0, parts = 2;
         // Stage 0 of a total of 10 costs 3, so 2 parts are refused and nothing changes. With 6
         // parts the stage advances, leaving 6 − 3 = 3.
         Assert.False(ShipRepairRules.TryRestore(10, ref stage, ref parts));
         Assert.Equal((0, 2), (stage, parts));
         parts = 6;
         Assert.True(ShipRepairRules.TryRestore(10, ref stage, ref parts));
         Assert.Equal((1, 3), (stage, parts));
         stage = 4;
         Assert.False(ShipRepairRules.TryRestore(10, ref stage, ref parts));
         Assert.Equal((4, 3), (stage, parts));
         // Even when refused, a negative stage and negative parts are clamped to 0 through the
         // refs.
         stage = -2; parts = -5;
         Assert.False(ShipRepairRules.TryRestore(10, ref stage, ref parts));
         Assert.Equal((0, 0), (stage, parts));

         var prices = new[] { 1, 4, 2, 2 };
         stage = 1; parts = 3;
         // Stage 1 costs 4, so 3 parts are refused; 9 parts pay it, leaving 5 with the stage at 2.
         Assert.False(ShipRepairRules.TryRestore(prices, ref stage, ref parts));
         Assert.Equal((1, 3), (stage, parts));
         parts = 9;
         Assert.True(ShipRepairRules.TryRestore(prices, ref stage, ref parts));
         Assert.Equal((2, 5), (stage, parts));
         // A stage past the list is clamped to its length, 4, and nothing is spent.
         stage = 7;
         Assert.False(ShipRepairRules.TryRestore(prices, ref stage, ref parts));
         Assert.Equal((4, 5), (stage, parts));
      }

      [Fact]
      public void NewReward_PaysOnlyBeyondThePreviousBest() {
         Assert.Equal(2, ShipRepairRules.NewReward(3, 5));
         Assert.Equal(0, ShipRepairRules.NewReward(5, 3));
         // A negative previous best counts as 0, so the whole 4 is paid; a new result below the
         // best pays 0.
         Assert.Equal(4, ShipRepairRules.NewReward(-2, 4));
         Assert.Equal(0, ShipRepairRules.NewReward(0, -1));
      }
   }
}
