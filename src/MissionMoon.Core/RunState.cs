using System;
using System.Collections.Generic;

namespace MissionMoon.Core {
   /// <summary>States one playthrough goes through.</summary>
   public enum RunPhase { Ready, Playing, Defeated, Won, Running = Playing, Victory = Won, Failed = Defeated, Defeat = Defeated }

   /// <summary>
   /// The whole state of one playthrough, and the only place that defines what the player may do. The running
   /// scene merely asks this core and acts on its answer, so "may he collect this crystal, may he board" are
   /// decided by a line a test can execute, not a flow branch only playtesting would reach.
   /// </summary>
   public sealed class RunState {
      /// <summary>How many times he may be struck before the run is lost.</summary>
      public const int MaxHearts = 3;

      readonly HashSet<string> crystals = new HashSet<string>();
      readonly HashSet<string> parts = new HashSet<string>();
      readonly HashSet<string> required;

      /// <summary>
      /// Set only through the StarTimes constructor chain; the CrystalGoals constructor leaves it
      /// default.
      /// </summary>
      public readonly StarTimes StarTimes;
      public readonly CrystalGoals Goals;
      public RunPhase Phase { get; private set; }
      public int Hearts { get; private set; }
      public int CrystalCount => crystals.Count;
      public int PartCount => parts.Count;
      public int RequiredCount => required.Count;
      public int TotalCrystals { get; private set; }
      public float Elapsed { get; private set; }
      public int StarFlags { get; private set; }
      public int StarTier => StarFlags;

      public RunState(int totalCrystals, IEnumerable<string> requiredIds, float threshold)
         : this(totalCrystals, requiredIds, new StarTimes(threshold)) { }

      public RunState(int totalCrystals, IEnumerable<string> requiredIds, StarTimes limits)
         : this(totalCrystals, requiredIds, CrystalGoals.ForTotal(totalCrystals)) {
         StarTimes = limits;
      }

      public RunState(int totalCrystals, IEnumerable<string> requiredIds, CrystalGoals goals) {
         // A total of zero is allowed; then no crystal can be collected.
         if (totalCrystals < 0) throw new ArgumentOutOfRangeException();
         TotalCrystals = totalCrystals;
         // The required ids are copied, so duplicates collapse and later changes to the caller's
         // sequence have no effect.
         required = new HashSet<string>(requiredIds);
         Goals = goals;
         Reset();
      }

      public void Reset() {
         crystals.Clear();
         parts.Clear();
         Hearts = MaxHearts;
         Elapsed = 0f;
         StarFlags = 0;
         Phase = RunPhase.Ready;
      }

      /// <summary>
      /// Starts only from Ready; Reset returns the run there.
      /// </summary>
      public void Start() { if (Phase == RunPhase.Ready) Phase = RunPhase.Playing; }

      public void Tick(float seconds) {
         if (Phase != RunPhase.Playing) return;
         // Negative ticks add nothing, and time counts only while Playing.
         Elapsed += Math.Max(0f, seconds);
      }

      /// <summary>
      /// Takes one crystal, true only when that crystal actually counted: never twice, and only while the run is
      /// underway. The total caps it, so a run cannot be overfilled.
      /// </summary>
      public bool CollectCrystal(string id) {
         // The cap is checked before Add, so a refused crystal is never recorded.
         return Phase == RunPhase.Playing && !string.IsNullOrEmpty(id) && crystals.Count < TotalCrystals
            && crystals.Add(id);
      }

      public bool CollectPart(string id) {
         // Ids outside the required set are refused.
         return Phase == RunPhase.Playing && required.Contains(id) && parts.Add(id);
      }

      /// <summary>Whether one part has been found, in any phase of the run.</summary>
      public bool HasPart(string id) {
         return parts.Contains(id);
      }

      public bool Damage() {
         if (Phase != RunPhase.Playing) return false;
         Hearts--;
         // Each hit costs one heart, so the third hit, 3 → 2 → 1 → 0, ends the run.
         if (Hearts <= 0) Phase = RunPhase.Defeated;
         return true;
      }

      /// <summary>
      /// The hatch only admits him once every required part is collected, and the crystals he brought back fix
      /// the tier that is kept in <see cref="StarFlags"/>.
      /// </summary>
      public bool Finish() {
         // With no required parts, Finish succeeds at any point while Playing.
         if (Phase != RunPhase.Playing || !parts.IsSupersetOf(required)) return false;
         Phase = RunPhase.Won;
         StarFlags = Goals.Tier(CrystalCount);
         return true;
      }
   }
}
