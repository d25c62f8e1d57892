/*
 * Holds the volume levels, the music fade time and the clip entries for looping music and action
 * sounds in one asset, which Load reads from the Resources folder. Callers pick music by
 * MusicTheme through Music and one-shot sounds by a short string key through Sound. Both lookups
 * resolve only to the fields declared here.
 */
using UnityEngine;

namespace MissionMoon
{
    [CreateAssetMenu(menuName = "Лунный Заяц/Музыка и звуки")]
    public sealed class GameAudioSettings : ScriptableObject
    {
        [Header("Общая громкость")]
        [Range(0f, 1f)]
        [InspectorName("Музыка")]
        public float musicVolume = 0.6f;
        [Range(0f, 1f)]
        [InspectorName("Звуки")]
        public float soundVolume = 0.8f;
        [Min(0f)]
        [InspectorName("Плавная смена музыки, секунды")]
        public float fadeSeconds = 1f;

        [Header("Зацикленная музыка")]
        [InspectorName("Главное меню")]
        public AudioEntry mainMenu = new AudioEntry();
        [InspectorName("Вступление")]
        public AudioEntry introduction = new AudioEntry();
        [InspectorName("Море Мечты — карта и уровни")]
        public AudioEntry dreamSea = new AudioEntry();
        [InspectorName("Залив Радуги — карта и уровни")]
        public AudioEntry rainbowBay = new AudioEntry();
        [InspectorName("Озеро Зимы — карта и уровни")]
        public AudioEntry winterLake = new AudioEntry();
        /// <summary>
        /// Any theme without its own case falls to mainMenu, including the menu theme itself. A
        /// MusicTheme member added without a case here plays menu music.
        /// </summary>
        public AudioEntry Music(MusicTheme theme)
        {
            switch (theme)
            {
                case MusicTheme.Introduction: return introduction;
                case MusicTheme.DreamSea: return dreamSea;
                case MusicTheme.RainbowBay: return rainbowBay;
                case MusicTheme.WinterLake: return winterLake;
                default: return mainMenu;
            }
        }

        [Header("Звуки действий")]
        [InspectorName("Прыжок зайца")]
        public AudioEntry jump = new AudioEntry();
        [InspectorName("Сбор кристалла")]
        public AudioEntry crystal = new AudioEntry();
        [InspectorName("Сбор детали")]
        public AudioEntry part = new AudioEntry();
        [InspectorName("Клик по кнопке")]
        public AudioEntry click = new AudioEntry();
        [InspectorName("Ремонт корабля")]
        public AudioEntry repair = new AudioEntry();
        [InspectorName("Урон — потеря сердечка")]
        public AudioEntry hurt = new AudioEntry();
        [InspectorName("Уровень пройден")]
        public AudioEntry victory = new AudioEntry();
        /// <summary>
        /// Keys are matched exactly and case-sensitively, and "win" maps to the victory field. An
        /// unknown or null id returns null, so callers must check the result before playing it.
        /// </summary>
        public AudioEntry Sound(string id)
        {
            switch (id)
            {
                case "jump": return jump; case "crystal": return crystal; case "part": return part;
                case "click": return click; case "repair": return repair; case "hurt": return hurt;
                case "win": return victory; default: return null;
            }
        }

        /// <summary>
        /// Returns null when no GameAudioSettings asset exists at that Resources path.
        /// </summary>
        public static GameAudioSettings Load() { return Resources.Load<GameAudioSettings>("Audio/GameAudioSettings"); }
    }
}
