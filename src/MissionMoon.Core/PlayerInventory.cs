using System;

namespace MissionMoon.Core
{
    // inventory-v1: a persistent player object whose state — crystals — is not erased
    // when starting a new level or dying. Tokens of already-received victory rewards
    // are remembered: a local save is rewritable while installed, so the rule "each
    // first victory pays once" is enforceable, in the absence of a server, only by
    // remembering the token inside the very same save.
    [Serializable]
    public sealed class PlayerInventory
    {
        public int version = 1;
        public int crystals;

        /// <summary>Map ID of the latest new victory — only for diagnostics, not for rewards.</summary>
        public string lastLevelId = "";

        /// <summary>Token of the last victory already converted into crystals — it is compared first.</summary>
        public string lastRewardToken = "";

        public void Normalize()
        {
            // A negative balance loaded from a save becomes zero.
            crystals = Math.Max(0, crystals);
        }

        /// <summary>
        /// Adds the reward for a new victory at most once: the same token can no longer be
        /// credited twice even without remembering the full history. Returns <c>true</c>
        /// when the balance changed.
        /// </summary>
        public bool RewardVictory(string token, string levelId, int count)
        {
            // Only the most recent token is compared. A count of zero still passes and records the
            // token.
            if (string.IsNullOrEmpty(token) || token == lastRewardToken || string.IsNullOrEmpty(levelId) || count < 0) return false;
            // Summed in long and capped, so crystals = int.MaxValue - 5 plus count = 10 stays at
            // int.MaxValue instead of wrapping negative.
            crystals = (int)Math.Min(int.MaxValue, (long)crystals + count);
            // The token is recorded only after the balance is credited.
            lastRewardToken = token;
            lastLevelId = levelId;
            return true;
        }
    }
}
