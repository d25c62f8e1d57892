// The GameScene builder: what Assets/Scenes/Gameplay.unity holds, created in code and wired as the scene would be.
// The level (grid, ground tilemap, entrance, objects root) is empty until LevelLayoutLoader fills it from the
// LevelData that GameNavigation selected; the scene's own default is the first level of the content.
// The rabbit's speech bubble is the "UI/RabbitSpeechCanvas" prefab (Content), which LunarGameplay instantiates.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Make = MissionMoon.Player.Build;

namespace MissionMoon.Player {
   /// <summary>
   /// This builder creates the level first, then the session, the rabbit and the camera, and
   /// finally the HUD. The HUD is wired last because it refers to the session and the rabbit.
   /// </summary>
   public static class GameScene {
      public static void Build() {
         // The content may be null, so every use below checks it first. The rabbit sprite then
         // falls back to a blank one and the HUD keeps its default font.
         LunarContent content = LunarContent.Load();

         // ---- the level: a Grid with the ground Tilemap, the entrance and the objects root ----
         var levelNode = Make.Node("Level");
         levelNode.AddComponent<Grid>();
         var loader = levelNode.AddComponent<LevelLayoutLoader>();
         // GameLevel is not added in this method. It is read from the node after LevelLayoutLoader
         // is added, and the lines below dereference it, so it must already be on the node at this
         // point.
         var level = levelNode.GetComponent<GameLevel>();
         var ground = Make.Add<Tilemap>("Ground", levelNode.transform);
         ground.gameObject.AddComponent<TilemapRenderer>();
         ground.gameObject.AddComponent<GroundArea>();
         level.ground = ground;
         level.entrance = Make.Node("Entrance", levelNode.transform).transform;
         level.objectsRoot = Make.Node("Objects", levelNode.transform).transform;
         // A missing content or an empty world list leaves level.data and loader.catalog unset.
         WorldData firstWorld = content && content.worlds.Length > 0 ? content.worlds[0] : null;
         if (firstWorld) { level.data = firstWorld.levels.Get(1); loader.catalog = firstWorld.levels; }

         // ---- the session: GameSession, LunarGameplay and the player's input ----
         var sessionNode = Make.Node("Session");
         var session = sessionNode.AddComponent<GameSession>();
         var input = sessionNode.AddComponent<PlayerInputController>();
         var gameplay = sessionNode.AddComponent<LunarGameplay>();
         session.level = level;
         session.input = input;
         // Session and input refer to each other. Gameplay and the loader only hold the session.
         input.session = session;
         gameplay.session = session;
         gameplay.content = content;
         loader.session = session;

         // ---- the hero: motor, visual root with the animator, body sprite ----
         var hero = Make.Add<LunarRabbitMotor>("Rabbit");
         var visual = Make.Node("Visual", hero.transform);
         var body = Make.Add<SpriteRenderer>("Body", visual.transform);
         body.sprite = content ? content.rabbit : Content.Blank("rabbit");
         var animator = visual.AddComponent<Animator>();
         // The parameter and state names are plain strings, so any code that drives this animator
         // by name must use these exact spellings.
         animator.runtimeAnimatorController = new RuntimeAnimatorController(
            new[] { "Speed", "RunTempo", "Grounded", "VerticalSpeed", "HorizontalFlight", "Jump", "Respawn" },
            new[] { "Idle", "Run" }) { name = "Rabbit" };
         var presenter = visual.AddComponent<LunarRabbitAnimator>();
         presenter.motor = hero;
         presenter.animator = animator;
         // The motor gets the level, session and input shared with the other scene objects, and it
         // is given to the session as its hero.
         hero.level = level;
         hero.session = session;
         hero.input = input;
         hero.visualRoot = visual.transform;
         hero.bodyRenderer = body;
         session.hero = hero;

         // ---- the main camera: follows the rabbit inside the level, draws the lunar sky ----
         var camera = Make.Add<Camera>("Main Camera");
         camera.orthographic = true;
         // An orthographic size of 5.4 shows 10.8 world units vertically, which is 10.8 tiles of
         // one unit each. A z of -10 keeps the camera in front of the level at z 0.
         camera.orthographicSize = 5.4f;
         camera.transform.position = new Vector3(0, 0, -10);
         var follow = camera.gameObject.AddComponent<FollowCamera2D>();
         follow.target = hero.transform;
         follow.level = level;
         var space = camera.gameObject.AddComponent<LunarSpace>();
         // The sky renderer is a child of the camera, so it moves with the view.
         space.background = Make.Add<SpriteRenderer>("Sky", camera.transform);

         session.hud = Hud(session, hero, content);

         // The EventSystem with the Input System UI module is what lets HUD buttons receive clicks
         // and touches.
         var events = Make.Add<EventSystem>("EventSystem");
         events.gameObject.AddComponent<InputSystemUIInputModule>();
      }

      // ---- the HUD canvas ----

      static GameHud Hud(GameSession session, LunarRabbitMotor hero, LunarContent content) {
         // Every widget below is created under this canvas and stored on the GameHud or its helper
         // components. The fields they are stored in are the only wiring between them.
         var canvas = Make.Canvas("HUD");
         Transform root = canvas.transform;
         var hud = canvas.gameObject.AddComponent<GameHud>();
         hud.session = session;

         // top bar: hearts, crystals, parts, timer and the buttons
         var bar = Place(Make.Rect("TopBar", root, 1880, 110), new Vector2(.5f, 1), new Vector2(0, -65));
         hud.hearts = Place(Make.Label("Hearts", bar, "♥♥♥", 150, 60), new Vector2(0, .5f), new Vector2(90, 0));
         Sprite heartFull = Content.Blank("heart_full"), heartEmpty = Content.Blank("heart_empty");
         hud.heartFull = heartFull;
         hud.heartEmpty = heartEmpty;
         hud.heartIcons = new Image[3];
         for (int i = 0; i < 3; i++) {
            // The three heart icons sit at x 190, 246 and 302 from the bar's left edge, 56 pixels
            // apart, and start full.
            hud.heartIcons[i] = Place(Make.Image("Heart" + (i + 1), bar, 48, 48), new Vector2(0, .5f), new Vector2(190 + 56 * i, 0));
            hud.heartIcons[i].sprite = heartFull;
         }
         hud.crystals = Place(Make.Label("Crystals", bar, "0 / 0", 160, 60), new Vector2(0, .5f), new Vector2(440, 0));
         hud.parts = Place(Make.Label("Parts", bar, "0 / 0", 160, 60), new Vector2(0, .5f), new Vector2(620, 0));
         hud.partIcons = new Image[5];
         for (int i = 0; i < 5; i++)
            hud.partIcons[i] = Place(Make.Image("PartIcon" + (i + 1), bar, 48, 48), new Vector2(0, .5f), new Vector2(730 + 56 * i, 0));
         hud.timer = Place(Make.Label("Timer", bar, "00:00", 160, 60), new Vector2(.5f, .5f), Vector2.zero);
         // These are anchored to the right, so each x is the distance of the button's right edge
         // from the bar's right edge.
         hud.help = Place(Make.Button("Help", bar, "?", 90, 90), new Vector2(1, .5f), new Vector2(-480, 0));
         // The settings button is not stored on the HUD. It is passed to Settings, which hands it
         // to GameSettingsPanel.
         var settingsOpen = Place(Make.Button("Settings", bar, "⚙", 90, 90), new Vector2(1, .5f), new Vector2(-380, 0));
         hud.pause = Place(Make.Button("Pause", bar, "II", 90, 90), new Vector2(1, .5f), new Vector2(-280, 0));
         hud.menu = Place(Make.Button("Menu", bar, "К карте", 160, 90), new Vector2(1, .5f), new Vector2(-140, 0));

         var badge = Place(Make.Label("TestBadge", root, "Тестовые данные", 320, 50), new Vector2(0, 0), new Vector2(180, 40));
         badge.gameObject.AddComponent<TestRunIndicator>();

         hud.controls = TouchControls(root);
         Warning(root, hero);
         Map(root, hud);
         Modal(root, hud, session);
         Settings(root, hud, session, settingsOpen);

         // The font is applied last so it reaches every Text built above. The true argument also
         // includes the inactive map window, modal overlay and speech-free panels.
         if (content && content.font)
            foreach (Text text in canvas.GetComponentsInChildren<Text>(true)) text.font = content.font;
         return hud;
      }

      /// <summary>
      /// The holder stretches over the canvas. The two move controls sit at the bottom left, 200
      /// pixels apart, and the jump control at the bottom right.
      /// </summary>
      static GameObject TouchControls(Transform root) {
         var controls = Make.Rect("TouchControls", root).gameObject;
         Hold(controls.transform, "MoveLeft", new Vector2(0, 0), new Vector2(130, 130)).direction = -1;
         Hold(controls.transform, "MoveRight", new Vector2(0, 0), new Vector2(330, 130)).direction = 1;
         Hold(controls.transform, "JumpButton", new Vector2(1, 0), new Vector2(-150, 130)).jump = true;
         return controls;
      }

      static HoldControl Hold(Transform parent, string name, Vector2 anchor, Vector2 position) =>
         Place(Make.Image(name, parent, 170, 170), anchor, position).gameObject.AddComponent<HoldControl>();

      static void Warning(Transform root, LunarRabbitMotor hero) {
         var node = Make.Rect("BoundaryWarning", root);
         var warning = node.gameObject.AddComponent<LunarBoundaryWarning>();
         warning.motor = hero;
         warning.tint = Place(Make.Ui<BoundaryTintGraphic>("BoundaryTint", node, 1920, 240), new Vector2(.5f, 1), new Vector2(0, -120));
         // With raycastTarget off, the tint does not catch touches meant for the controls beneath
         // it.
         warning.tint.raycastTarget = false;
         warning.warning = Place(Make.Label("Warning", node, "", 700, 70), new Vector2(.5f, 1), new Vector2(0, -170));
      }

      // LevelMapHud looks up "Minimap" and "FullLabyrinthMap" (with "Card"/"Legend") under its own object.
      static void Map(Transform root, GameHud hud) {
         var map = hud.gameObject.AddComponent<LevelMapHud>();
         // The map settings are a fresh instance with default values, named "Map".
         map.settings = ScriptableObject.CreateInstance<MapSettings>();
         map.settings.name = "Map";

         map.minimap = Place(Make.Rect("Minimap", root, 260, 260), new Vector2(1, 1), new Vector2(-150, -260));
         var miniView = Make.Rect("View", map.minimap);
         map.miniContours = Make.Ui<MapStrokeGraphic>("Walls", miniView);
         map.miniMarkers = Markers(miniView, 24);
         // With null text the enlarge button has no Label child. At 260 by 260 it is the same size
         // as the minimap it covers.
         map.enlarge = Make.Button("Enlarge", map.minimap, null, 260, 260);

         var window = Make.Rect("FullLabyrinthMap", root);
         map.mapWindow = window.gameObject;
         Make.Image("Shade", window).color = new Color(0, 0, 0, .6f);
         var card = Make.Image("Card", window, 1400, 800).rectTransform;
         Place(Make.Label("Title", card, "Карта уровня", 600, 70), new Vector2(.5f, 1), new Vector2(0, -50));
         var legend = Make.Rect("Legend", card, 240, 300);
         string[] entries = { "Заяц", "Кристалл", "Деталь", "Портал", "Опасность", "Вход" };
         for (int i = 0; i < entries.Length; i++) {
            var item = Make.Label("Legend" + (i + 1), legend, entries[i], 200, 40).rectTransform;
            // Each legend entry is anchored at its own top-left corner, 38 pixels in and 46 pixels
            // below the previous one, so entry 6 ends up at -230.
            item.anchorMin = item.anchorMax = item.pivot = new Vector2(0, 1);
            item.anchoredPosition = new Vector2(38, -46 * i);
         }
         var fullView = Make.Rect("View", card, 900, 600);
         map.fullContours = Make.Ui<MapStrokeGraphic>("Walls", fullView);
         // The minimap gets 24 marker slots and the full map 64.
         map.fullMarkers = Markers(fullView, 64);
         map.close = Place(Make.Button("MapClose", card, "✕", 80, 80), new Vector2(1, 1), new Vector2(-50, -50));
         // The full map window starts hidden.
         window.gameObject.SetActive(false);
      }

      static MapMarkerGraphic Markers(Transform parent, int slots) {
         var markers = Make.Rect("Markers", parent).gameObject.AddComponent<MapMarkerGraphic>();
         markers.hero = Content.Blank("map_hero");
         markers.portal = Content.Blank("map_portal");
         markers.crystal = Content.Blank("map_crystal");
         markers.part = Content.Blank("map_part");
         markers.danger = Content.Blank("map_danger");
         markers.entrance = Content.Blank("map_entrance");
         markers.slots = new Image[slots];
         for (int i = 0; i < slots; i++) {
            markers.slots[i] = Make.Image("Mark" + (i + 1), markers.transform, 12, 12);
            // Each slot is a 12 by 12 image, and all of them start inactive.
            markers.slots[i].gameObject.SetActive(false);
         }
         return markers;
      }

      // The modal card: pause, help, the menu's confirmation, defeat, victory and level errors.
      static void Modal(Transform root, GameHud hud, GameSession session) {
         var overlay = Make.Image("Overlay", root);
         overlay.color = new Color(0, 0, 0, .55f);
         hud.overlay = overlay.gameObject;
         var card = Make.Image("ModalCard", overlay.transform, 660, 330).rectTransform;
         hud.modalCard = card;
         // Title and body start empty.
         hud.modalPadding = card.gameObject.AddComponent<ModalPadding>();
         hud.title = Place(Make.Label("Title", card, "", 600, 60), new Vector2(.5f, 1), new Vector2(0, -28));
         hud.body = Place(Make.Label("Body", card, "", 590, 140), new Vector2(.5f, 1), new Vector2(0, -94));

         var help = Make.Rect("HelpContent", card, 760, 300);
         help.anchoredPosition = new Vector2(0, -20);
         string[] lines = { "A / D — бежать влево и вправо", "Пробел — прыжок: держи дольше, чтобы прыгнуть выше",
            "Собери все детали и войди в портал", "M — карта, H — помощь, Esc — настройки" };
         for (int i = 0; i < lines.Length; i++)
            Place(Make.Label("Line" + (i + 1), help, lines[i], 740, 50), new Vector2(.5f, 1), new Vector2(0, -40 - 60 * i));
         hud.helpContent = help.gameObject;

         hud.primary = Place(Make.Button("Primary", card, "", 280, 84), new Vector2(.5f, 0), new Vector2(-160, 70));
         // The label is found by name. It exists because an empty string is still non-null text,
         // so Button created the "Label" child.
         hud.primaryLabel = hud.primary.transform.Find("Label").GetComponent<Text>();
         hud.secondary = Place(Make.Button("Secondary", card, "", 280, 84), new Vector2(.5f, 0), new Vector2(160, 70));
         hud.secondaryLabel = hud.secondary.transform.Find("Label").GetComponent<Text>();
         hud.modalClose = Place(Make.Button("ModalClose", card, "✕", 72, 72), new Vector2(1, 1), new Vector2(-44, -44));
         // MoonModalClose holds both the session and the close button it sits on.
         var close = hud.modalClose.gameObject.AddComponent<MoonModalClose>();
         close.session = session;
         close.button = hud.modalClose;

         var victory = Make.Rect("Victory", card, 560, 330);
         victory.anchoredPosition = new Vector2(0, 20);
         var presentation = victory.gameObject.AddComponent<VictoryPresentation>();
         presentation.content = victory.gameObject;
         presentation.star = Place(Make.Ui<StarBadgeGraphic>("Star", victory, 130, 130), new Vector2(.5f, 1), new Vector2(0, -70));
         // The result rows sit at y -170, -220 and -275. Each name label is anchored on the left
         // and each value on the right, with the bar in between.
         Place(Make.Label("CrystalsLabel", victory, "Кристаллы", 200, 44), new Vector2(0, 1), new Vector2(100, -170));
         presentation.crystalFill = Place(Make.Ui<ResultBarGraphic>("CrystalBar", victory, 200, 24), new Vector2(.5f, 1), new Vector2(20, -170));
         presentation.crystalCount = Place(Make.Label("CrystalCount", victory, "", 100, 44), new Vector2(1, 1), new Vector2(-60, -170));
         Place(Make.Label("PartsLabel", victory, "Детали", 200, 44), new Vector2(0, 1), new Vector2(100, -220));
         presentation.partFill = Place(Make.Ui<ResultBarGraphic>("PartBar", victory, 200, 24), new Vector2(.5f, 1), new Vector2(20, -220));
         presentation.partCount = Place(Make.Label("PartCount", victory, "", 100, 44), new Vector2(1, 1), new Vector2(-60, -220));
         Place(Make.Label("TimeLabel", victory, "Время", 120, 44), new Vector2(0, 1), new Vector2(70, -275));
         presentation.time = Place(Make.Label("Time", victory, "", 110, 44), new Vector2(0, 1), new Vector2(190, -275));
         Place(Make.Label("BestLabel", victory, "Рекорд", 120, 44), new Vector2(.5f, 1), new Vector2(60, -275));
         presentation.best = Place(Make.Label("Best", victory, "", 110, 44), new Vector2(1, 1), new Vector2(-60, -275));
         hud.victory = presentation;

         // The three victory buttons are 200 pixels apart inside a bar anchored to the card's
         // bottom centre.
         var actions = Place(Make.Rect("VictoryActions", card, 600, 90), new Vector2(.5f, 0), new Vector2(0, 60));
         hud.victoryActions = actions.gameObject;
         hud.nextLevel = Place(Make.Button("NextLevel", actions, "Следующий уровень", 200, 84), new Vector2(.5f, .5f), new Vector2(-200, 0));
         hud.worldMap = Place(Make.Button("WorldMap", actions, "К карте мира", 190, 84), new Vector2(.5f, .5f), Vector2.zero);
         hud.replay = Place(Make.Button("Replay", actions, "Ещё раз", 190, 84), new Vector2(.5f, .5f), new Vector2(200, 0));

         // Deactivating the overlay hides the whole modal card with it, including the help,
         // victory and action blocks.
         overlay.gameObject.SetActive(false);
      }

      /// <summary>
      /// The settings modal is a separate overlay from the HUD's modal card and holds its own
      /// title, the sound and music rows at y -140 and -240, and a close button. Unlike the map
      /// window and the modal overlay, it is left active here.
      /// </summary>
      static void Settings(Transform root, GameHud hud, GameSession session, Button open) {
         var panel = hud.gameObject.AddComponent<GameSettingsPanel>();
         panel.session = session;
         panel.open = open;
         var modal = Make.Image("SettingsModal", root);
         modal.color = new Color(0, 0, 0, .55f);
         panel.modal = modal.gameObject;
         var card = Make.Image("SettingsCard", modal.transform, 620, 400).rectTransform;
         Place(Make.Label("SettingsTitle", card, "Настройки", 500, 60), new Vector2(.5f, 1), new Vector2(0, -40));
         panel.sound = Place(Make.Button("Sound", card, "Звук", 260, 84), new Vector2(.5f, 1), new Vector2(-90, -140));
         panel.soundValue = Place(Make.Label("SoundValue", card, "", 120, 60), new Vector2(.5f, 1), new Vector2(140, -140));
         panel.music = Place(Make.Button("Music", card, "Музыка", 260, 84), new Vector2(.5f, 1), new Vector2(-90, -240));
         panel.musicValue = Place(Make.Label("MusicValue", card, "", 120, 60), new Vector2(.5f, 1), new Vector2(140, -240));
         panel.close = Place(Make.Button("SettingsClose", card, "✕", 72, 72), new Vector2(1, 1), new Vector2(-44, -44));
      }

      // ---- helpers ----

      /// <summary>Anchors <paramref name="component"/>'s rect (and pivot) at <paramref name="anchor"/> of its parent, at <paramref name="position"/>.</summary>
      static T Place<T>(T component, Vector2 anchor, Vector2 position) where T : Component {
         // The cast throws InvalidCastException unless the component sits on a RectTransform. All
         // callers pass objects made by Rect, Ui, Label, Image or Button.
         var rect = (RectTransform)component.transform;
         // Because the pivot equals the anchor, the position is measured from one corner to the
         // same corner of the child. Anchor (1,1) with position (-50,-50) puts the child's
         // top-right corner 50 pixels left of and 50 pixels below the parent's top-right corner.
         rect.anchorMin = rect.anchorMax = rect.pivot = anchor;
         rect.anchoredPosition = position;
         return component;
      }
   }
}
