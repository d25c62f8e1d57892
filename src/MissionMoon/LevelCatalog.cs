/*
 * Holds the ordered level list and answers 1-based lookups, save-backed star and completion
 * queries, unlocking and catalog checks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MissionMoon
{
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "Kolobok", "Kolobok.Runtime", "LevelCatalog")]
    public sealed class LevelCatalog : ScriptableObject
    {
        public LevelData[] levels = new LevelData[0];
        public LevelData Get(int number) => levels == null || number <= 0 || number > levels.Length ? null : levels[number - 1];
        public int Flags(int number) { var d = Get(number); return d ? GameSaveStore.StarFlags(d.levelId) : 0; }
        public bool IsCompleted(int number) { var d = Get(number); return d && GameSaveStore.Completed(d.levelId); }
        /// <summary>
        /// Level 1 is unlocked whenever it exists; level n needs level n-1 to exist and be
        /// completed.
        /// </summary>
        public bool IsUnlocked(int number) { return Get(number) && (number == 1 || (Get(number - 1) && IsCompleted(number - 1))); }
        public List<string> ValidateCatalog()
        {
            var issues = new List<string>();
            var ids = new HashSet<string>();
            if (levels == null || levels.Length == 0) issues.Add("Каталог пуст.");
            else foreach (var d in levels) if (!d || string.IsNullOrEmpty(d.levelId) || !ids.Add(d.levelId)) issues.Add("Пустой уровень или повторный ID в каталоге.");
            return issues;
        }
    }
}
