/*
 * Persists the sound and music switches as 0/1 integers through GameSaveStore, both on by default,
 * and raises Changed after each write is saved.
 */
using System;
using UnityEngine;

namespace MissionMoon
{
    public static class GameOptions
    {
        public static event Action Changed;

        public static bool Sound
        {
            get => GameSaveStore.GetInt("Options.Sound", 1) != 0;
            set => Set("Options.Sound", value);
        }

        public static bool Music
        {
            get => GameSaveStore.GetInt("Options.Music", 1) != 0;
            set => Set("Options.Music", value);
        }

        private static void Set(string key, bool value)
        {
            GameSaveStore.SetInt(key, value ? 1 : 0);
            GameSaveStore.Save();
            Changed?.Invoke();
        }

        /// <summary>
        /// Drops subscribers left from a previous play session.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reset() => Changed = null;
    }
}
