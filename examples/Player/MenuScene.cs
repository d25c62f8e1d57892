// The MenuScene builder: what Unity's main menu scene holds, wired as the scene would wire it. The menu canvas carries
// LunarMenu and, under it, the sky and stars, the home screen (HomeMenuView; Home/MenuButtons/Journey, Introduction,
// Settings as LunarMenu looks them up), the world map (WorldMapView, MapPan, the level card in its LevelDrawer),
// the notes with their reader, the navigation bar, the introduction (LunarDialogue), the settings (SpeakerToggle and
// MusicToggle, found by LunarMenu through MoonToggleVisual) and the quit confirmation; beside it the EventSystem.
// GameAudio is not in the scene: it makes itself at start-up (GameAudio.Bootstrap) and outlives scene loads.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Make = MissionMoon.Player.Build;

namespace MissionMoon.Player {
   /// <summary>
   /// Builds the main menu at run time as a GameObject tree under one canvas and fills LunarMenu's
   /// fields with the pieces it creates, so no scene file is needed.
   /// </summary>
   public static class MenuScene {
      /// <summary>
      /// The content is loaded once here and passed to every builder. The calls below run in a
      /// fixed order because QuitConfirmation reads menu.navigation and menu.homeView, and those
      /// are set only by Navigation and Home.
      /// </summary>
      public static void Build() {
         LunarContent content = LunarContent.Load();
         // The EventSystem with an InputSystemUIInputModule lets the buttons below receive pointer
         // and keyboard input through the Input System package.
         Make.Add<EventSystem>("EventSystem").gameObject.AddComponent<InputSystemUIInputModule>();
         Canvas canvas = Make.Canvas("MenuCanvas");
         var menu = canvas.gameObject.AddComponent<LunarMenu>();
         menu.content = content;
         menu.canvas = canvas;
         Transform root = canvas.transform;
         // Each builder appends its root under the canvas in this order, and Unity UI draws later
         // siblings over earlier ones. So the sky sits behind everything and the quit confirmation
         // is drawn on top.
         Sky(root, menu, content);
         Home(root, menu, content);
         World(root, menu, content);
         Notes(root, menu, content);
         Navigation(root, menu);
         Dialogue(root, menu, content);
         Settings(root, menu);
         QuitConfirmation(root, menu);
      }

      static void Sky(Transform root, LunarMenu menu, LunarContent content) {
         // The sky image comes first, so it is the bottom layer, and it is taken out of raycasts
         // so it never catches a click.
         Image sky = Make.Image("Sky", root);
         sky.sprite = content.background;
         sky.raycastTarget = false;
         // The sky settings are built in memory rather than loaded as an asset; the star and point
         // sprites are the sizes given to Content.Blank.
         var settings = ScriptableObject.CreateInstance<LunarSkySettings>();
         settings.name = "MenuSky";
         settings.sky = content.background;
         settings.star = Content.Blank("sky_star", 32, 32);
         settings.point = Content.Blank("sky_point", 8, 8);
         // Each of the 30 positions uses a sine and a cosine, so both coordinates lie in [-1, 1].
         // For example, i = 0 gives (0, 1) and i = 1 gives about (0.68, -0.13).
         settings.positions = Enumerable.Range(0, 30).Select(i => new Vector2(Mathf.Sin(i * 2.4f), Mathf.Cos(i * 1.7f))).ToArray();
         var view = sky.gameObject.AddComponent<MenuSkyView>();
         view.settings = settings;
         // One 4×4 image is made per position, so view.stars and settings.positions always have
         // the same length.
         view.stars = Enumerable.Range(0, settings.positions.Length).Select(i => Make.Image("Star" + i, sky.transform, 4, 4)).ToArray();
         var lights = Make.Rect("Lights", root).gameObject.AddComponent<LunarStars>();
         // Six lights are spaced 320 apart from x = -800 to x = 800. Their y is 420 for even i and
         // 330 for odd i, because i % 2 * 90 is either 0 or 90.
         lights.stars = Enumerable.Range(0, 6).Select(i => At(Make.Image("Light" + i, lights.transform, 6, 6), -800 + i * 320, 420 - i % 2 * 90)).ToArray();
         menu.stars = lights;
      }

      static void Home(Transform root, LunarMenu menu, LunarContent content) {
         GameObject home = Make.Rect("Home", root).gameObject;
         At(Make.Label("Title", home.transform, content.gameTitle, 800, 90), 0, 380);
         RectTransform buttons = At(Make.Rect("MenuButtons", home.transform, 640, 520), 0, -60);
         // The Introduction and Settings buttons are not stored in any field, so their names are
         // the only thing that identifies them.
         Button journey = At(Make.Button("Journey", buttons, "В путь", 560, 120), 0, 190);
         // The subtitle is a child of the Journey button, 40 below its centre and empty at first;
         // HomeMenuView gets it through journeySubtitle.
         Text subtitle = At(Make.Label("Subtitle", journey.transform, "", 520, 40), 0, -40);
         At(Make.Button("Introduction", buttons, "Вступление"), 0, 50);
         At(Make.Button("Settings", buttons, "Настройки"), 0, -70);
         menu.journal = At(Make.Button("Journal", buttons, "Записи о Луне"), 0, -190);
         menu.wallet = At(Make.Label("Wallet", home.transform), -720, 470);
         RectTransform parts = At(Make.Rect("ShipParts", home.transform, 400, 60), -720, 400);
         Make.Label("Caption", parts, "Детали корабля");
         menu.totalParts = At(Make.Label("Count", parts, "", 80, 60), 240, 0);
         RectTransform stars = At(Make.Rect("Stars", home.transform, 360, 60), 700, 470);
         // This makes one label per tier at x = -120, 0 and 120. Index 0 of starTotals is Bronze,
         // 1 is Silver and 2 is Gold.
         menu.starTotals = new[] { "Bronze", "Silver", "Gold" }.Select((tier, i) => At(Make.Label(tier, stars, "", 100, 60), -120 + i * 120, 0)).ToArray();
         var view = home.AddComponent<HomeMenuView>();
         view.menu = menu;
         view.journeySubtitle = subtitle;
         menu.home = home;
         menu.homeView = view;
      }

      static void World(Transform root, LunarMenu menu, LunarContent content) {
         GameObject world = Make.Rect("World", root).gameObject;
         menu.world = world;

         // The scrolling map: the viewport (MapPan) over content laid out from its top-left corner.
         RectTransform map = Make.Rect("Map", world.transform);
         RectTransform viewport = Make.Rect("Viewport", map);
         // The viewport is a full-height column Host.ScreenWidth wide at the map's left edge,
         // pivoted on its left middle.
         LeftColumn(viewport, Host.ScreenWidth, new Vector2(0, .5f));
         // A bare RectTransform takes no raycasts, so this fully transparent Image makes the empty
         // viewport area respond to the pointer.
         viewport.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);
         var pan = viewport.gameObject.AddComponent<MapPan>();
         // The content uses the same column as the viewport but is pivoted at its top-left corner.
         RectTransform area = LeftColumn(Make.Rect("Content", viewport), Host.ScreenWidth, new Vector2(0, 1));
         pan.viewport = viewport;
         pan.content = area;
         var view = map.gameObject.AddComponent<WorldMapView>();
         view.pan = pan;
         view.terrain = Make.Ui<MapTerrainGraphic>("Terrain", area);
         view.route = Make.Ui<MapRouteGraphic>("Route", area);
         // Terrain and route get the same column and pivot as the content, so they share its
         // coordinates.
         LeftColumn(view.terrain.rectTransform, Host.ScreenWidth, new Vector2(0, 1));
         LeftColumn(view.route.rectTransform, Host.ScreenWidth, new Vector2(0, 1));
         view.decorations = new[] { TopLeft(Make.Image("Decoration1", area)) };
         // The node count is the largest level count over all worlds, and a null world or a null
         // level list counts as 0. content.worlds must hold at least one entry, because Max throws
         // on an empty sequence.
         int levels = content.worlds.Max(w => w && w.levels ? w.levels.levels.Length : 0);
         // Worlds with 12 and 15 levels give 15 nodes, Level1 to Level15, and every world uses
         // this same set. Index i of levelButtons is the button of node i.
         view.nodes = Enumerable.Range(1, levels).Select(number => Node("Level" + number, area)).ToArray();
         menu.levelButtons = view.nodes.Select(node => node.GetComponent<Button>()).ToArray();
         Image rabbit = TopLeft(Make.Image("Rabbit", area, 128, 128));
         rabbit.sprite = content.rabbit;
         view.rabbit = rabbit.gameObject.AddComponent<MapRabbitIdle>();
         view.rabbit.image = rabbit;
         // The chained assignment hands one button to both LunarMenu and MapPan; the two arrows
         // sit 880 left and right of the map's anchor.
         menu.previousLevels = pan.previous = At(Make.Button("PreviousLevels", map, "‹", 96, 96), -880, 0);
         menu.nextLevels = pan.next = At(Make.Button("NextLevels", map, "›", 96, 96), 880, 0);
         menu.path = pan;
         menu.mapView = view;

         // The header: the world's title opens the list of worlds; the settings button of the map.
         menu.worldTitleButton = At(Make.Button("WorldTitle", world.transform, null, 640, 90), -560, 480);
         menu.worldTitle = Make.Label("Label", menu.worldTitleButton.transform, "", 560, 60);
         menu.worldProgress = At(Make.Label("Progress", menu.worldTitleButton.transform, "", 120, 40), 240, 0);
         // The settings button's anchors are moved to the world's top-left corner; its
         // anchoredPosition is not set here.
         menu.worldSettingsButton = Make.Button("MapSettings", world.transform, "Настройки", 96, 96);
         ((RectTransform)menu.worldSettingsButton.transform).anchorMin = ((RectTransform)menu.worldSettingsButton.transform).anchorMax = new Vector2(0, 1);

         GameObject worlds = At(Make.Image("Worlds", world.transform, 900, 700), 0, 0).gameObject;
         menu.worldsPanel = worlds;
         // These four arrays always have three slots, whatever the number of entries in
         // content.worlds.
         menu.worldButtons = new Button[3];
         menu.worldLabels = new Text[3];
         view.thumbnails = new Image[3];
         view.goldCounts = new Text[3];
         for (int i = 0; i < 3; i++) {
            // The world buttons sit at y = 200, 10 and -180 inside the centred 900×700 panel.
            Button button = At(Make.Button("World" + (i + 1), worlds.transform, "", 800, 160), 0, 200 - i * 190);
            menu.worldButtons[i] = button;
            // This lookup runs before the Gold label is added, so the Text it finds belongs to the
            // button itself and not to Gold.
            menu.worldLabels[i] = button.GetComponentInChildren<Text>();
            view.thumbnails[i] = At(Make.Image("Thumbnail", button.transform, 200, 120), -280, 0);
            view.goldCounts[i] = At(Make.Label("Gold", button.transform, "", 120, 60), 320, 0);
         }
         menu.worldsClose = At(Make.Button("WorldsClose", worlds.transform, "✕", 80, 80), 400, 300);

         // The level card needs MapPan's widths, so it is built after the pan exists.
         LevelCard(world.transform, menu, pan);

         // The black fade is added last within World so it covers the world's other children; it
         // takes no raycasts, so it never blocks clicks under it.
         Image fade = Make.Image("Fade", world.transform);
         fade.color = Color.black;
         fade.raycastTarget = false;
         menu.worldTransition = fade.gameObject.AddComponent<CanvasGroup>();
         // The world starts inactive.
         world.SetActive(false);
      }

      static MapNodeView Node(string name, RectTransform parent) {
         // Nodes are anchored at the content's top-left corner, so whatever positions them later
         // counts from there.
         RectTransform rect = TopLeft(Make.Rect(name, parent, 120, 90));
         var node = rect.gameObject.AddComponent<MapNodeView>();
         node.halo = Make.Image("Halo", rect, 160, 120);
         node.pad = Make.Image("Pad", rect);
         node.label = Make.Label("Label", rect, "", 120, 50);
         node.reward = At(Make.Ui<StarBadgeGraphic>("Reward", rect, 44, 44), 0, 60);
         var button = rect.gameObject.AddComponent<Button>();
         // With the pad as targetGraphic, the button's tint transitions show on the pad and not on
         // the halo or the label.
         button.targetGraphic = node.pad;
         return node;
      }

      /// <summary>The level card, sliding in from the right edge (LevelDrawer): title, status, parts, best time, star goals, preview, Play.</summary>
      static void LevelCard(Transform world, LunarMenu menu, MapPan pan) {
         // The card is as wide as the part of pan.fullWidth that pan.panelWidth leaves over, and
         // 112 shorter than the screen.
         RectTransform card = Make.Rect("LevelCard", world, pan.fullWidth - pan.panelWidth, Host.ScreenHeight - 112);
         // Anchors and pivot at (1, 1) hang the card from the world's top-right corner.
         card.anchorMin = card.anchorMax = card.pivot = Vector2.one;
         card.gameObject.AddComponent<Image>();
         var drawer = card.gameObject.AddComponent<LevelDrawer>();
         drawer.panel = card;
         drawer.pan = pan;
         menu.levelDrawer = drawer;
         menu.levelPanel = card.gameObject;
         menu.levelTitle = At(Make.Label("Title", card), 0, 420);
         menu.levelStatus = At(Make.Label("Status", card), 0, 360);
         var view = card.gameObject.AddComponent<LevelCardView>();
         menu.levelCard = view;
         view.preview = At(Make.Ui<LevelPreviewGraphic>("Preview", card, 600, 300), 0, 170);
         // view.stars and view.requirements are not created here, so LevelCardView must already
         // hold arrays with at least three slots. The rows sit at y = -20, -90 and -160, and the
         // stars get tiers 1, 2 and 3.
         for (int i = 0; i < 3; i++) {
            view.stars[i] = At(Make.Ui<StarBadgeGraphic>("Star" + (i + 1), card, 56, 56), -250, -20 - i * 70);
            view.stars[i].tier = i + 1;
            view.requirements[i] = At(Make.Label("Requirement" + (i + 1), card), 40, -20 - i * 70);
         }
         menu.levelInfo = At(Make.Label("Parts", card), 0, -250);
         menu.goalLabel = At(Make.Label("BestTime", card), 0, -310);
         menu.play = At(Make.Button("Play", card, "Играть"), 0, -400);
         menu.levelClose = At(Make.Button("LevelClose", card, "✕", 80, 80), 280, 440);
      }

      static void Notes(Transform root, LunarMenu menu, LunarContent content) {
         GameObject notes = Make.Rect("Notes", root).gameObject;
         menu.notes = notes;
         At(Make.Label("Title", notes.transform, "Записи о Луне"), 0, 460);
         menu.noteProgress = At(Make.Label("Progress", notes.transform), 0, 390);
         menu.collectionBar = At(Make.Image("Collection", notes.transform, 600, 24), 0, 340);
         // A Filled image shows progress through its fillAmount, drawn with the progressFill
         // sprite.
         menu.collectionBar.sprite = content.progressFill;
         menu.collectionBar.type = Image.Type.Filled;
         // There is one button per note, 140 apart from y = 200 downwards (200, 60, -80 and so
         // on). Index i of noteButtons matches index i of content.notes.
         menu.noteButtons = content.notes.Select((note, i) => At(Make.Button("Note" + (i + 1), notes.transform, "", 700, 120), 0, 200 - i * 140)).ToArray();
         menu.notesBack = At(Make.Button("NotesBack", notes.transform, "Назад"), -760, 460);

         // The reader is a child of the notes screen, added after the list so it is drawn over it.
         // Both start hidden.
         GameObject reader = Make.Image("Reader", notes.transform, 1200, 900).gameObject;
         menu.reader = reader;
         menu.noteTitle = At(Make.Label("Title", reader.transform, "", 1000, 60), 0, 400);
         menu.noteIllustration = At(Make.Image("Illustration", reader.transform, 512, 320), 0, 180);
         RectTransform body = At(Make.Rect("Body", reader.transform, 1040, 290), 0, -150);
         menu.noteText = Make.Label("Text", body, "", 1020, 290);
         menu.readerAction = At(Make.Button("ReaderAction", reader.transform, ""), 0, -380);
         menu.readerClose = At(Make.Button("ReaderClose", reader.transform, "✕", 80, 80), 560, 410);
         reader.SetActive(false);
         notes.SetActive(false);
      }

      static void Navigation(Transform root, LunarMenu menu) {
         GameObject navigation = Make.Rect("Navigation", root).gameObject;
         menu.navigation = navigation;
         menu.back = At(Make.Button("Back", navigation.transform, "Назад", 200, 80), -840, 480);
         // The Exit button is kept in no field; QuitConfirmation finds it by its name.
         At(Make.Button("Exit", navigation.transform, "Выход", 200, 80), 840, 480);
      }

      static void Dialogue(Transform root, LunarMenu menu, LunarContent content) {
         var dialogue = Make.Rect("Dialogue", root).gameObject.AddComponent<LunarDialogue>();
         dialogue.content = content;
         dialogue.menu = menu;
         GameObject panel = Make.Rect("Panel", dialogue.transform).gameObject;
         dialogue.panel = panel;
         dialogue.background = Make.Image("Background", panel.transform);
         dialogue.sceneBackground = content.background;
         dialogue.sceneLayers = Make.Rect("SceneLayers", panel.transform).gameObject;
         dialogue.portrait = At(Make.Image("Portrait", panel.transform, 256, 256), -700, -150);
         RectTransform box = At(Make.Image("Box", panel.transform, 1400, 260), 120, -380).rectTransform;
         dialogue.nameplate = At(Make.Image("Nameplate", box, 200, 50), -560, 150).gameObject;
         dialogue.speaker = Make.Label("Speaker", dialogue.nameplate.transform, "", 200, 50);
         dialogue.body = Make.Label("Body", box, "", 1300, 200);
         dialogue.next = At(Make.Button("Next", box, "Далее", 200, 70), 560, -90);
         // The two answer buttons sit side by side at x = -340 and x = 340 at the bottom of the
         // box.
         dialogue.answers = new[] { At(Make.Button("Answer1", box, "", 640, 70), -340, -170), At(Make.Button("Answer2", box, "", 640, 70), 340, -170) };
         dialogue.continueIndicator = At(Make.Ui<DialogueContinueIndicator>("Continue", box, 30, 20), 660, -100).gameObject;
         dialogue.settingsButton = At(Make.Button("DialogueSettings", panel.transform, "Настройки", 200, 80), 840, 480);
         dialogue.menuButton = At(Make.Button("Menu", panel.transform, "Меню", 200, 80), -840, 480);
         // Only the panel is hidden; the Dialogue object itself stays active.
         panel.SetActive(false);
         menu.dialogue = dialogue;
      }

      static void Settings(Transform root, LunarMenu menu) {
         GameObject settings = Make.Image("Settings", root, 900, 600).gameObject;
         menu.settings = settings;
         At(Make.Label("Title", settings.transform, "Настройки"), 0, 230);
         // The music flag picks the sprite names: false gives the sound toggle and true gives the
         // music toggle.
         menu.settingsSound = Toggle("SpeakerToggle", settings.transform, false, 60);
         menu.settingsMusic = Toggle("MusicToggle", settings.transform, true, -80);
         menu.settingsClose = At(Make.Button("SettingsClose", settings.transform, "✕", 80, 80), 410, 260);
         settings.SetActive(false);
      }

      /// <summary>A toggle button whose image shows the option (MoonToggleVisual); returns its label.</summary>
      static Text Toggle(string name, Transform parent, bool music, float y) {
         // The kind string makes the sprite names: music = true gives toggle_music_on and
         // toggle_music_off.
         Button button = At(Make.Button(name, parent, "", 600, 110), 0, y);
         var visual = button.gameObject.AddComponent<MoonToggleVisual>();
         visual.music = music;
         string kind = music ? "music" : "sound";
         visual.onSprite = Content.Blank("toggle_" + kind + "_on", 96, 96);
         visual.offSprite = Content.Blank("toggle_" + kind + "_off", 96, 96);
         // The label returned here is the Text the button carries; LunarMenu stores it as
         // settingsSound or settingsMusic.
         return button.GetComponentInChildren<Text>();
      }

      static void QuitConfirmation(Transform root, LunarMenu menu) {
         var confirmation = Make.Rect("QuitConfirmation", root).gameObject.AddComponent<HomeExitConfirmation>();
         confirmation.menu = menu;
         // Transform.Find returns null when no child named Exit exists, and GetComponent on null
         // then throws. This is why Navigation must run first.
         confirmation.open = menu.navigation.transform.Find("Exit").GetComponent<Button>();
         GameObject modal = Make.Image("Modal", confirmation.transform, 800, 420).gameObject;
         confirmation.modal = modal;
         confirmation.title = At(Make.Label("Title", modal.transform), 0, 150);
         confirmation.question = At(Make.Label("Question", modal.transform, "", 700, 60), 0, 50);
         confirmation.no = At(Make.Button("No", modal.transform, "", 280, 96), -170, -110);
         confirmation.yes = At(Make.Button("Yes", modal.transform, "", 280, 96), 170, -110);
         // Both labels are looked up before the Cross button is created, and each lookup searches
         // only its own button.
         confirmation.noLabel = confirmation.no.GetComponentInChildren<Text>();
         confirmation.yesLabel = confirmation.yes.GetComponentInChildren<Text>();
         confirmation.close = At(Make.Button("Cross", modal.transform, "✕", 80, 80), 360, 170);
         modal.SetActive(false);
         // This reaches back into the HomeMenuView made by Home, so Home must already have run.
         menu.homeView.exitConfirmation = confirmation;
      }

      // ---- layout and placeholder art ----

      static T At<T>(T component, float x, float y) where T : Component {
         ((RectTransform)component.transform).anchoredPosition = new Vector2(x, y);
         // Returning the same component lets a call wrap a Make result and still be stored. The x
         // and y are an anchoredPosition, measured from the rect's anchors rather than the
         // parent's corner unless TopLeft has put the anchors there.
         return component;
      }

      /// <summary>Anchored at the parent's top-left corner: map positions count from there, y downwards.</summary>
      static T TopLeft<T>(T component) where T : Component {
         // Only the anchors change; the pivot and the current anchoredPosition are left as they
         // were. The cast throws for a component whose transform is not a RectTransform.
         var rect = (RectTransform)component.transform;
         rect.anchorMin = rect.anchorMax = new Vector2(0, 1);
         return component;
      }

      /// <summary>Full height of the parent, <paramref name="width"/> wide from its left edge.</summary>
      static RectTransform LeftColumn(RectTransform rect, float width, Vector2 pivot) {
         // The anchors (0,0) to (0,1) stretch the rect over the parent's height and pin it to the
         // left edge. A sizeDelta of (width, 0) then gives exactly the parent's height, and a zero
         // position places it flush against that edge.
         rect.anchorMin = Vector2.zero;
         rect.anchorMax = new Vector2(0, 1);
         rect.pivot = pivot;
         rect.sizeDelta = new Vector2(width, 0);
         rect.anchoredPosition = Vector2.zero;
         return rect;
      }
   }
}
