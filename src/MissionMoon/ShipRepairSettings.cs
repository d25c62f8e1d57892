/*
 * Holds the main menu's ship repair configuration, loaded from Resources at
 * Content/ShipRepairSettings: per-stage part costs, phrase and animation timings, the ship sprite
 * for each repair level and the phrase lists. OnValidate keeps stageCosts at
 * ShipRepairRules.Stages entries of at least 1 and recomputes totalParts as their sum, so the
 * default costs give 75.
 */
using UnityEngine;
using MissionMoon.Core;

namespace MissionMoon
{
    [CreateAssetMenu(menuName = "Лунный Заяц/Главное меню и ремонт")]
    public sealed class ShipRepairSettings : ScriptableObject
    {
        /// <summary>
        /// Hidden because OnValidate overwrites it with the sum of stageCosts.
        /// </summary>
        [HideInInspector] public int totalParts = 75;
        [Tooltip("Цены четырёх этапов ремонта: 25%, 50%, 75%, 100%. Детали списываются только по нажатию кнопки.")]
        public int[] stageCosts = { 10, 15, 25, 25 };
        [Min(0.1f)] public float phraseSeconds = 5f;
        [Min(0.05f)] public float progressAnimationSeconds = 0.45f;
        [Tooltip("Пять спрайтов: 0%, 25%, 50%, 75%, 100%.")]
        public Sprite[] shipStages = new Sprite[5];
        public Sprite restoreActive;
        public Sprite restoreDisabled;
        [Header("Фразы во время ремонта")] public MenuPhrase[] workingPhrases = new MenuPhrase[0];
        [Header("По одной фразе после 25%, 50%, 75%, 100%")] public MenuPhrase[] stagePhrases = new MenuPhrase[0];
        [Header("Фразы после полного восстановления")] public MenuPhrase[] happyPhrases = new MenuPhrase[0];

        public static ShipRepairSettings Load() => Resources.Load<ShipRepairSettings>("Content/ShipRepairSettings");

        void OnValidate()
        {
            // An array of the wrong length is replaced by the defaults, discarding all of its
            // entries.
            if (stageCosts == null || stageCosts.Length != ShipRepairRules.Stages) stageCosts = new[] { 10, 15, 25, 25 };
            totalParts = 0;
            for (int a = 0; a < stageCosts.Length; a++)
            {
                // With costs {0, 15, 25, 25} the first is raised to 1 and totalParts becomes 66.
                stageCosts[a] = Mathf.Max(1, stageCosts[a]);
                totalParts += stageCosts[a];
            }
            phraseSeconds = Mathf.Max(0.1f, phraseSeconds);
        }
    }
}
