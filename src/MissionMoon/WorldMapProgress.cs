/*
 * Tracks where the world map stands: a per-world stop and the last visited world, both saved in
 * GameSaveStore under strings built by Key. RecordVictory moves the stop after a win, and Stop and
 * LastWorld read it back with fallbacks. CatalogForLevel and ReturnCatalog pick a level catalog.
 */
namespace MissionMoon
{
    public static class WorldMapProgress
    {
        /// <summary>
        /// Returns the catalog of the first world containing the level, matched by reference or by
        /// levelId. It returns fallback when there is no level, no content or no match.
        /// </summary>
        public static LevelCatalog CatalogForLevel(LevelData level,
            LevelCatalog fallback = null, LunarContent content = null)
        {
            if (!content) content = LunarContent.Load();
            if (level && content && content.worlds != null)
                foreach (WorldData world in content.worlds)
                    if (world && world.levels && world.levels.levels != null)
                        foreach (LevelData check in world.levels.levels)
                            if (check && (check == level || check.levelId == level.levelId))
                                return world.levels;
            return fallback;
        }
        /// <summary>
        /// For example, a world whose first level has id L1 is stored under Map.Stop.L1. Without a
        /// first level, the asset name is used instead.
        /// </summary>
        private static string Key(WorldData world)
        {
            LevelData first = world && world.levels ? world.levels.Get(1) : null;
            return "Map.Stop." + (first ? first.levelId : world ? world.name : "");
        }
        /// <summary>
        /// Returns a 1-based stop: the saved level if still present, otherwise the first level not
        /// reported completed, otherwise the last. A missing or empty world gives 1.
        /// </summary>
        public static int Stop(WorldData world)
        {
            if (!world || !world.levels || world.levels.levels == null ||
                world.levels.levels.Length == 0) return 1;
            var levels = world.levels.levels;
            string id = GameSaveStore.GetString(Key(world), "");
            for (int i = 0; i < levels.Length; i++)
                if (levels[i] && levels[i].levelId == id) return i + 1;
            for (int i = 0; i < levels.Length; i++)
                if (levels[i] && !GameSaveStore.Completed(levels[i].levelId)) return i + 1;
            return levels.Length;
        }
        /// <summary>
        /// Map.World holds a world's Key, so matching compares keys. With no match, the result is
        /// 0.
        /// </summary>
        public static int LastWorld(LunarContent content)
        {
            string id = GameSaveStore.GetString("Map.World", "");
            if (content && content.worlds != null)
                for (int i = 0; i < content.worlds.Length; i++)
                    if (content.worlds[i] && Key(content.worlds[i]) == id) return i;
            return 0;
        }
        public static void Visit(WorldData world)
        {
            if (!world) return;
            GameSaveStore.SetString("Map.World", Key(world));
            GameSaveStore.Save();
        }
        private static void SaveStop(WorldData world, int number)
        {
            LevelData level = world.levels.Get(number);
            if (!level) return;
            GameSaveStore.SetString(Key(world), level.levelId);
            Visit(world);
        }
        /// <summary>
        /// Matches by reference only. Each outcome goes through SaveStop, which also marks that
        /// world as last visited.
        /// </summary>
        public static void RecordVictory(LevelData level, bool firstCompletion,
            LunarContent content = null)
        {
            if (!level)
                return;
            if (!content)
                content = LunarContent.Load();
            if (!content)
                return;
            for (int w = 0; w < content.worlds.Length; w++)
            {
                var world = content.worlds[w];
                if (world == null || world.levels == null)
                    continue;
                var levels = world.levels.levels;
                for (int i = 0; i < levels.Length; i++)
                    if (levels[i] == level)
                    {
                        // A replay keeps the won level. A first win moves to the next level, or to
                        // level 1 of the next world after the last level, or otherwise stays put.
                        if (!firstCompletion)
                            SaveStop(world, i + 1);
                        else if (i + 1 < levels.Length)
                            SaveStop(world, i + 2);
                        else if (w + 1 < content.worlds.Length &&
                            content.worlds[w + 1] &&
                            content.worlds[w + 1].levels &&
                            content.worlds[w + 1].levels.Get(1))
                            SaveStop(content.worlds[w + 1], 1);
                        else
                            SaveStop(world, i + 1);
                        return;
                    }
            }
        }
        /// <summary>
        /// Returns the last visited world's catalog, or fallback when none is usable.
        /// </summary>
        public static LevelCatalog ReturnCatalog(LevelCatalog fallback)
        {
            LunarContent content = LunarContent.Load();
            if (!content || content.worlds.Length == 0) return fallback;
            WorldData world = content.worlds[LastWorld(content)];
            return !world || !world.levels ? fallback : world.levels;
        }
    }
}
