/*
 * Holds static navigation state that survives scene loads. Play validates the chosen level, stores
 * it with its catalog and loads the gameplay scene, while ReturnToWorld stores a catalog request
 * and loads the menu scene. IsLoading blocks further navigation until EnterGame or EnterMenu
 * clears it, or until Load fails. The world request stays set until TakeWorldRequest consumes it,
 * because EnterMenu leaves it untouched.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MissionMoon
{
    public static class GameNavigation
    {
        public const string MenuScene = "Assets/Scenes/MainMenu.unity";
        public const string GameScene = "Assets/Scenes/Gameplay.unity";

        public static LevelData SelectedLevel { get; private set; }
        public static LevelCatalog CurrentCatalog { get; private set; }
        public static bool ShowWorldOnReturn { get; private set; }
        public static bool IsLoading { get; private set; }

        private static LevelCatalog worldToShow;

        /// <summary>
        /// Clears every static when a play session starts, so values can't carry over when static
        /// fields persist between sessions.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reset()
        {
            SelectedLevel = null;
            CurrentCatalog = null;
            worldToShow = null;
            ShowWorldOnReturn = false;
            IsLoading = false;
        }

        public static void EnterMenu()
        {
            IsLoading = false;
            SelectedLevel = null;
            CurrentCatalog = null;
        }

        public static LevelData EnterGame(LevelData fallback)
        {
            IsLoading = false;
            return SelectedLevel ? SelectedLevel : fallback;
        }

        public static void Play(LevelData data, LevelCatalog catalog = null)
        {
            if (!data || IsLoading) return;
            var errors = data.ValidateData(requirePlayable: true);
            // Validation runs before any state changes, so a rejected level leaves the previous
            // selection and IsLoading as they were.
            if (errors.Count > 0)
                throw new InvalidOperationException(string.Join("\n", errors));
            CurrentCatalog = catalog;
            SelectedLevel = data;
            Load(GameScene);
        }

        public static void ReturnToWorld(LevelCatalog catalog)
        {
            if (IsLoading) return; worldToShow = catalog; ShowWorldOnReturn = true; Load(MenuScene);
        }

        public static LevelCatalog TakeWorldRequest()
        {
            var result = worldToShow; worldToShow = null; ShowWorldOnReturn = false; return result;
        }

        public static void ReturnToMenu() { if (!IsLoading) Load(MenuScene); }

        private static void Load(string scene)
        {
            IsLoading = true;
            // Any failure, including Unity returning no load operation, resets IsLoading before
            // rethrowing, so navigation is not left blocked.
            try
            {
                if (SceneManager.LoadSceneAsync(scene, LoadSceneMode.Single) is null)
                    throw new InvalidOperationException("Не удалось загрузить сцену " + scene);
            }
            catch { IsLoading = false; throw; }
        }
    }
}
