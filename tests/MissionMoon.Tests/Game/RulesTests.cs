/*
 * Tests the game's rule layer by direct calls, without clicking: the key-value save store and its
 * temporary test profile, the player profile and one-time victory rewards, ship-part and world-map
 * progress, best times and note purchases, data checks for levels, staged game levels and
 * catalogs, and text lookup with fallbacks. Most tests begin with Play.Start or Lunar, which
 * reboot the player with in-memory saves so that earlier tests leave no progress behind. The check
 * tests break one thing at a time on a copy of the known-good first level, and AssertIssues
 * demands exactly the expected messages. Tests that depend on number formatting switch
 * CurrentCulture to a comma-decimal culture and restore it in finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MissionMoon.Core;
using MissionMoon.Player;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;
using Object = UnityEngine.Object;

namespace MissionMoon.Tests.Game {
   /// <summary>The rules the game's jobs rest on: saves, progress, level checks, catalogs and texts.</summary>
   [Collection("Game")]
   public class RulesTests {
      /// <summary>
      /// Reboots before loading the content, so every test that uses it starts from an empty
      /// profile.
      /// </summary>
      static LunarContent Lunar() {
         Play.Start();
         return LunarContent.Load();
      }

      /// <summary>Each expected part is in exactly one issue, and there is no other issue.</summary>
      static void AssertIssues(IList<string> issues, params string[] expected) {
         // The count check comes first, so an extra or missing issue fails with every issue
         // listed; with no expected parts it demands a list with no issues.
         Assert.True(issues.Count == expected.Length, "Issues: " + string.Join(" | ", issues));
         // Single makes each part match exactly one issue, so a message reported twice, or a part
         // found in two issues, fails.
         foreach (string part in expected) Assert.Single(issues, issue => issue.Contains(part));
      }

      /// <summary>A culture that writes 1,5: the saves and texts must not depend on it.</summary>
      static CultureInfo CommaCulture() {
         // The invariant culture is read-only, so it is cloned to get a writable copy; only the
         // decimal separator changes, so 1.5 prints as "1,5".
         var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
         culture.NumberFormat.NumberDecimalSeparator = ",";
         return culture;
      }

      // ---- saves ----

      [Fact]
      public void SaveStore_KeepsValuesAndKeepsATestProfileApart() {
         Play.Start();
         // Keys that were never set return the default supplied by the caller.
         Assert.Equal(7, GameSaveStore.GetInt("Rules.Number", 7));
         Assert.Equal("none", GameSaveStore.GetString("Rules.Text", "none"));
         GameSaveStore.SetInt("Rules.Number", 42);
         GameSaveStore.SetString("Rules.Text", "Луна");
         Assert.Equal(42, GameSaveStore.GetInt("Rules.Number", 7));
         Assert.Equal("Луна", GameSaveStore.GetString("Rules.Text"));

         // An editor test run works on a temporary profile: the real save is neither read nor written.
         var settings = ScriptableObject.CreateInstance<GameTestSettings>();
         // With keepProfile false the test profile starts empty, so Rules.Number falls back to 7
         // even though the real store holds 42.
         settings.keepProfile = false;
         GameSaveStore.BeginTest(settings);
         Assert.Equal(7, GameSaveStore.GetInt("Rules.Number", 7));
         GameSaveStore.SetInt("Rules.Number", 5);
         Assert.Equal(5, GameSaveStore.GetInt("Rules.Number"));
         // ResetTest ends the test profile; the earlier 42 reads again, so the 5 never reached the
         // real save.
         GameSaveStore.ResetTest();
         Assert.Equal(42, GameSaveStore.GetInt("Rules.Number"));
      }

      [Fact]
      public void SaveStore_CompletedComesFromTheKeyOrAnOlderSavesStarBits() {
         Play.Start();
         // With neither key present the level counts as not completed.
         Assert.False(GameSaveStore.Completed("old"));
         // In an older save a star value of 4 counts as completed, while 8 does not.
         GameSaveStore.SetInt("Progress.Stars.old", 0b100);
         Assert.True(GameSaveStore.Completed("old"));
         GameSaveStore.SetInt("Progress.Stars.old", 0b1000);
         Assert.False(GameSaveStore.Completed("old"));
         GameSaveStore.SetInt("Progress.Stars.old", 0b1);
         // Once the Completed key exists it decides alone: 0 with a star bit set reads false, and
         // 1 with no stars reads true.
         GameSaveStore.SetInt("Progress.Completed.old", 0);
         Assert.False(GameSaveStore.Completed("old"));
         GameSaveStore.SetInt("Progress.Completed.old", 1);
         GameSaveStore.SetInt("Progress.Stars.old", 0);
         Assert.True(GameSaveStore.Completed("old"));
      }

      [Fact]
      public void SaveStore_StarFlagsStayInRangeAndAVictoryKeepsTheBest() {
         Play.Start();
         // Stored values are clamped into range when read: 9 reads as 3 and −2 as 0.
         GameSaveStore.SetInt("Progress.CrystalStars.v1.a", 9);
         GameSaveStore.SetInt("Progress.CrystalStars.v1.b", -2);
         Assert.Equal(3, GameSaveStore.StarFlags("a"));
         Assert.Equal(0, GameSaveStore.StarFlags("b"));

         // RecordVictory takes the level id, the stars and the crystals; it marks the level
         // completed and stores both numbers.
         GameSaveStore.RecordVictory("c", 2, 6);
         Assert.True(GameSaveStore.Completed("c"));
         Assert.Equal((2, 6), (GameSaveStore.StarFlags("c"), GameSaveStore.BestCrystals("c")));
         // Stars and crystals keep their bests separately: fewer stars keep 2, while 9 crystals
         // beat 6.
         GameSaveStore.RecordVictory("c", 1, 9);
         Assert.Equal((2, 9), (GameSaveStore.StarFlags("c"), GameSaveStore.BestCrystals("c")));
         // 5 stars clamp to 3 and beat 2, while 3 crystals leave the best at 9.
         GameSaveStore.RecordVictory("c", 5, 3);
         Assert.Equal((3, 9), (GameSaveStore.StarFlags("c"), GameSaveStore.BestCrystals("c")));
      }

      [Fact]
      public void Profile_RoundTripsAndADamagedOneReadsAsNew() {
         Play.Start();
         PlayerProfileStore.Save(new PlayerInventory { crystals = 12, lastLevelId = "lunar_w1_01", lastRewardToken = "run1" });
         var read = PlayerProfileStore.Read();
         Assert.Equal((12, "lunar_w1_01", "run1"), (read.crystals, read.lastLevelId, read.lastRewardToken));

         // A truncated JSON profile reads as a new, empty profile with 0 crystals and empty
         // strings, not as an exception or nulls.
         GameSaveStore.SetString("Profile.v1", "{ crystals: 12");
         read = PlayerProfileStore.Read();
         Assert.Equal((0, "", ""), (read.crystals, read.lastLevelId, read.lastRewardToken));
      }

      [Fact]
      public void Profile_AVictoryTokenPaysOnce() {
         Play.Start();
         // The same token twice pays 5 only once; a new token adds 3, for 8.
         PlayerProfileStore.RewardVictory("run1", "lunar_w1_01", 5);
         PlayerProfileStore.RewardVictory("run1", "lunar_w1_01", 5);
         Assert.Equal(5, PlayerProfileStore.Read().crystals);
         PlayerProfileStore.RewardVictory("run2", "lunar_w1_01", 3);
         Assert.Equal(8, PlayerProfileStore.Read().crystals);
      }

      [Fact]
      public void ShipRepair_ARepeatThatDoesNoBetterPaysNothing() {
         Play.Start();
         int changes = 0;
         // Counts Changed events; the handler is removed in finally so the static event keeps
         // nothing from this test.
         Action changed = () => changes++;
         ShipRepairProgress.Changed += changed;
         try {
            // Level a: 2 parts, then a repeat of 2 and a lower 1 add nothing; raising it to 3 adds
            // 1 and level b adds 1, so 4 parts. Three Changed events follow, one for each award
            // that added parts.
            ShipRepairProgress.AwardLevel("a", 2);
            ShipRepairProgress.AwardLevel("a", 2);
            ShipRepairProgress.AwardLevel("a", 1);
            Assert.Equal(2, ShipRepairProgress.Parts);
            ShipRepairProgress.AwardLevel("a", 3);
            Assert.Equal(3, ShipRepairProgress.Parts);
            ShipRepairProgress.AwardLevel("b", 1);
            Assert.Equal(4, ShipRepairProgress.Parts);
            Assert.Equal(3, changes);
         } finally { ShipRepairProgress.Changed -= changed; }
      }

      [Fact]
      public void WorldMap_StopWithoutARecordIsTheFirstLevelNotCompleted() {
         var world = Lunar().worlds[0];
         // Level 2 completed alone leaves the stop at 1; once level 1 is completed as well, the
         // stop is 2, the last of this world's two levels.
         Assert.Equal(1, WorldMapProgress.Stop(world));
         GameSaveStore.RecordVictory(world.levels.Get(2).levelId, 1);
         Assert.Equal(1, WorldMapProgress.Stop(world));
         GameSaveStore.RecordVictory(world.levels.Get(1).levelId, 1);
         Assert.Equal(2, WorldMapProgress.Stop(world));
      }

      [Fact]
      public void WorldMap_StopMovesOnAfterAFirstWinAndStaysOnAReplay() {
         var content = Lunar();
         WorldData first = content.worlds[0], second = content.worlds[1];
         // The second world's level 1 is completed only in the save store, not through the map's
         // own record.
         GameSaveStore.RecordVictory(second.levels.Get(1).levelId, 1);

         // The bool marks a first win: a first win on level 1 moves the stop to 2 and leaves the
         // last world at 0, and a replay of level 1 puts the stop back to 1.
         WorldMapProgress.RecordVictory(first.levels.Get(1), true);
         Assert.Equal((2, 0), (WorldMapProgress.Stop(first), WorldMapProgress.LastWorld(content)));
         WorldMapProgress.RecordVictory(first.levels.Get(1), false);
         Assert.Equal(1, WorldMapProgress.Stop(first));
         // A first win on the first world's last level moves the journey to the second world at
         // stop 1, even though its level 1 is already completed.
         WorldMapProgress.RecordVictory(first.levels.Get(2), true);
         Assert.Equal((1, 1), (WorldMapProgress.Stop(second), WorldMapProgress.LastWorld(content)));
         // A first win on the second world's level 2 puts that world's stop at 2.
         WorldMapProgress.RecordVictory(second.levels.Get(2), true);
         Assert.Equal(2, WorldMapProgress.Stop(second));
      }

      [Fact]
      public void WorldMap_FindsALevelsCatalogAndTheWorldToReturnTo() {
         var content = Lunar();
         WorldData first = content.worlds[0], second = content.worlds[1];
         var fallback = ScriptableObject.CreateInstance<LevelCatalog>();
         LevelData level = second.levels.Get(2);
         var sameId = ScriptableObject.CreateInstance<LevelData>();
         sameId.levelId = level.levelId;
         var unknown = ScriptableObject.CreateInstance<LevelData>();
         unknown.levelId = "elsewhere";
         // The catalog is matched by level id, so a different asset with the same id still maps to
         // the second world; an unknown id gets the fallback.
         Assert.Same(second.levels, WorldMapProgress.CatalogForLevel(level, fallback));
         Assert.Same(second.levels, WorldMapProgress.CatalogForLevel(sameId, fallback));
         Assert.Same(fallback, WorldMapProgress.CatalogForLevel(unknown, fallback));

         // Before any visit, the last world is 0 and the return catalog is the first world's;
         // Visit switches both to the second world.
         Assert.Equal(0, WorldMapProgress.LastWorld(content));
         Assert.Same(first.levels, WorldMapProgress.ReturnCatalog(fallback));
         WorldMapProgress.Visit(second);
         Assert.Equal(1, WorldMapProgress.LastWorld(content));
         Assert.Same(second.levels, WorldMapProgress.ReturnCatalog(fallback));
         // Once an empty content asset is registered at that resource path, no world catalog is
         // found and the fallback comes back.
         Host.RegisterResource("Content/LunarContent", ScriptableObject.CreateInstance<LunarContent>());
         Assert.Same(fallback, WorldMapProgress.ReturnCatalog(fallback));
      }

      [Fact]
      public void Lunar_BestTimeOnlyImproves() {
         Play.Start();
         var culture = CultureInfo.CurrentCulture;
         // Under the comma culture, a time such as 50.5 must still store and read back unchanged.
         CultureInfo.CurrentCulture = CommaCulture();
         try {
            // A level with no recorded time reads as −1.
            Assert.Equal(-1f, LunarProgress.BestTime("a"));
            LunarProgress.RecordTime("a", 50.5f);
            // 60 is slower than 50.5 and is ignored; 40.25 is faster and replaces it.
            LunarProgress.RecordTime("a", 60f);
            Assert.Equal(50.5f, LunarProgress.BestTime("a"));
            LunarProgress.RecordTime("a", 40.25f);
            Assert.Equal(40.25f, LunarProgress.BestTime("a"));
         } finally { CultureInfo.CurrentCulture = culture; }
      }

      [Fact]
      public void Lunar_BuySpendsOnceAndRefusesWithoutCrystals() {
         LunarNote note = Lunar().notes[0];
         // One crystal short: Buy refuses, the note stays unowned and the balance is untouched.
         PlayerProfileStore.Save(new PlayerInventory { crystals = note.price - 1 });
         Assert.False(LunarProgress.Buy(note));
         Assert.False(LunarProgress.Owned(note.id));
         Assert.Equal(note.price - 1, PlayerProfileStore.Read().crystals);

         // With 2p + 1 crystals the first Buy spends p and leaves p + 1; a second Buy of the owned
         // note returns false and spends nothing.
         PlayerProfileStore.Save(new PlayerInventory { crystals = 2 * note.price + 1 });
         Assert.True(LunarProgress.Buy(note));
         Assert.True(LunarProgress.Owned(note.id));
         Assert.False(LunarProgress.Buy(note));
         Assert.Equal(note.price + 1, PlayerProfileStore.Read().crystals);
      }

      // ---- level checks and catalogs ----

      [Fact]
      public void LevelData_ReportsEachKindOfErrorOnce() {
         var content = Lunar();
         // Every level in the content must pass with no issues, so each case below starts from a
         // level whose only issue is its own break.
         foreach (var world in content.worlds)
            foreach (var level in world.levels.levels) AssertIssues(level.ValidateData());
         LevelData source = content.worlds[0].levels.Get(1);
         // Counts as a crystal only a crystal pickup that has an id.
         Func<LevelObjectData, bool> crystal = o => o.pickupKind == PickupKind.Crystal && o.pickupId != null;
         // Each case breaks one thing. Removing one crystal hits only the crystal minimum, while
         // keeping three crystals also breaks the star thresholds. The three tile faults (a null
         // tile, a repeated position and a nonzero z) give one issue with the count 3.
         var cases = new (Action<LevelData> breakIt, string[] expected)[] {
            (l => l.formatVersion = 2, new[] { "версия данных" }),
            (l => l.levelId = "", new[] { "постоянного ID" }),
            (l => l.rules = null, new[] { "правила (Rules)" }),
            (l => l.objects = l.objects.Where(o => o.pickupId != source.objects.First(crystal).pickupId).ToArray(), new[] { "минимум 5 кристаллов" }),
            (l => l.objects = l.objects.Where(o => !crystal(o)).Concat(l.objects.Where(crystal).Take(3)).ToArray(), new[] { "минимум 5 кристаллов", "Пороги звёзд" }),
            (l => l.movement = null, new[] { "профиль движения" }),
            (l => l.groundBrush = null, new[] { "кисть грунта" }),
            (l => l.areaSize = new Vector3Int(24, 12, 0), new[] { "игровой области" }),
            (l => l.killBoundsMax = l.killBoundsMin, new[] { "границы поражения" }),
            (l => l.tiles = null, new[] { "массива тайлов" }),
            (l => l.tiles = new LevelTileData[0], new[] { "не содержит грунта" }),
            (l => { l.tiles[0].tile = null; l.tiles[1].position = l.tiles[2].position; l.tiles[3].position += new Vector3Int(0, 0, 1); },
               new[] { "тайлы грунта: 3." }),
            (l => l.objects.First(o => o.prefab.GetComponent<Hazard>()).prefab = null, new[] { "не назначен префаб" }),
            (l => l.objects.Where(crystal).ElementAt(1).pickupId = l.objects.First(crystal).pickupId, new[] { "повторный ID предмета" }),
            (l => l.objects = l.objects.Concat(l.objects.Where(o => o.prefab.GetComponent<LevelExit>())).ToArray(), new[] { "один портал" }),
            (l => l.objects = l.objects.Where(o => o.pickupKind != PickupKind.Part || o.pickupId == null).ToArray(), new[] { "от 1 до 5 деталей" }),
         };
         foreach (var (breakIt, expected) in cases) {
            // Each case works on its own instance made from the source asset, so cases do not see
            // each other's breaks.
            LevelData copy = Object.Instantiate(source);
            breakIt(copy);
            AssertIssues(copy.ValidateData(), expected);
         }

         // A draft needs no crystals, ground, parts or portal until it is played; its array must still be there.
         LevelData draft = Object.Instantiate(source);
         // With requirePlayable false, empty tile and object arrays pass, but a null object array
         // is still reported.
         draft.tiles = new LevelTileData[0];
         draft.objects = new LevelObjectData[0];
         AssertIssues(draft.ValidateData(requirePlayable: false));
         draft.objects = null;
         AssertIssues(draft.ValidateData(requirePlayable: false), "массива объектов");
      }

      /// <summary>A level as the game scene holds it: a Grid with the ground Tilemap, the entrance and the objects, loaded by LevelLayoutLoader.</summary>
      static GameLevel Stage(LevelData data) {
         // The Grid on the root gives the child Tilemap its cell layout.
         var root = new GameObject("Level");
         root.AddComponent<Grid>();
         var ground = new GameObject("Ground");
         ground.transform.SetParent(root.transform, false);
         var tilemap = ground.AddComponent<Tilemap>();
         ground.AddComponent<GroundArea>();
         var level = root.AddComponent<GameLevel>();
         level.ground = tilemap;
         level.entrance = new GameObject("Entrance").transform;
         level.entrance.SetParent(root.transform, false);
         level.objectsRoot = new GameObject("Objects").transform;
         level.objectsRoot.SetParent(root.transform, false);
         level.data = data;
         // The loader is added last, after ground, entrance, objects root and data are set;
         // LoadFailed is checked right away.
         Assert.False(root.AddComponent<LevelLayoutLoader>().LoadFailed);
         return level;
      }

      [Fact]
      public void GameLevel_ReportsEachKindOfErrorOnce() {
         LevelData data = Lunar().worlds[0].levels.Get(1);
         // The lookups include inactive children, so pickups the loader left inactive still count.
         Func<GameLevel, Pickup[]> pickups = l => l.objectsRoot.GetComponentsInChildren<Pickup>(true);
         Func<GameLevel, Pickup[]> crystals = l => pickups(l).Where(p => p.kind == PickupKind.Crystal).ToArray();
         Func<GameLevel, Vector3> hazard = l => l.objectsRoot.GetComponentInChildren<Hazard>(true).transform.position;
         // The first case breaks nothing and expects no issues; each other case expects exactly
         // one issue containing its text. The movement profile is copied before its jump time is
         // changed, so the content's asset stays unchanged, and the hazard case moves the entrance
         // onto an existing hazard while adding a second hazard there.
         var cases = new (Action<GameLevel> breakIt, string expected)[] {
            (l => { }, null),
            (l => l.entrance = null, "Не назначен вход"),
            (l => l.objectsRoot = null, "контейнер предметов"),
            (l => l.rules = null, "правила уровня"),
            (l => l.movement = null, "профиль движения"),
            (l => { l.movement = Object.Instantiate(l.movement); l.movement.jumpStartTime = .5f; }, "параметры движения"),
            (l => l.ground.transform.localScale = new Vector3(2, 2, 1), "квадратную сетку"),
            (l => l.ground.ClearAllTiles(), "Tilemap грунта пустая"),
            (l => l.entrance.position = new Vector3(5.5f, .6f, 0), "Вход пересекает грунт"),
            (l => l.entrance.position = new Vector3(-5f, 5f, 0), "за игровой областью"),
            (l => Object.Instantiate(Content.HazardPrefab, l.objectsRoot).transform.position = l.entrance.position = hazard(l), "пересекает опасность"),
            (l => crystals(l)[1].id = crystals(l)[0].id, "повторный ID: Crystal 2"),
            (l => crystals(l)[0].transform.position = new Vector3(5.5f, .5f, 0), "Предмет внутри грунта: Crystal 1"),
            (l => pickups(l).First(p => p.kind == PickupKind.Part).transform.SetParent(null, false), "от 1 до 5 деталей"),
            (l => Object.Instantiate(Content.PortalPrefab, l.objectsRoot), "ровно один портал"),
         };
         foreach (var (breakIt, expected) in cases) {
            // A fresh stage is built for each case and destroyed right after it, so no level
            // object carries over into the next case.
            GameLevel level = Stage(data);
            breakIt(level);
            if (expected == null) AssertIssues(level.ValidateLevel());
            else AssertIssues(level.ValidateLevel(), expected);
            Object.DestroyImmediate(level.gameObject);
         }
      }

      [Fact]
      public void Catalog_UnlocksALevelOnlyAfterThePreviousOneIsCompleted() {
         LevelCatalog catalog = Lunar().worlds[0].levels;
         // Level 1 is always open, and level 2 opens only once level 1 is completed; completing
         // level 2 itself does not open it. Numbers are 1-based: 0 and 3 are locked and Get
         // returns null for them, while Get(2) is levels[1].
         Assert.True(catalog.IsUnlocked(1));
         Assert.False(catalog.IsUnlocked(2));
         GameSaveStore.RecordVictory(catalog.Get(2).levelId, 3);
         Assert.False(catalog.IsUnlocked(2));
         GameSaveStore.RecordVictory(catalog.Get(1).levelId, 1);
         Assert.True(catalog.IsUnlocked(2));
         Assert.False(catalog.IsUnlocked(3));
         Assert.False(catalog.IsUnlocked(0));
         Assert.Same(catalog.levels[1], catalog.Get(2));
         Assert.Null(catalog.Get(0));
         Assert.Null(catalog.Get(3));
      }

      [Fact]
      public void Catalog_ValidateReportsAnEmptyCatalogBlankLevelsAndRepeatedIds() {
         var content = Lunar();
         foreach (var world in content.worlds) AssertIssues(world.levels.ValidateCatalog());
         LevelData first = content.worlds[0].levels.Get(1), second = content.worlds[0].levels.Get(2);
         LevelData copy = Object.Instantiate(first);
         var catalog = ScriptableObject.CreateInstance<LevelCatalog>();
         // An empty catalog, a clone that repeats the first level's id, and a null entry each give
         // one issue.
         AssertIssues(catalog.ValidateCatalog(), "Каталог пуст");
         catalog.levels = new[] { first, second, copy };
         AssertIssues(catalog.ValidateCatalog(), "повторный ID");
         catalog.levels = new[] { first, null, second };
         AssertIssues(catalog.ValidateCatalog(), "Пустой уровень");
      }

      // ---- texts ----

      static GameLocalization Table(string defaultLanguage, params (string key, string language, string text)[] values) {
         // Groups the tuples by key into entries, each holding one value per language.
         var table = ScriptableObject.CreateInstance<GameLocalization>();
         table.defaultLanguage = defaultLanguage;
         table.entries = values.GroupBy(v => v.key).Select(g => new TranslationEntry {
            key = g.Key, values = g.Select(v => new LocalizedValue { language = v.language, text = v.text }).ToArray() }).ToArray();
         return table;
      }

      [Fact]
      public void Localization_ResolvesTheLanguageItsBaseTheDefaultThenTheFallbackTable() {
         var table = Table("ru", ("play", "ru", "Играть"), ("play", "en", "Play"), ("play", "en-US", "Play!"),
            ("quit", "ru", "Выйти"), ("quit", "en", " "), ("map", "ru", "Карта"));
         var fallback = Table("ru", ("map", "en", "Map"), ("help", "de", "Hilfe"), ("help", "en", " "), ("help", "ru", "Помощь"));
         // Order traced: the exact en-US match; en-GB falls to its base en; de is absent, so the
         // default ru; a blank en text counts as missing, so ru. The map key shows a
         // fallback-table match for the base language beating the main table's default. A key only
         // in the fallback resolves there the same way, and with no fallback a missing key gives
         // null.
         Assert.Equal("Play!", table.Resolve(fallback, "play", "en-US"));
         Assert.Equal("Play", table.Resolve(fallback, "play", "en-GB"));
         Assert.Equal("Играть", table.Resolve(fallback, "play", "de"));
         Assert.Equal("Выйти", table.Resolve(fallback, "quit", "en"));
         Assert.Equal("Map", table.Resolve(fallback, "map", "en-GB"));
         Assert.Equal("Hilfe", table.Resolve(fallback, "help", "de"));
         Assert.Equal("Помощь", table.Resolve(fallback, "help", "fr"));
         Assert.Equal("Помощь", table.Resolve(fallback, "help", "en"));
         Assert.Null(table.Resolve(null, "help", "de"));
      }

      [Fact]
      public void Localization_LooksUpTheLanguageItsBaseOrTheDefault() {
         // Lookup follows the same order without a fallback table; an empty text also counts as
         // missing.
         var table = Table("ru", ("play", "ru", "Играть"), ("play", "en", "Play"), ("play", "en-US", "Play!"), ("quit", "ru", "Выйти"), ("quit", "en", ""));
         Assert.Equal("Play!", table.Lookup("play", "en-US"));
         Assert.Equal("Play", table.Lookup("play", "en-GB"));
         Assert.Equal("Играть", table.Lookup("play", "fr"));
         Assert.Equal("Выйти", table.Lookup("quit", "en"));
         Assert.Null(table.Lookup("help", "ru"));
      }

      [Fact]
      public void GameText_TakesTheTableThenTheDefaultsThenTheFallbackText() {
         Play.Start();
         // With no table or defaults registered, the text supplied by the caller comes back.
         Assert.Equal("Уровень", GameText.T("menu.level", "Уровень"));
         // A table registered under this resource path serves as the defaults when no table is
         // set.
         Host.RegisterResource("Localization/InterfaceTextDefaults", Table("ru", ("menu.level", "ru", "Этап"), ("menu.back", "ru", "Назад")));
         Assert.Equal("Этап", GameText.T("menu.level", "?"));
         // The set table comes first; keys missing from it come from the defaults, then the
         // supplied text, then the key itself when that text is null. The table is cleared in
         // finally because it is static.
         GameText.Table = Table("ru", ("menu.level", "ru", "Уровень {0}"));
         try {
            Assert.Equal("Уровень {0}", GameText.T("menu.level", "?"));
            Assert.Equal("Назад", GameText.T("menu.back", "?"));
            Assert.Equal("Выход", GameText.T("menu.quit", "Выход"));
            Assert.Equal("menu.quit", GameText.T("menu.quit", null));
         } finally { GameText.Table = null; }
      }

      [Fact]
      public void GameText_FormatsArgumentsInvariantlyAndKeepsABadFormatAsItIs() {
         Play.Start();
         var culture = CultureInfo.CurrentCulture;
         CultureInfo.CurrentCulture = CommaCulture();
         try {
            // Even under the comma culture, 12.5 is formatted as "12.5".
            Assert.Equal("Время 12.5 с, деталей 2", GameText.T("hud.time", "Время {0} с, деталей {1}", 12.5f, 2));
            // {1} with only one argument cannot be formatted, so the format text comes back
            // unchanged instead of throwing.
            Assert.Equal("Детали: {1}", GameText.T("hud.parts", "Детали: {1}", 2));
         } finally { CultureInfo.CurrentCulture = culture; }
      }
   }
}
