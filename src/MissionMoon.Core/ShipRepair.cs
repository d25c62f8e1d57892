using System;

namespace MissionMoon.Core {
   /// <summary>
   /// Repairs the ship from collected parts, one stage at a time, always in the same order. The stages share
   /// the parts between them, so completing the ship spends every part there is. The rules work on integers
   /// and know nothing of Unity, so a shop and a test step through them instead of copying them.
   /// </summary>
   public static class ShipRepairRules {
      /// <summary>How many stages the ship has, and so how many times its parts can be spent.</summary>
      public const int Stages = 4;

      /// <summary>Clamps a stage count into the range that can be spent.</summary>
      public static int ClampStage(int stage) { return Math.Max(0, Math.Min(Stages, stage)); }

      /// <summary>
      /// The parts stage <paramref name="completedStages"/> costs, drawn from <paramref name="totalParts"/>:
      /// four equal shares each, the larger of them allocated first, and nothing once the ship is done. A total
      /// below four is treated as four, so every unfinished stage costs at least one part.
      /// </summary>
      public static int Cost(int totalParts, int completedStages) {
         int stage = ClampStage(completedStages);
         if (stage == Stages) return 0;
         // Totals below four become four, so no unfinished stage can cost zero.
         long total = Math.Max(Stages, totalParts);
         // Each stage costs the gap between the ceilings of total*(stage+1)/4 and total*stage/4,
         // so the four costs always add up to the total. With 10 parts they are 3, 2, 3, 2.
         // Working in long keeps total*4 from overflowing.
         return (int)((total * (stage + 1) + Stages - 1) / Stages - (total * stage + Stages - 1) / Stages);
      }

      /// <summary>
      /// Spends the parts that stage <paramref name="stage"/> costs, and returns whether the stage was restored.
      /// Nothing at all happens when the stage cannot be afforded: a part is only ever taken for a stage.
      /// </summary>
      public static bool TryRestore(int totalParts, ref int stage, ref int parts) {
         // The clamped stage and the non-negative parts are written back to the caller even when
         // the method returns false.
         stage = ClampStage(stage);
         parts = Math.Max(0, parts);
         if (stage == Stages) return false;
         int cost = Cost(totalParts, stage);
         if (parts < cost) return false;
         parts -= cost;
         stage++;
         return true;
      }

      /// <summary>
      /// The parts stage <paramref name="completedStages"/> costs, read from the given prices. Every unfinished
      /// stage costs at least one part, and a finished ship costs nothing.
      /// </summary>
      public static int Cost(int[] stageCosts, int completedStages) {
         int stage = ClampStage(completedStages);
         if (stage == Stages) return 0;
         // Prices are checked only for an unfinished ship, so a finished ship costs 0 even with
         // null prices.
         if (stageCosts == null || stageCosts.Length != Stages) throw new ArgumentException("Нужно задать цены четырёх ремонтов.", nameof(stageCosts));
         // A zero or negative price still costs one part.
         return Math.Max(1, stageCosts[stage]);
      }

      /// <summary>
      /// Spends the parts that stage <paramref name="stage"/> costs under those prices. Nothing at all happens
      /// when the stage cannot be afforded: a part is only ever taken for a stage.
      /// </summary>
      public static bool TryRestore(int[] stageCosts, ref int stage, ref int parts) {
         stage = ClampStage(stage);
         parts = Math.Max(0, parts);
         if (stage == Stages) return false;
         int cost = Cost(stageCosts, stage);
         if (parts < cost) return false;
         parts -= cost;
         stage++;
         return true;
      }

      /// <summary>
      /// The parts a course pays when it ends. Only what is collected beyond the previous best counts, so a
      /// repeat that does no better pays nothing.
      /// </summary>
      public static int NewReward(int previousBest, int collected) {
         // Negative inputs count as zero: a best of 5 and a haul of 8 pay 3.
         return Math.Max(0, Math.Max(0, collected) - Math.Max(0, previousBest));
      }
   }

   /// <summary>
   /// The times behind the legend's stars. <see cref="Seconds"/> is another name for the longest time.
   /// </summary>
   [System.Serializable]
   public struct StarTimes {
      /// <summary>The longest time under which a run still earns its star.</summary>
      public float three;

      /// <summary>The longest time, under another name.</summary>
      public float Seconds { get => three; set => three = value; }

      public StarTimes(float seconds) { three = seconds; }
      public StarTimes(float one, float two, float three) { this.three = three; }

      /// <summary>120 seconds, the value used when nothing else decides it.</summary>
      public static StarTimes Default => new StarTimes(120f);

      /// <summary>
      /// A limit must be a finite positive number: NaN fails every comparison, and infinity would be met by
      /// any run.
      /// </summary>
      public bool IsValid => !float.IsNaN(three) && !float.IsInfinity(three) && three > 0f;

      /// <summary>Whether <paramref name="elapsed"/> is within the longest time, as a flag bit.</summary>
      public int Flags(float elapsed) {
         // A time equal to the limit still earns the bit, and a NaN limit never does.
         return elapsed <= three ? 1 : 0;
      }
   }
}
