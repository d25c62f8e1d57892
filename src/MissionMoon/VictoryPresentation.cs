/*
 * Fills the victory panel from a GameSession: star badge, crystal and part counts with fill bars,
 * run time and the level's best time. When hidden, it only turns content off.
 */
using MissionMoon.Core;
using UnityEngine;
using UnityEngine.UI;
namespace MissionMoon
{
    public sealed class VictoryPresentation : MonoBehaviour
    {
        public GameObject content;
        public StarBadgeGraphic star;
        public ResultBarGraphic crystalFill, partFill;
        public Text crystalCount, partCount, time, best;
        /// <summary>
        /// Total ≤ 0 gives 0 and the result is clamped. For example, 3 of 4 gives 0.75 and 5 of 4
        /// gives 1.
        /// </summary>
        public static float Ratio(int found, int total) =>
            total <= 0 ? 0f : Mathf.Clamp01(found / (float)total);
        public void Show(GameSession session, bool visible)
        {
            content.SetActive(visible);
            if (!visible) return;
            RunState state = session.State;
            star.gameObject.SetActive(state.StarTier > 0);
            // The star is hidden at tier 0, but its tier is still kept at 1 or more.
            star.tier = Mathf.Max(1, state.StarTier);
            star.earned = true; star.SetVerticesDirty(); star.SetMaterialDirty();
            crystalCount.text = state.CrystalCount + "/" + state.TotalCrystals;
            // Delivered parts are added to both the found and total counts.
            int parts = state.PartCount + session.DeliveredParts;
            int totalParts = state.RequiredCount + session.DeliveredParts;
            partCount.text = parts + "/" + totalParts;
            SetFill(crystalFill, state.CrystalCount, state.TotalCrystals);
            SetFill(partFill, parts, totalParts);
            time.text = LevelCardView.FormatTime(state.Elapsed);
            best.text = LevelCardView.FormatTime(
                LunarProgress.BestTime(session.level.LevelId));
        }
        private static void SetFill(ResultBarGraphic fill, int found, int total)
        {
            fill.SetValue(Ratio(found, total));
        }
    }
}
