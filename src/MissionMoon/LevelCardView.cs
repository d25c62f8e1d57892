/*
 * Fills a level card from LevelData: the preview, lit or unlit stars and Russian per-star crystal
 * requirements, coloured by whether each star is earned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>Карточка выбора уровня: превью и три звезды с требованиями по кристаллам.</summary>
    public sealed class LevelCardView : MonoBehaviour
    {
        public StarBadgeGraphic[] stars = new StarBadgeGraphic[3];
        public Text[] requirements = new Text[3];
        public LevelPreviewGraphic preview;

        public void Show(LevelData data)
        {
            if (preview) preview.Show(data);
            int flags = GameSaveStore.StarFlags(data.levelId);
            var goals = data.EffectiveCrystalGoals;
            for (int i = 0; i < 3; i++)
            {
                // The saved value acts as a star count: 2 lights stars one and two.
                if (i < stars.Length && stars[i]) stars[i].SetEarned(flags >= i + 1);
                if (i < requirements.Length && requirements[i])
                {
                    int count = goals.CountFor(i + 1);
                    requirements[i].text = "Соберите " + count + " " + CrystalWord(count);
                    requirements[i].color = flags >= i + 1 ? new Color(1f, .91f, .70f) : new Color(.74f, .79f, .87f);
                }
            }
        }

        /// <summary>
        /// Russian plural form: 21 → кристалл, 3 → кристалла, 12 and 25 → кристаллов; 11–14 are
        /// checked first because they take the plural despite ending in 1–4.
        /// </summary>
        public static string CrystalWord(int count)
        {
            int n = count % 100;
            if (n >= 11 && n <= 14) return "кристаллов";
            if (count % 10 == 1) return "кристалл";
            if (count % 10 >= 2 && count % 10 <= 4) return "кристалла";
            return "кристаллов";
        }

        public static string FormatTime(float seconds)
        {
            if (seconds < 0f || float.IsNaN(seconds) || float.IsInfinity(seconds)) return "--:--";
            // 125.7 s floors to 125 and prints 02:05; minutes are not capped, so 6000 s prints
            // 100:00.
            int total = Mathf.FloorToInt(seconds);
            return (total / 60).ToString("00") + ":" + (total % 60).ToString("00");
        }
    }
}
