/*
 * Plays the gameplay scene end to end through the example player. Play.Do runs key, wait and click
 * steps and returns the text captured by a "screen" step. Tests check the HUD text, scene objects
 * and the saved stores against the loaded lunar content. Enter goes through GameNavigation.Play
 * like the menu does and then fetches the new "Session". Teleport moves the rabbit through its
 * model, which is how tests reach portals and parts without replaying the whole route. Tests that
 * change platform or input restore them in finally blocks, because the "Game" collection shares
 * one host.
 */
using System.Collections.Generic;
using System.Linq;
using MissionMoon.Core;
using MissionMoon.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace MissionMoon.Tests.Game {
   /// <summary>The gameplay scene's jobs, played through the example player (keys, clicks, what the screen shows).</summary>
   [Collection("Game")]
   public sealed class GameplayTests {
      // The tutorial level (lunar_w1_01) played by keys: to the wall past the five crystals, up onto the wall, to the part.
      static readonly string[] ToTheWall = { "down d", "wait 1.5", "up d" };
      /// <summary>
      /// Holds space to rise, steps right while airborne, and waits to land on top of the wall.
      /// </summary>
      static readonly string[] OntoTheWall = { "down space", "wait 1.5", "up space", "down d", "wait 1", "up d", "wait 1.5" };
      /// <summary>
      /// Starts walking right again without releasing d; callers release it with their next steps.
      /// </summary>
      static readonly string[] ToThePart = { "down d", "wait 0.25" };

      /// <summary>
      /// Loads the content afresh each time and returns that world's level catalog.
      /// </summary>
      static LevelCatalog World(int index) => LunarContent.Load().worlds[index].levels;

      /// <summary>What the menu's Play button does: selects the level and loads the game scene.</summary>
      static GameSession Enter(LevelData level, LevelCatalog catalog) {
         GameNavigation.Play(level, catalog);
         Host.Frame();
         // One host frame lets the game scene load before its session object is looked up by name.
         return Play.Find<GameSession>("Session");
      }

      /// <summary>
      /// Levels are numbered from 1 within a world, so Enter(0, 1) is lunar_w1_01.
      /// </summary>
      static GameSession Enter(int world, int number) => Enter(World(world).Get(number), World(world));

      /// <summary>Puts the rabbit at a point of the level, with the motor's own calls, and lets a moment pass.</summary>
      static void Teleport(GameSession session, float x, float y) {
         // Converts the scene point to core coordinates so the model moves by its own rules, then
         // snaps the rendered rabbit to match.
         session.hero.Model.Teleport(session.level.ToCore(new Vector2(x, y)));
         session.hero.SnapRender();
         Play.Do("wait 0.1");
      }

      static string Bubble() {
         var bubble = Play.Find<Image>("RabbitSpeechBubble");
         // A missing or hidden bubble reads as an empty string, which later asserts rely on.
         return bubble && bubble.gameObject.activeInHierarchy ? bubble.GetComponentInChildren<Text>(true).text : "";
      }

      /// <summary>
      /// Splitting on the word yields one more piece than there are occurrences; five "sfx_crystal"
      /// entries give six pieces.
      /// </summary>
      static int Count(string text, string word) => text.Split(new[] { word }, System.StringSplitOptions.None).Length - 1;

      [Fact]
      public void LevelLoad_FillsTheSceneFromTheLevelData_AndAnInvalidLevelShowsItsErrorsAndDoesNotRun() {
         Play.Start();
         LevelData data = World(0).Get(1);
         GameLevel level = Enter(data, World(0)).level;

         // The ground tilemap holds exactly the level's tiles, each at its own position.
         Assert.Equal(data.tiles.Length, TilemapCells.Read(level.ground).Count);
         Assert.All(data.tiles, tile => Assert.Same(tile.tile, level.ground.GetTile(tile.position)));
         Assert.Equal((Vector2)data.entrance, (Vector2)level.entrance.position);
         Transform[] placed = level.objectsRoot.Cast<Transform>().ToArray();
         // Objects are placed in data order, so names and positions can be compared index by
         // index.
         Assert.Equal(data.objects.Select(o => o.name), placed.Select(t => t.gameObject.name));
         for (int i = 0; i < placed.Length; i++) {
            Assert.True(Vector2.Distance(data.objects[i].position, placed[i].position) < .05f, placed[i].gameObject.name);
            var pickup = placed[i].GetComponent<Pickup>();
            if (pickup) Assert.Equal((data.objects[i].pickupId, data.objects[i].pickupKind), (pickup.id, pickup.kind));
         }
         // Level 1-1 places a single exit and a single hazard.
         Assert.Single(level.objectsRoot.GetComponentsInChildren<LevelExit>(true));
         Assert.Single(level.objectsRoot.GetComponentsInChildren<Hazard>(true));
         string screen = Play.Screen();
         Assert.Contains("Crystals: 0 / 5", screen);
         Assert.Contains("Parts: 0 / 1", screen);

         // The same level with its entrance inside the ground: the HUD shows why, and nothing runs.
         LevelData broken = Object.Instantiate(data);
         // Moving the entrance to (0.5, 0.5) puts it in the ground, which the level check reports.
         broken.entrance = new Vector3(.5f, .5f, 0);
         GameSession session = Enter(broken, World(0));
         // The d key is held for a second to show that nothing moves while the errors are shown.
         screen = Play.Do("down d", "wait 1", "up d", "screen");
         Assert.Contains("Title: Проверьте уровень", screen);
         Assert.Contains("Вход пересекает грунт", screen);
         Assert.DoesNotContain("[Primary]", screen);
         // The session stays disabled with no run state and no rabbit model.
         Assert.False(session.enabled);
         Assert.Null(session.State);
         Assert.Null(session.hero.Model);
      }

      [Fact]
      public void Run_KeysWalkJumpAndCollect_HazardAndFallCostHearts_AndDefeatRetryBringsEverythingBack() {
         Play.Start();
         GameSession session = Enter(0, 1);
         LunarRabbitMotor hero = session.hero;
         Vector2 entrance = hero.LogicalPosition;

         string screen = Play.Do(ToTheWall.Append("screen").ToArray());
         Assert.True(hero.LogicalPosition.x > entrance.x + 5);
         Assert.Contains("Crystals: 5 / 5", screen);
         // Each crystal plays its own sound, so five pickups leave five entries.
         Assert.Equal(5, Count(screen, "sfx_crystal"));
         // The part icon stays dim at alpha 0.3 until the part is taken, then shows at full alpha.
         Assert.Equal(.3f, Play.Find<Image>("PartIcon1").color.a, 3);

         screen = Play.Do(OntoTheWall.Concat(ToThePart).Append("screen").ToArray());
         Assert.True(hero.LogicalPosition.y > 5);
         Assert.Contains("Parts: 1 / 1", screen);
         Assert.Contains("sfx_jump", screen);
         Assert.Contains("sfx_part", screen);
         Assert.Equal(1f, Play.Find<Image>("PartIcon1").color.a, 3);

         // Down into the pit, onto the hazard: a heart, then a short protection while he still stands on it.
         screen = Play.Do("wait 1.5", "up d", "down a", "wait 0.3", "up a", "wait 0.6", "screen");
         // One of the three hearts is lost to the hazard.
         Assert.Contains("Hearts: ♥♥♡", screen);
         Assert.Contains("sfx_hurt", screen);
         Assert.True(session.Invulnerable);
         // Another second later, hearts are still at 2.
         Play.Do("wait 1");
         Assert.Equal(2, session.State.Hearts);

         // Flying off the top of the level: a heart, and back at the checkpoint taken with the part.
         Play.Do("down space", "wait 6", "up space");
         Assert.Equal(1, session.State.Hearts);
         // The respawn point is the checkpoint taken at the part, which is why he is high again.
         Assert.True(Vector2.Distance(hero.CheckpointPosition, hero.LogicalPosition) < .05f);
         Assert.True(hero.LogicalPosition.y > 5);

         // The third heart lost defeats the run and shows the retry dialog.
         screen = Play.Do("down space", "wait 6", "up space", "screen");
         Assert.Contains("Hearts: ♡♡♡", screen);
         Assert.Contains("Title: Упс! У зайца тоже есть предел!", screen);
         Assert.Contains("Primary/Label: Ещё раз", screen);

         // Retry restores hearts, counts and timer, reactivates every item, and returns him to the
         // entrance.
         screen = Play.Do("click Primary", "screen");
         Assert.Contains("Hearts: ♥♥♥", screen);
         Assert.Contains("Crystals: 0 / 5", screen);
         Assert.Contains("Parts: 0 / 1", screen);
         Assert.Contains("Timer: 00:00", screen);
         Assert.DoesNotContain("[Primary]", screen);
         Assert.All(session.Items, item => Assert.True(item.gameObject.activeSelf, item.name));
         Assert.True(Vector2.Distance(entrance, hero.LogicalPosition) < .05f);
         // Movement works again after the retry.
         Play.Do("down d", "wait 0.5", "up d");
         Assert.True(hero.LogicalPosition.x > entrance.x + 1);
      }

      [Fact]
      public void Portal_SaysWhatIsMissing_VictoryShowsAndRecordsTheResult_AndItsButtonsGoOn() {
         Play.Start();
         LunarContent content = LunarContent.Load();
         GameSession session = Enter(0, 2);
         // At level 1-2's portal with no parts, the run keeps playing and names the two missing
         // parts.
         Teleport(session, 21.5f, 1.5f);
         Assert.Contains("Осталось найти 2 детали.", Play.Screen());
         Assert.Equal(RunPhase.Playing, session.State.Phase);

         session = Enter(0, 1);
         Play.Do(ToTheWall);
         // The first teleport takes the part on the wall, and the second reaches the portal, which
         // ends the run in victory.
         Teleport(session, 14.5f, 5.5f);
         Teleport(session, 21.5f, 8.5f);
         // A first win makes the best time equal to this run's time.
         string screen = Play.Screen(), id = "lunar_w1_01", time = LevelCardView.FormatTime(session.State.Elapsed);
         Assert.Contains("Title: Уровень 1–1 пройден!", screen);
         Assert.Contains("Victory/CrystalCount: 5/5", screen);
         Assert.Contains("Victory/PartCount: 1/1", screen);
         Assert.Contains("Victory/Time: " + time, screen);
         Assert.Contains("Victory/Best: " + time, screen);
         Assert.Contains("sfx_victory", screen);
         var star = Play.Find<StarBadgeGraphic>("Star");
         Assert.True(star.gameObject.activeInHierarchy);
         // Five of five crystals earn the top tier, 3.
         Assert.Equal(3, star.tier);
         // The win is saved: completion, stars, best crystals, best time, profile crystals, one
         // ship part, and world map stop 2.
         Assert.True(GameSaveStore.Completed(id));
         Assert.Equal(3, GameSaveStore.StarFlags(id));
         Assert.Equal(5, GameSaveStore.BestCrystals(id));
         Assert.Equal(session.State.Elapsed, LunarProgress.BestTime(id), 4);
         Assert.Equal(5, PlayerProfileStore.Read().crystals);
         Assert.Equal(1, ShipRepairProgress.Parts);
         Assert.Equal(2, WorldMapProgress.Stop(content.worlds[0]));

         // Replay: the level again, its part already delivered; the win pays its crystals once more, no parts.
         screen = Play.Do("click Replay", "screen");
         Assert.Equal(RunPhase.Playing, session.State.Phase);
         Assert.Contains("Crystals: 0 / 5", screen);
         // The part counts as already found on a replay.
         Assert.Contains("Parts: 1 / 1", screen);
         Play.Do(ToTheWall.Append("wait 1").ToArray());
         Teleport(session, 21.5f, 8.5f);
         Assert.Equal(RunPhase.Victory, session.State.Phase);
         // A replayed win adds its five crystals again, making 10, while ship parts stay at 1.
         Assert.Equal(10, PlayerProfileStore.Read().crystals);
         Assert.Equal(1, ShipRepairProgress.Parts);

         Play.Do("click NextLevel", "wait 0.1");
         session = Play.Find<GameSession>("Session");
         Assert.Equal("lunar_w1_02", session.level.LevelId);
         // Level 1-2 requires two parts.
         Assert.Contains("Parts: 0 / 2", Play.Screen());

         // The world's last level won: the world map opens on the next world's first stop.
         Teleport(session, 12.5f, 9.5f);
         Teleport(session, 19.5f, 6.5f);
         Teleport(session, 21.5f, 1.5f);
         Assert.Equal(RunPhase.Victory, session.State.Phase);
         // With no later level in this world, no NextLevel button is offered.
         Assert.DoesNotContain("[NextLevel]", Play.Screen());
         screen = Play.Do("click WorldMap", "wait 0.5", "screen");
         Assert.Equal(GameNavigation.MenuScene, Host.ScenePath);
         Assert.Equal(1, WorldMapProgress.LastWorld(content));
         // The map opens on world 1, at its first stop, and the menu shows that world's title.
         Assert.Equal(1, WorldMapProgress.Stop(content.worlds[1]));
         Assert.Contains(content.worlds[1].title, screen);
      }

      [Fact]
      public void PauseHelpMapMenuAndSettings_OpenByButtonsAndKeys_AndTheRunStandsStillMeanwhile() {
         Play.Start();
         GameSession session = Enter(0, 1);
         LunarRabbitMotor hero = session.hero;
         Play.Do("wait 0.5");

         // While a window is open, holding d moves nothing and the clock stands.
         void StandsStill() {
            Vector2 at = hero.LogicalPosition;
            float clock = session.State.Elapsed;
            Play.Do("down d", "wait 0.3", "up d");
            Assert.Equal(at, hero.LogicalPosition);
            Assert.Equal(clock, session.State.Elapsed);
         }

         string screen = Play.Do("click Pause", "screen");
         Assert.Contains("Title: Пауза", screen);
         Assert.Contains("Primary/Label: Продолжить", screen);
         // A padding configured again on the padded card keeps the card's size.
         var card = Play.Find<RectTransform>("ModalCard");
         var wider = new ModalPaddingValues { horizontal = 60 };
         card.GetComponent<ModalPadding>().Configure(wider);
         Assert.Equal(new Vector2(708, 330), card.sizeDelta);
         card.GetComponent<ModalPadding>().Configure(wider);
         Assert.Equal(new Vector2(708, 330), card.sizeDelta);
         StandsStill();
         // The Continue button closes the overlay.
         Assert.DoesNotContain("Overlay", Play.Do("click Primary", "screen"));

         // h opens help, and pressing h again closes it.
         screen = Play.Do("tap h", "screen");
         Assert.Contains("Title: Помощь", screen);
         Assert.Contains("HelpContent/Line1", screen);
         StandsStill();
         Assert.DoesNotContain("Overlay", Play.Do("tap h", "screen"));

         // The minimap's hero mark follows the rabbit; m swaps it for the full map.
         var marks = Play.Find<MapMarkerGraphic>("Markers");
         // The hero mark is taken as the last active slot drawn with the hero sprite.
         Vector2 Mark() => marks.slots.Last(s => s.gameObject.activeSelf && s.sprite == marks.hero).rectTransform.anchoredPosition;
         Vector2 mark = Mark();
         Play.Do("down d", "wait 0.3", "up d");
         Assert.True(Mark().x > mark.x);
         // m swaps the minimap for the full map, and pressing m again swaps back.
         screen = Play.Do("tap m", "screen");
         Assert.Contains("FullLabyrinthMap/Card/Legend", screen);
         Assert.False(Play.Find<RectTransform>("Minimap").gameObject.activeSelf);
         StandsStill();
         Play.Do("tap m");
         Assert.False(Play.Find<RectTransform>("FullLabyrinthMap").gameObject.activeSelf);
         Assert.True(Play.Find<RectTransform>("Minimap").gameObject.activeSelf);

         // Escape opens settings and closes them again.
         screen = Play.Do("tap escape", "screen");
         Assert.Contains("SettingsModal/SettingsCard/SoundValue: Вкл", screen);
         StandsStill();
         // Turning off both sound and music shows the muted label, and GameOptions.Sound becomes
         // false.
         screen = Play.Do("click Sound", "click Music", "screen");
         Assert.Contains("SoundValue: Выкл", screen);
         Assert.Contains("MusicValue: Выкл", screen);
         Assert.Contains("(без звука)", screen);
         Assert.False(GameOptions.Sound);
         Assert.DoesNotContain("SettingsModal", Play.Do("tap escape", "screen"));

         // Menu asks for confirmation first; Cancel keeps the run playing.
         screen = Play.Do("click Menu", "screen");
         Assert.Contains("Title: Вернуться к карте?", screen);
         Assert.Contains("Secondary/Label: Отмена", screen);
         StandsStill();
         Assert.DoesNotContain("Overlay", Play.Do("click Secondary", "screen"));
         Assert.Equal(RunPhase.Playing, session.State.Phase);
         // Confirming leaves for the menu scene, which shows world 0's title.
         screen = Play.Do("click Menu", "click Primary", "wait 0.1", "screen");
         Assert.Equal(GameNavigation.MenuScene, Host.ScenePath);
         Assert.Contains("WorldTitle/Label: " + LunarContent.Load().worlds[0].title, screen);
      }

      [Fact]
      public void Tutorial_SaysItsFiveLinesInTurn_AndOtherLevelsTellFactsNowAndThen() {
         Play.Start();
         GameSession session = Enter(0, 1);
         // The bubble is sampled after each step of the route to record the lines in order.
         var said = new List<string> { Bubble() };
         Play.Do("down d", "wait 0.5");
         said.Add(Bubble());
         Play.Do("wait 1", "up d");
         said.Add(Bubble());
         Play.Do(OntoTheWall);
         said.Add(Bubble());
         Play.Do(ToThePart);
         said.Add(Bubble());
         Play.Do("up d");
         Assert.Equal(new[] { "Пойдём! Используй кнопки A и D для движения!", "Собери все пять кристаллов впереди!",
            "Удерживай пробел, чтобы перепрыгнуть стену. Затем отпусти.", "Отлично! Теперь забери деталь рядом.",
            "Здесь мы собрали все детали!" }, said);
         Assert.Contains("RabbitSpeechBubble/Text: Здесь мы собрали все детали!", Play.Screen());

         // On a replay the part is already delivered: once on the wall, he is sent to the portal.
         Teleport(session, 21.5f, 8.5f);
         Play.Do("click Replay");
         Play.Do(ToTheWall.Concat(OntoTheWall).ToArray());
         Assert.Equal("Деталь уже найдена — портал открыт! Поднимись справа и иди к порталу.", Bubble());

         // Level 1-2 says nothing at the start or after 10 seconds; by 25 seconds it shows one of
         // the content's facts.
         Enter(0, 2);
         Assert.Equal("", Bubble());
         Play.Do("wait 10");
         Assert.Equal("", Bubble());
         Play.Do("wait 15");
         Assert.Contains(Bubble(), LunarContent.Load().facts);
      }

      [Fact]
      public void Camera_FollowsTheRabbitInsideTheLevel_AndTheBoundaryWarningShowsWhenHeFliesTooHigh() {
         Play.Start();
         GameSession session = Enter(0, 1);
         Transform camera = Camera.main.transform;
         var view = Camera.main;
         // orthographicSize × aspect is half the view width, so leftmost is the camera x at which
         // the view meets the left edge, less the outside padding.
         float leftmost = view.orthographicSize * view.aspect - Play.Find<FollowCamera2D>("Main Camera").outsidePadding;
         // At the entrance, by the level's left edge, the view stops at the edge instead of centring on him.
         Assert.Equal(leftmost, camera.position.x, 2);
         // The rabbit stands more than 5 units left of the camera, so the camera is clamped rather
         // than centred.
         Assert.True(session.hero.transform.position.x < leftmost - 5);
         Play.Do(ToTheWall.Concat(OntoTheWall).Concat(ToThePart).Append("up d").Append("wait 1").ToArray());
         // Farther in, the camera centres on him to within 0.1.
         Assert.True(Mathf.Abs(session.hero.transform.position.x - camera.position.x) < .1f);

         var warning = Play.Find<LunarBoundaryWarning>("BoundaryWarning");
         Assert.DoesNotContain("Осторожно", Play.Screen());
         // Four seconds of holding jump lift him above WarningHeight, which shows the warning and
         // tints the screen.
         string screen = Play.Do("down space", "wait 4", "screen");
         Assert.Contains("Warning: Осторожно! Не улети!", screen);
         Assert.True(warning.tint.color.a > 0);
         Assert.True(session.hero.LogicalPosition.y >= warning.WarningHeight);
      }

      [Fact]
      public void TouchControlsOnMobile_AndAGamepad_DriveTheSameInputAsTheKeys() {
         // The finally block restores the platform flag and the gamepad, so later tests on the
         // shared host see keys only.
         try {
            Play.Start();
            GameSession session = Enter(0, 1);
            LunarRabbitMotor hero = session.hero;
            var right = Play.Find<HoldControl>("MoveRight");
            var jump = Play.Find<HoldControl>("JumpButton");
            // Touch controls stay hidden until the platform is mobile and a frame has passed.
            Assert.False(right.gameObject.activeInHierarchy);

            Host.MobilePlatform = true;
            Play.Do("wait 0.1");
            Assert.True(right.gameObject.activeInHierarchy);
            var finger = new PointerEventData(EventSystem.current) { pointerId = 1 };
            float x = hero.LogicalPosition.x;
            right.OnPointerDown(finger);
            Play.Do("wait 0.4");
            right.OnPointerUp(finger);
            Assert.True(hero.LogicalPosition.x > x + 1);
            int jumps = hero.Model.JumpCount;
            jump.OnPointerDown(finger);
            Play.Do("wait 0.3");
            jump.OnPointerUp(finger);
            // Each press of jump adds exactly one to the model's jump count.
            Assert.Equal(jumps + 1, hero.Model.JumpCount);
            // Waiting two seconds lets him land before the gamepad checks.
            Play.Do("wait 2");

            // The stick left, the d-pad right and the south button drive the same moves as a, d
            // and space.
            var pad = Gamepad.current = new Gamepad();
            x = hero.LogicalPosition.x;
            pad.leftStick.x.Set(-1);
            Play.Do("wait 0.3");
            pad.leftStick.x.Set(0);
            Assert.True(hero.LogicalPosition.x < x - .5f);
            Play.Do("wait 0.5");
            x = hero.LogicalPosition.x;
            pad.dpad.x.Set(1);
            Play.Do("wait 0.3");
            pad.dpad.x.Set(0);
            Assert.True(hero.LogicalPosition.x > x + .5f);
            Play.Do("wait 1");
            jumps = hero.Model.JumpCount;
            pad.buttonSouth.Press();
            Play.Do("wait 0.3");
            pad.buttonSouth.Release();
            Assert.Equal(jumps + 1, hero.Model.JumpCount);
         } finally {
            Host.MobilePlatform = false;
            Gamepad.current = null;
         }
      }

      [Fact]
      public void TestProfile_SetsUpATemporaryProfile_LeavesPlayerPrefsAlone_AndShowsTheBadge() {
         Play.Start();
         LunarContent content = LunarContent.Load();
         var settings = ScriptableObject.CreateInstance<GameTestSettings>();
         settings.crystals = 42;
         settings.shipParts = 7;
         settings.progress = new[] { new TestLevelProgress { level = World(1).Get(1), stars = 2 } };
         GameSaveStore.BeginTest(settings);
         Assert.True(GameSaveStore.IsTest);
         Assert.Equal(2, GameSaveStore.StarFlags("lunar_w2_01"));
         Assert.True(GameSaveStore.Completed("lunar_w2_01"));
         Assert.Equal(42, PlayerProfileStore.Read().crystals);
         Assert.Equal(7, ShipRepairProgress.Parts);

         // Simulating through level 1-2 marks every earlier level complete and credits their
         // crystals and parts, replacing the values set by hand.
         settings.simulateThroughLevel = true;
         settings.lastCompletedLevel = World(0).Get(2);
         GameSaveStore.BeginTest(settings);
         Assert.True(GameSaveStore.Completed("lunar_w1_01") && GameSaveStore.Completed("lunar_w1_02"));
         Assert.False(GameSaveStore.Completed("lunar_w2_01"));
         Assert.Equal(World(0).Get(1).CrystalCount + World(0).Get(2).CrystalCount, PlayerProfileStore.Read().crystals);
         Assert.Equal(World(0).Get(1).PartCount + World(0).Get(2).PartCount, ShipRepairProgress.Parts);
         // Since 1-2 ends world 0, the map moves on to world 1.
         Assert.Equal(1, WorldMapProgress.LastWorld(content));

         // A level played on the test profile: the badge shows, the result stays in the temporary profile.
         GameSession session = Enter(0, 1);
         Assert.Contains("TestBadge: Тестовые данные", Play.Screen());
         Teleport(session, 21.5f, 8.5f);
         Assert.Equal(RunPhase.Victory, session.State.Phase);
         Assert.True(LunarProgress.BestTime("lunar_w1_01") > 0);
         // The win on the test profile leaves the PlayerPrefs keys empty or unset.
         Assert.Equal("", PlayerPrefs.GetString("MissionMoon.BestTime.lunar_w1_01", ""));
         Assert.Equal("", PlayerPrefs.GetString("MissionMoon.Profile.v1", ""));
         Assert.Equal(-1, PlayerPrefs.GetInt("MissionMoon.Progress.Completed.lunar_w1_01", -1));

         // ResetTest drops the temporary profile: progress and crystals read empty, and the badge
         // no longer shows.
         GameSaveStore.ResetTest();
         Assert.False(GameSaveStore.Completed("lunar_w1_01"));
         Assert.Equal(0, PlayerProfileStore.Read().crystals);
         Enter(0, 1);
         Assert.DoesNotContain("TestBadge", Play.Screen());
      }
   }
}
