/*
 * Drives the main menu scene with typed terminal commands and checks the screen dump, named
 * components, audio state and saved data. Each test first boots the player with Play.Start, or
 * with the local Start helper, which also seeds a test profile with crystals, ship parts and
 * completed levels and then reloads the menu. Play.Do runs its commands in order and returns only
 * the last output, so a sequence that is checked usually ends with "screen". Tests that need real
 * preference writes point Host.PrefsFile at a fresh temp file and clear it in finally, so later
 * tests go back to in-memory saves.
 */
using System;
using System.IO;
using System.Linq;
using MissionMoon.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MissionMoon.Tests.Game {
   /// <summary>The main menu's jobs, played through the example's content and menu scene with its typed commands.</summary>
   [Collection("Game")]
   public class MenuTests {
      /// <summary>Starts the player, gives it a test profile (the game's own GameSaveStore.BeginTest) and loads the menu anew.</summary>
      static void Start(int crystals = 0, int parts = 0, params (string id, int stars)[] done) {
         // Reboots first, so the profile built below goes into a fresh session rather than on top
         // of an earlier test's state.
         Play.Start();
         // Flattens the levels of every world so that ids from any world can be seeded; Single
         // throws if an id is absent or repeated, which fails the test at setup.
         var levels = LunarContent.Load().worlds.SelectMany(w => w.levels.levels).ToList();
         var settings = ScriptableObject.CreateInstance<GameTestSettings>();
         settings.crystals = crystals;
         settings.shipParts = parts;
         // Each (id, stars) pair becomes a completed entry with that star count; with no pairs the
         // progress array is empty.
         settings.progress = done.Select(d => new TestLevelProgress { level = levels.Single(l => l.levelId == d.id), completed = true, stars = d.stars }).ToArray();
         // The test profile must exist before ReturnToMenu, so the rebuilt menu reads the seeded
         // values.
         GameSaveStore.BeginTest(settings);
         GameNavigation.ReturnToMenu();
         // A short wait lets the reloaded menu run its first frames before anything is asserted.
         Play.Do("wait 0.1");
      }

      /// <summary>
      /// Each expected line only has to appear somewhere as a substring; the failure message prints
      /// the whole dump to show what was there instead.
      /// </summary>
      static void Shows(string screen, params string[] lines) {
         foreach (string line in lines) Assert.True(screen.Contains(line), "Missing «" + line + "» in:\n" + screen);
      }

      /// <summary>
      /// Sets a unique temp path as the prefs file and returns it, so a file found there can only
      /// come from this test's save.
      /// </summary>
      static string TempPrefs() => Host.PrefsFile = Path.Combine(Path.GetTempPath(), "mission-moon-menu-" + Guid.NewGuid().ToString("N"));

      /// <summary>
      /// Reads the dialogue's Body text anew on each access, so it follows the typing effect.
      /// </summary>
      static string Body => Play.Find<Text>("Body").text;

      [Fact]
      public void Home_ShowsWalletShipPartsStarTotalsAndJourney() {
         // One 3-star and one 1-star level give Gold 1, Silver 0, Bronze 1; the subtitle points at
         // the first world's level 2, the stop after the completed level 1.
         Start(crystals: 42, parts: 7, ("lunar_w1_01", 3), ("lunar_w2_01", 1));
         Shows(Play.Screen(), "Home/Wallet: Кристаллы: 42", "ShipParts/Count: 7", "Stars/Gold: 1", "Stars/Silver: 0", "Stars/Bronze: 1",
            "Journey/Subtitle: Море Мечты · Уровень 1–2");
      }

      [Fact]
      public void QuitConfirmation_NoAndCrossHideIt_YesSavesAndQuits() {
         Play.Start();
         string prefs = TempPrefs();
         try {
            // Exit opens a confirmation with a question and three ways out: No, Yes and the Cross.
            Shows(Play.Do("click Exit", "screen"), "Question: Вы точно хотите выйти?", "[No]", "[Yes]", "[Cross]");
            Assert.DoesNotContain("Question:", Play.Do("click No", "screen"));
            // Exit is clicked again because No closed the confirmation; Cross is the second way to
            // dismiss it.
            Assert.DoesNotContain("Question:", Play.Do("click Exit", "click Cross", "screen"));
            // Neither dismissal may request a quit or write the prefs file.
            Assert.False(Host.QuitRequested || File.Exists(prefs));
            Play.Do("click Exit", "click Yes");
            // Only Yes does both: the prefs file is written to the temp path and a quit is
            // requested.
            Assert.True(Host.QuitRequested && File.Exists(prefs));
         } finally { File.Delete(prefs); Host.PrefsFile = null; }
      }

      [Fact]
      public void Introduction_TypesLinesOffersRepliesAndCancels() {
         Play.Start();
         // After half a second only the start of the first line is typed; a length under 30 shows
         // it is still typing.
         Play.Do("click Introduction", "wait 0.5");
         Assert.StartsWith("Однажды", Body);
         Assert.True(Body.Length < 30);
         Assert.Equal(MusicTheme.Introduction, GameAudio.Active.CurrentTheme);
         // Next during typing completes the current line at once instead of moving on.
         Play.Do("click Next");
         Assert.Equal("Однажды ночью над Морем Мечты пролетел маленький звездолёт…", Body);
         // Now Next moves to the following line, and 3 seconds lets it finish typing.
         Play.Do("click Next", "wait 3");
         Assert.Equal("Ой-ой! Мой корабль сломался, а детали разлетелись по всей Луне!", Body);
         // Two more steps reach the choice, whose replies appear as Answer1 and Answer2 buttons.
         Shows(Play.Do("click Next", "wait 2", "click Next", "screen"), "Answer1/Label: Конечно, помогу!", "Answer2/Label: А что нужно делать?");
         // The chosen reply is shown as the player's own line under the speaker "Вы".
         Shows(Play.Do("click Answer2", "wait 2", "screen"), "Speaker: Вы", "Body: А что нужно делать?");
         Shows(Play.Do("click Next", "wait 3", "screen"), "Speaker: Лунный заяц", "Body: Собирать кристаллы и детали, а потом прыгать в портал.");
         // Menu leaves in mid-conversation: the dialogue closes, the home buttons return and the
         // music switches back from the introduction theme.
         Play.Do("click Menu");
         Assert.False(Play.Find<LunarDialogue>("Dialogue").IsOpen);
         Shows(Play.Screen(), "[Journey]", "[Exit]");
         Assert.Equal(MusicTheme.MainMenu, GameAudio.Active.CurrentTheme);
      }

      [Fact]
      public void Settings_TogglesFlipAreKeptAndMuteTheAudio() {
         Play.Start();
         string prefs = TempPrefs();
         try {
            // Turning both toggles off must change the label, the sprite and the AudioSource mute
            // together.
            Play.Do("click Settings", "click SpeakerToggle", "click MusicToggle");
            Shows(Play.Screen(), "SpeakerToggle/Label: Звук: выкл", "MusicToggle/Label: Музыка: выкл", "music_main_menu (без звука)");
            Assert.Equal("toggle_sound_off", Play.Find<Image>("SpeakerToggle").sprite.name);
            Assert.Equal("toggle_music_off", Play.Find<Image>("MusicToggle").sprite.name);
            Assert.True(GameAudio.Active.sound.mute && GameAudio.Active.music.mute);
            // With sound off, the close click adds no "Звуки:" entry to the screen dump.
            Assert.DoesNotContain("Звуки:", Play.Do("click SettingsClose", "screen"));

            Boot.Start();   // the player starts again with what it saved
            // One frame lets the rebooted player apply the loaded options before they are read.
            Host.Frame();
            Assert.False(GameOptions.Sound || GameOptions.Music);
            Assert.True(GameAudio.Active.sound.mute && GameAudio.Active.music.mute);
            Play.Do("click Settings", "click SpeakerToggle", "click MusicToggle");
            // With sound on again, the toggle click is heard and listed as sfx_click.
            Shows(Play.Screen(), "Звук: вкл", "Музыка: вкл", "Звуки: sfx_click");
            Assert.Equal("toggle_music_on", Play.Find<Image>("MusicToggle").sprite.name);
            Assert.False(GameAudio.Active.sound.mute || GameAudio.Active.music.mute);
         } finally { File.Delete(prefs); Host.PrefsFile = null; }
      }

      [Fact]
      public void Journey_ShowsTheLastWorldAtItsStop_WorldButtonsSwitchThroughTheFade() {
         Start(0, 0, ("lunar_w2_01", 3));
         // The map opens on the first world even though the completed level is in the second;
         // WorldTitle opens the world list.
         Shows(Play.Do("click Journey", "click WorldTitle", "screen"), "WorldTitle/Label: Море Мечты  ▾", "World2/Label: Залив Радуги");
         Play.Do("click World2");
         var fade = Play.Find<CanvasGroup>("Fade");
         // Halfway through the fade, alpha lies strictly between 0 and 1 and the old title still
         // shows, so the switch happens behind the fade.
         Assert.True(fade.alpha > 0 && fade.alpha < 1);
         Assert.Contains("Море Мечты  ▾", Play.Screen());
         // After 0.5 s the second world shows, stopped at level 2 because its level 1 is
         // completed, and alpha is back to exactly 0.
         Shows(Play.Do("wait 0.5", "screen"), "WorldTitle/Label: Залив Радуги  ▾", "Level2/Label: 2–2");
         Assert.Equal(0f, fade.alpha);
         // The home subtitle now follows the world just viewed, not the first world.
         Shows(Play.Do("click Back", "screen"), "Subtitle: Залив Радуги · Уровень 2–2");
         GameNavigation.ReturnToMenu();   // the menu anew: Journey goes to the world last seen, at its stop
         Shows(Play.Do("wait 0.1", "click Journey", "screen"), "WorldTitle/Label: Залив Радуги  ▾");
         // The rabbit must stand at x = 420 − 118 = 302, compared after rounding to one decimal
         // place.
         Assert.Equal(420 - 118, ((RectTransform)Play.Find<MapRabbitIdle>("Rabbit").transform).anchoredPosition.x, 1);
      }

      [Fact]
      public void LevelButton_OpensTheCard() {
         Start(0, 0, ("lunar_w1_01", 2));
         // 75.5 s is 1 min 15.5 s; the card shows 01:15, dropping the fraction.
         LunarProgress.RecordTime("lunar_w1_01", 75.5f);
         // A completed level offers a replay, and its two recorded stars light the first two of
         // three star icons.
         Shows(Play.Do("click Journey", "click Level1", "wait 0.5", "screen"), "LevelCard/Title: Уровень 1–1", "Parts: Собрано деталей: 1/1",
            "BestTime: Лучшее время: 01:15", "Requirement1: Соберите 3 кристалла", "Requirement2: Соберите 4 кристалла",
            "Requirement3: Соберите 5 кристаллов", "Play/Label: Ещё раз");
         var card = Play.Find<LevelCardView>("LevelCard");
         Assert.Equal(new[] { true, true, false }, card.stars.Select(s => s.earned));
         Assert.True(card.preview.LastMesh.currentVertCount > 2 * 21);   // the walls' outline, not only the entrance and portal discs
      }

      [Fact]
      public void LockedLevel_CannotBePlayed() {
         Play.Start();
         // On a fresh profile level 2 is locked because level 1 is not completed, so the card
         // explains why and disables Play.
         Shows(Play.Do("click Journey", "click Level2", "wait 0.5", "screen"), "LevelCard/Title: Уровень 1–2", "Status: Пройди предыдущий уровень", "[Play] (недоступна)");
         Play.Do("click Play", "wait 0.2");
         // Clicking the disabled Play leaves the menu scene loaded.
         Assert.Equal(GameNavigation.MenuScene, Host.ScenePath);
      }

      [Fact]
      public void PreviousAndNext_PanTheMap() {
         Play.Start();
         // At map position 0 there is no PreviousLevels button; it appears only after panning
         // forward.
         Play.Do("click Journey", "click Level1", "wait 1");
         var map = Play.Find<MapPan>("Viewport").content;
         Assert.Equal(0f, map.anchoredPosition.x);
         Assert.DoesNotContain("[PreviousLevels]", Play.Screen());
         Assert.Contains("[PreviousLevels]", Play.Do("click NextLevels", "screen"));
         // One NextLevels step moves the content 600 units left, and PreviousLevels moves it back
         // to 0.
         Assert.Equal(-600f, map.anchoredPosition.x);
         Play.Do("click PreviousLevels");
         Assert.Equal(0f, map.anchoredPosition.x);
      }

      [Fact]
      public void Play_LoadsTheGameSceneWithTheLevel() {
         Play.Start();
         // Level 1 is open on any profile, so Play loads the game scene and hands the level over
         // through GameNavigation.SelectedLevel.
         Play.Do("click Journey", "click Level1", "click Play", "wait 0.2");
         Assert.Equal(GameNavigation.GameScene, Host.ScenePath);
         Assert.Equal("lunar_w1_01", GameNavigation.SelectedLevel.levelId);
      }

      [Fact]
      public void Notes_ShowPrices_BuyWithEnoughCrystals_AndReadOwnedOnes() {
         // 15 crystals are enough for the 12-crystal note but short of the 20-crystal one.
         Start(crystals: 15);
         Shows(Play.Do("click Journal", "screen"), "Note1/Label: Лунный реголит / 12 кристаллов", "Note2/Label: Обратная сторона Луны / 20 кристаллов", "Открыто 0 из 2");
         Shows(Play.Do("click Note2", "screen"), "ReaderAction/Label: Не хватает кристаллов", "[ReaderAction] (недоступна)");
         // The disabled action does nothing, ReaderClose closes the reader, and the balance stays
         // at 15.
         Assert.DoesNotContain("[ReaderClose]", Play.Do("click ReaderAction", "click ReaderClose", "screen"));
         Assert.Equal(15, PlayerProfileStore.Read().crystals);
         Shows(Play.Do("click Note1", "click ReaderAction", "screen"), "Reader/Body/Text: Луну покрывает реголит", "Note1/Label: Лунный реголит / Читать", "Открыто 1 из 2");
         Assert.DoesNotContain("[ReaderAction]", Play.Screen());
         // 15 − 12 = 3 crystals remain after the purchase.
         Assert.Equal(3, PlayerProfileStore.Read().crystals);
         Shows(Play.Do("click NotesBack", "screen"), "Wallet: Кристаллы: 3");
         // An owned note opens straight to its text, with no buy step.
         Shows(Play.Do("click Journal", "click Note1", "screen"), "Text: Луну покрывает реголит");
      }

      [Fact]
      public void Music_FollowsScreenAndWorldWithACrossfade_ButtonsClick() {
         Play.Start();
         // The dump lists the music tracks playing; after a second only the menu theme plays.
         Assert.Contains("Музыка: music_main_menu", Play.Do("wait 1", "screen"));
         // During the crossfade both the menu and the first world's themes are listed, and the
         // button click sound is heard.
         Shows(Play.Do("click Journey", "wait 0.5", "screen"), "Музыка: music_main_menu", "Музыка: music_dream_sea", "Звуки: sfx_click");
         Assert.Equal(MusicTheme.DreamSea, GameAudio.Active.CurrentTheme);
         // Another 0.6 s finishes fading out the menu track.
         Assert.DoesNotContain("music_main_menu", Play.Do("wait 0.6", "screen"));
         // Switching worlds crossfades to the second world's theme.
         Play.Do("click WorldTitle", "click World2", "wait 1.5");
         Assert.Equal(MusicTheme.RainbowBay, GameAudio.Active.CurrentTheme);
         Assert.DoesNotContain("music_dream_sea", Play.Screen());
         // Going back home returns to the menu theme, and the world track fades out.
         Play.Do("click Back", "wait 1.1");
         Assert.Equal(MusicTheme.MainMenu, GameAudio.Active.CurrentTheme);
         Assert.DoesNotContain("music_rainbow_bay", Play.Screen());
      }
   }
}
