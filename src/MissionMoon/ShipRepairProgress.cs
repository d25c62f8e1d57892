using System;
using MissionMoon.Core;

namespace MissionMoon
{
    /// <summary>Ship parts gathered for the repair and the stage reached, kept through GameSaveStore.</summary>
    public static class ShipRepairProgress
    {
        /// <summary>
        /// BestKey ends in a dot and takes the level id appended, giving one record per level.
        /// </summary>
        private const string PartsKey = "ShipRepair.Parts.v1", StageKey = "ShipRepair.Stage.v1", BestKey = "ShipRepair.Best.v1.";

        public static event Action Changed;
        /// <summary>
        /// A negative stored count reads as 0.
        /// </summary>
        public static int Parts => Math.Max(0, GameSaveStore.GetInt(PartsKey));
        public static int Stage => ShipRepairRules.ClampStage(GameSaveStore.GetInt(StageKey));

        /// <summary>Pays only the parts beyond the best count recorded for the level: a repeat that does no better pays nothing.</summary>
        public static void AwardLevel(string levelId, int parts)
        {
            int best = GameSaveStore.GetInt(BestKey + levelId);
            int reward = ShipRepairRules.NewReward(best, parts);
            // A better count is recorded even when the reward is 0.
            if (parts > best) GameSaveStore.SetInt(BestKey + levelId, parts);
            if (reward > 0) GameSaveStore.SetInt(PartsKey, Parts + reward);
            GameSaveStore.Save();
            // Listeners are notified only when parts were actually paid.
            if (reward > 0 && Changed != null) Changed();
        }
    }
}
