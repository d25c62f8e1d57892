// This file does the Unity project's part for the game's content: the assets it would hold under Resources
// (the lunar content with its worlds and levels, ship repair settings, music and sounds, the level prefabs,
// the speech bubble canvas, map and award sprites), built in code from the game's own classes.
// The art is blank placeholders: named empty sprites and silent audio clips.
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon.Player {
   public static partial class Content {
      /// <summary>
      /// These properties are filled only by Register and keep their default null until it runs.
      /// Each call replaces them with new objects.
      /// </summary>
      public static LunarContent Lunar { get; private set; }
      public static ShipRepairSettings ShipRepair { get; private set; }
      public static GameAudioSettings Audio { get; private set; }
      /// <summary>The rabbit's movement profile, shared by every level.</summary>
      public static MovementProfile Movement { get; private set; }
      public static GameObject CrystalPrefab { get; private set; }
      public static GameObject PartPrefab { get; private set; }
      public static GameObject PortalPrefab { get; private set; }
      public static GameObject HazardPrefab { get; private set; }
      /// <summary>"UI/RabbitSpeechCanvas": the rabbit's speech bubble, for a game scene that has none.</summary>
      public static GameObject SpeechCanvasPrefab { get; private set; }

      /// <summary>
      /// The font is shared by the lunar content and the speech bubble's text, so it has to exist
      /// before MakeLunar and SpeechCanvas run.
      /// </summary>
      static Font font;

      /// <summary>Builds every asset afresh and registers them under their Resources paths.</summary>
      public static void Register() {
         // The order matters. Level reads Movement, CrystalPrefab, PartPrefab, HazardPrefab and
         // PortalPrefab when MakeLunar builds the levels, and the speech canvas reads the font.
         // Moving these lines after MakeLunar would leave the levels holding nulls.
         font = new Font("font_lunar");
         Movement = Make<MovementProfile>("RabbitMovement");
         // These are the trigger radii in world units: 0.3 for crystals and a slightly larger 0.35
         // for ship parts.
         CrystalPrefab = PickupPrefab("Crystal", PickupKind.Crystal, "crystal", .3f);
         PartPrefab = PickupPrefab("Part", PickupKind.Part, "ship_part", .35f);
         PortalPrefab = PortalAsset();
         HazardPrefab = HazardAsset();
         SpeechCanvasPrefab = SpeechCanvas();
         Lunar = MakeLunar();
         ShipRepair = MakeShipRepair();
         Audio = MakeAudio();

         // The first argument is the Resources-style path each asset is registered under, and the
         // second is the object built above.
         Host.RegisterResource("Content/LunarContent", Lunar);
         Host.RegisterResource("Content/ShipRepairSettings", ShipRepair);
         Host.RegisterResource("Audio/GameAudioSettings", Audio);
         Host.RegisterResource("UI/RabbitSpeechCanvas", SpeechCanvasPrefab);
         // This registers three frames at "UI/Rabbit/MapIdle/0", "/1" and "/2". Each is a 128 by
         // 128 sprite named with the same index.
         for (int i = 0; i < 3; i++) Host.RegisterResource("UI/Rabbit/MapIdle/" + i, Blank("rabbit_map_idle_" + i, 128, 128));
         // Each tier name is used twice. "Gold" gives the path "UI/Awards/Gold" and, lower-cased,
         // the sprite name "award_gold".
         foreach (string tier in new[] { "Gold", "Silver", "Bronze" })
            Host.RegisterResource("UI/Awards/" + tier, Blank("award_" + tier.ToLowerInvariant(), 128, 128));
      }

      static LunarContent MakeLunar() {
         var content = Make<LunarContent>("LunarContent");
         content.gameTitle = "Лунный Заяц";
         content.rabbit = Blank("rabbit", 256, 256);
         content.portrait = Blank("rabbit_portrait", 256, 256);
         content.star = Blank("star");
         content.background = Blank("menu_background", 1920, 1080);
         content.progressFill = Blank("progress_fill", 64, 16);
         content.font = font;
         // Each world's brush is built once and passed both to its World and to its levels, so
         // every ground tile of a world shares one GroundSpriteTile and one LunarWorldArt.
         GroundSpriteTile dreamSea = Brush("dream_sea", new Color(.58f, .66f, .86f)), rainbowBay = Brush("rainbow_bay", new Color(.86f, .7f, .62f));
         // World order fixes the index used below: worlds[0] holds Level1 and Level2, and
         // worlds[1] holds Level3 and Level4.
         content.worlds = new[] {
            World("Море Мечты", "dream_sea", dreamSea, Level1(dreamSea), Level2(dreamSea)),
            World("Залив Радуги", "rainbow_bay", rainbowBay, Level3(rainbowBay), Level4(rainbowBay)),
         };
         // There is one map position per level. Each road starts and ends on the two level
         // positions with one bend at x 285 between them, for example (150,-335) to (285,-440) to
         // (420,-495).
         content.worlds[0].levelPositions = new[] { new Vector2(150, -335), new Vector2(420, -495) };
         content.worlds[0].roadPositions = new[] { new Vector2(150, -335), new Vector2(285, -440), new Vector2(420, -495) };
         content.worlds[1].levelPositions = new[] { new Vector2(150, -465), new Vector2(420, -350) };
         content.worlds[1].roadPositions = new[] { new Vector2(150, -465), new Vector2(285, -380), new Vector2(420, -350) };
         // Only the first world is given a decoration, and the second world's mapDecorations is
         // left as it is.
         content.worlds[0].mapDecorations = new[] { new MapDecoration { sprite = Blank("map_lunar_rover", 240, 160), position = new Vector2(560, -300) } };

         // The first line opens on a black screen without the rabbit. The second sets a
         // background. The third sets a portrait and offers two replies, each with its own
         // response text and portrait.
         content.introduction = new[] {
            new LunarLine { text = "Однажды ночью над Морем Мечты пролетел маленький звездолёт…", blackScreen = true,
               speaker = "Рассказчик", showRabbit = false },
            new LunarLine { text = "Ой-ой! Мой корабль сломался, а детали разлетелись по всей Луне!",
               background = Blank("intro_crash_site", 1920, 1080) },
            new LunarLine { text = "Поможешь мне их собрать?", portrait = Blank("rabbit_portrait_hopeful", 256, 256), replies = new[] {
               new LunarReply { text = "Конечно, помогу!", rabbitResponse = "Ура! Тогда вперёд, к первому кратеру!",
                  responsePortrait = Blank("rabbit_portrait_happy", 256, 256) },
               new LunarReply { text = "А что нужно делать?", rabbitResponse = "Собирать кристаллы и детали, а потом прыгать в портал.",
                  responsePortrait = Blank("rabbit_portrait_thinking", 256, 256) },
            } },
         };
         // Each note carries an id, a title, a price, an illustration and a text body.
         content.notes = new[] {
            new LunarNote { id = "note_regolith", title = "Лунный реголит", price = 12, illustration = Blank("note_regolith", 512, 320),
               text = "Луну покрывает реголит — мелкая пыль и обломки камней. Он копился миллиарды лет от ударов метеоритов." },
            new LunarNote { id = "note_far_side", title = "Обратная сторона Луны", price = 20, illustration = Blank("note_far_side", 512, 320),
               text = "Луна всегда повёрнута к Земле одной стороной. Обратную сторону впервые сфотографировала станция «Луна-3» в 1959 году." },
         };
         // These are plain strings, stored as an array on the content.
         content.facts = new[] {
            "Сила тяжести на Луне примерно в шесть раз меньше, чем на Земле.",
            "На Луне нет воздуха, поэтому там не слышно ни звука.",
            "От одного полнолуния до другого проходит около 29,5 суток.",
            "Луна каждый год отдаляется от Земли примерно на 3,8 сантиметра.",
            "Следы астронавтов на Луне могут сохраниться миллионы лет: там нет ветра.",
         };
         return content;
      }

      /// <summary>A world's ground brush, with the world's look (sky, landscape, map pad).</summary>
      static GroundSpriteTile Brush(string key, Color tint) {
         var art = Make<LunarWorldArt>("Art_" + key);
         art.sky = Blank("sky_" + key, 1920, 1080);
         art.landscape = Blank("landscape_" + key, 1920, 700);
         art.mapPad = Blank("map_pad_" + key, 128, 96);
         art.landscapeTint = tint;
         var brush = Make<GroundSpriteTile>("Ground_" + key);
         brush.sprite = Blank("ground_" + key, 100, 100);
         brush.appearance = art;
         return brush;
      }

      /// <summary>
      /// The levels are wrapped in a LevelCatalog asset. The params array lets a world take any
      /// number of levels, and key only makes the asset and sprite names unique.
      /// </summary>
      static WorldData World(string title, string key, GroundSpriteTile brush, params LevelData[] levels) {
         var catalog = Make<LevelCatalog>("Levels_" + key);
         catalog.levels = levels;
         var world = Make<WorldData>("World_" + key);
         world.title = title;
         world.levels = catalog;
         world.background = Blank("world_background_" + key, 1920, 1080);
         // Map terrain is a bare 512 by 256 texture, not a sprite like the other map art.
         world.mapTerrain = new Texture2D(512, 256) { name = "map_terrain_" + key };
         world.mapThumbnail = Blank("map_thumbnail_" + key, 256, 144);
         world.mapTint = brush.appearance.landscapeTint;
         return world;
      }

      /// <summary>
      /// There are five stage sprites, named for 0, 25, 50, 75 and 100, stored in that order.
      /// </summary>
      static ShipRepairSettings MakeShipRepair() {
         var ship = Make<ShipRepairSettings>("ShipRepairSettings");
         ship.shipStages = new[] { Blank("ship_stage_0", 512, 512), Blank("ship_stage_25", 512, 512), Blank("ship_stage_50", 512, 512),
            Blank("ship_stage_75", 512, 512), Blank("ship_stage_100", 512, 512) };
         ship.restoreActive = Blank("button_restore_active", 256, 96);
         ship.restoreDisabled = Blank("button_restore_disabled", 256, 96);
         return ship;
      }

      /// <summary>
      /// Each audio member gets its own silent clip named after its role. Music names start with
      /// "music_" and sound effects with "sfx_".
      /// </summary>
      static GameAudioSettings MakeAudio() {
         var audio = Make<GameAudioSettings>("GameAudioSettings");
         audio.mainMenu.clip = Clip("music_main_menu");
         audio.introduction.clip = Clip("music_introduction");
         audio.dreamSea.clip = Clip("music_dream_sea");
         audio.rainbowBay.clip = Clip("music_rainbow_bay");
         audio.winterLake.clip = Clip("music_winter_lake");
         audio.jump.clip = Clip("sfx_jump");
         audio.crystal.clip = Clip("sfx_crystal");
         audio.part.clip = Clip("sfx_part");
         audio.click.clip = Clip("sfx_click");
         audio.repair.clip = Clip("sfx_repair");
         audio.hurt.clip = Clip("sfx_hurt");
         audio.victory.clip = Clip("sfx_victory");
         return audio;
      }

      // ---- prefabs: made as assets, instantiated by LevelLayoutLoader ----

      static GameObject PickupPrefab(string name, PickupKind kind, string art, float radius) => Host.Asset(() => {
         var go = new GameObject(name);
         var collider = go.AddComponent<CircleCollider2D>();
         collider.isTrigger = true;
         collider.radius = radius;
         go.AddComponent<SpriteRenderer>().sprite = Blank(art);
         go.AddComponent<Pickup>().kind = kind;
         return go;
      });

      /// <summary>
      /// The portal trigger is 1 wide and 1.6 tall and is raised by 0.3, so it spans from 0.5 below
      /// to 1.1 above the object's origin.
      /// </summary>
      static GameObject PortalAsset() => Host.Asset(() => {
         var go = new GameObject("Portal");
         var collider = go.AddComponent<BoxCollider2D>();
         collider.isTrigger = true;
         collider.size = new Vector2(1f, 1.6f);
         collider.offset = new Vector2(0f, .3f);
         go.AddComponent<SpriteRenderer>().sprite = Blank("portal_frame", 120, 180);
         var energy = Build.Node("Energy", go.transform).AddComponent<SpriteRenderer>();
         energy.sprite = Blank("portal_energy", 100, 150);
         // The energy sprite starts hidden and is handed to PortalPresentation, which holds the
         // only reference to it.
         energy.enabled = false;
         go.AddComponent<LevelExit>();
         go.AddComponent<PortalPresentation>().energy = energy;
         return go;
      });

      /// <summary>
      /// The hazard is a 0.8 square trigger. Its spark child renderer is listed as the template's
      /// only indicator.
      /// </summary>
      static GameObject HazardAsset() => Host.Asset(() => {
         var go = new GameObject("Hazard");
         var collider = go.AddComponent<BoxCollider2D>();
         collider.isTrigger = true;
         collider.size = new Vector2(.8f, .8f);
         go.AddComponent<SpriteRenderer>().sprite = Blank("hazard_power_box", 80, 80);
         var spark = Build.Node("Spark", go.transform).AddComponent<SpriteRenderer>();
         spark.sprite = Blank("hazard_spark", 32, 32);
         go.AddComponent<Hazard>();
         var template = go.AddComponent<MoonHazardTemplate>();
         template.kind = MoonHazardKind.PowerBox;
         template.indicators = new[] { spark };
         return go;
      });

      /// <summary>
      /// The root is sized to the host's screen and set to an overlay canvas. The bubble is 320 by
      /// 90, holds a 26-point text in the shared font, and starts inactive.
      /// </summary>
      static GameObject SpeechCanvas() => Host.Asset(() => {
         var root = new GameObject("RabbitSpeechCanvas");
         root.AddComponent<RectTransform>().sizeDelta = new Vector2(Host.ScreenWidth, Host.ScreenHeight);
         root.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
         var bubble = Build.Node("RabbitSpeechBubble", root.transform);
         bubble.AddComponent<RectTransform>().sizeDelta = new Vector2(320, 90);
         bubble.AddComponent<Image>().sprite = Blank("speech_bubble", 96, 96);
         var label = Build.Node("Text", bubble.transform);
         label.AddComponent<RectTransform>();
         var text = label.AddComponent<Text>();
         text.font = font;
         text.fontSize = 26;
         text.color = new Color(.16f, .18f, .3f);
         bubble.SetActive(false);
         return root;
      });

      // ---- placeholder art ----

      static T Make<T>(string name) where T : ScriptableObject {
         T asset = ScriptableObject.CreateInstance<T>();
         asset.name = name;
         return asset;
      }

      /// <summary>A named blank placeholder sprite (the scene builders use it too).</summary>
      public static Sprite Blank(string name, int width = 64, int height = 64) {
         // The sprite uses a centre pivot and 100 pixels per unit, so a 100 by 100 ground sprite
         // covers exactly one tile, while the default 64 by 64 covers 0.64 units.
         var sprite = Sprite.Create(new Texture2D(width, height) { name = name }, new Rect(0, 0, width, height), new Vector2(.5f, .5f), 100);
         sprite.name = name;
         return sprite;
      }

      /// <summary>
      /// This makes a mono, non-streamed clip of 4410 samples at 44100 Hz, which lasts 0.1 seconds.
      /// </summary>
      static AudioClip Clip(string name) => AudioClip.Create(name, 4410, 1, 44100, false);
   }
}
