/*
 * Runs the main menu scene. It switches between the home screen, the world map, the notes list,
 * the note reader and the settings window, and wires every button once in Start. Start picks the
 * last visited world, or the world named by a pending navigation request, then opens either the
 * map or home. The selected world and level are shared state that Catalog, RefreshWorld,
 * SetLevelPanel, Play and the map focus helpers all read. A coroutine fades an overlay to switch
 * worlds and blocks new switches until it ends. Crystal, part and star counts refresh whenever
 * ShipRepairProgress.Changed fires while the component is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>
    /// Основной сценарий главного меню: космодром, карта миров, начать уровень.
    /// </summary>
    public sealed class LunarMenu : MonoBehaviour
    {
        public LunarContent content;
        public Canvas canvas;
        public GameObject home;
        public GameObject world;
        public GameObject notes;
        public GameObject reader;
        public GameObject settings;
        public Text homeProgress;
        public Text wallet;
        public Text worldTitle;
        public Text levelInfo;
        public Text noteProgress;
        public Text noteTitle;
        public Text noteText;
        public Text settingsSound;
        public Text settingsMusic;
        public Image collectionBar;
        public Image homeCollectionBar;
        public Image portrait;
        public Image noteIllustration;
        public Button journey;
        public Button journal;
        public Button introButton;
        public Button settingsButton;
        public Button play;
        public Button readerAction;
        public Button back;
        public Button notesBack;
        public Button readerClose;
        public Button settingsClose;
        public Button sound;
        public Button music;
        /// <summary>
        /// Each world button selects the world at its own zero-based index.
        /// </summary>
        public Button[] worldButtons = new Button[3];
        /// <summary>
        /// Level button i selects level number i + 1, so level numbers start at 1.
        /// </summary>
        public Button[] levelButtons = new Button[10];
        /// <summary>
        /// Button i opens content.notes[i], so content.notes needs at least as many entries as
        /// there are note buttons.
        /// </summary>
        public Button[] noteButtons = new Button[0];
        public Text[] levelStars = new Text[0];
        public Text[] worldLabels = new Text[0];
        public GameObject[] regionSelectionMarks = new GameObject[0];
        /// <summary>
        /// Entry r shows how many distinct levels have a star value of exactly r + 1. Only the
        /// first three entries are written.
        /// </summary>
        public Text[] starTotals = new Text[3];
        public LunarDialogue dialogue;
        public LunarStars stars;
        public GameObject levelPanel;
        public GameObject worldsPanel;
        public Button worldTitleButton;
        public Button worldsClose;
        public Button levelClose;
        public Button previousLevels;
        public Button nextLevels;
        public Text scrollHint;
        public Text levelTitle;
        public Text levelStatus;
        public Text worldProgress;
        public Text worldStars;
        public Text goalLabel;
        public Image worldBackground;
        public MapPan path;
        public CanvasGroup worldTransition;
        public GameObject navigation;
        public Text totalParts;
        public Text requiredParts;
        public StarBadgeGraphic[] nodeStars = new StarBadgeGraphic[0];
        public Button worldSettingsButton;
        public LevelCardView levelCard;
        public WorldMapView mapView;
        public LevelDrawer levelDrawer;
        public HomeMenuView homeView;

        /// <summary>
        /// True while ChangeWorld runs. SelectWorld ignores clicks until it is cleared.
        /// </summary>
        private bool changingWorld;
        private int selectedWorld;
        /// <summary>
        /// One-based level number. The map helpers subtract 1 to get a node index.
        /// </summary>
        private int selectedLevel = 1;
        /// <summary>
        /// Set by OpenNote and read by the reader's buy button.
        /// </summary>
        private LunarNote currentNote;
        /// <summary>
        /// Null when content or its worlds array is missing, the index is out of range, or the
        /// world entry is missing (Unity's implicit bool check). Callers test it before use.
        /// </summary>
        private LevelCatalog Catalog => content == null || content.worlds == null || selectedWorld >= content.worlds.Length
            || !content.worlds[selectedWorld] ? null : content.worlds[selectedWorld].levels;

        /// <summary>
        /// Loading here, when the inspector leaves content empty, lets Start and the event handlers
        /// find it.
        /// </summary>
        private void Awake() { if (content == null) content = LunarContent.Load(); }
        /// <summary>
        /// Paired with the unsubscribe in OnDisable, so a disabled menu gets no wallet updates.
        /// </summary>
        private void OnEnable() { ShipRepairProgress.Changed += RefreshWallet; }
        private void OnDisable() { ShipRepairProgress.Changed -= RefreshWallet; }

        private void Start()
        {
            // Start returns before any button is bound, so the menu stays inert without content.
            if (content == null) { Debug.LogError("Не найден Resources/LunarContent.asset"); return; }
            // Must run before Bind, so listeners go onto the buttons found in the hierarchy.
            ResolveHomeButtons();
            // Fills the sound and music slots before they are bound below.
            PrepareSettingsButtons();
            GameNavigation.EnterMenu();
            // The last visited world is the default. A pending request overrides it by reference
            // match on the level catalog, and the last matching index wins.
            selectedWorld = WorldMapProgress.LastWorld(content);
            LevelCatalog requestedWorld = GameNavigation.TakeWorldRequest();
            if (requestedWorld != null)
                for (int i = 0; i < content.worlds.Length; i++)
                    if (content.worlds[i] != null && content.worlds[i].levels == requestedWorld) selectedWorld = i;

            // With a homeView present, the selection is reset to the last visited world before the
            // map opens. Otherwise the current selection is kept.
            Bind(journey, () => { if (homeView != null) selectedWorld = WorldMapProgress.LastWorld(content); ShowWorld(); }, "В путь", true);
            Bind(back, ShowHome, "Назад к главному меню");
            Bind(introButton, () => { if (dialogue != null) dialogue.Open(content, null); }, "Посмотреть вступление", true);
            Bind(settingsButton, OpenSettings, "Настройки", true);
            Bind(worldSettingsButton, OpenSettings, "Настройки на карте миров");
            Bind(settingsClose, () => { if (settings != null) settings.SetActive(false); }, "Закрыть настройки");
            Bind(sound, () => { GameOptions.Sound = !GameOptions.Sound; RefreshSettings(); }, "Звук");
            Bind(music, () => { GameOptions.Music = !GameOptions.Music; RefreshSettings(); }, "Музыка");
            Bind(play, Play, "Начать уровень");
            for (int i = 0; i < worldButtons.Length; i++)
            {
                // Copies the loop variable so each lambda captures its own index rather than the
                // final value.
                int index = i;
                Bind(worldButtons[i], () => SelectWorld(index), "Мир " + index);
            }
            for (int i = 0; i < levelButtons.Length; i++)
            {
                int number = i + 1;
                Bind(levelButtons[i], () => SelectLevel(number), "Уровень " + number);
            }
            Bind(worldTitleButton, () => { if (worldsPanel != null) worldsPanel.SetActive(true); }, "Список миров");
            Bind(worldsClose, () => { if (worldsPanel != null) worldsPanel.SetActive(false); }, "Закрыть список миров");
            Bind(levelClose, () => SetLevelPanel(false), "Закрыть карточку уровня");
            // Sets how far the map scrolls per click: +600 for the previous levels button, -600
            // for the next levels button.
            Bind(previousLevels, () => { if (path != null) path.MoveBy(600f); }, "Предыдущие уровни");
            Bind(nextLevels, () => { if (path != null) path.MoveBy(-600f); }, "Следующие уровни");
            Bind(journal, ShowNotes, "Записи");
            for (int i = 0; i < noteButtons.Length; i++)
            {
                int index = i;
                // The note is looked up by index when the button is clicked.
                Bind(noteButtons[i], () => OpenNote(content.notes[index]), "Запись " + index);
            }
            // After a successful purchase the list is rebuilt to update counts and the wallet. The
            // note is reopened either way, so the reader shows the text or the price state.
            Bind(readerAction, () => { if (LunarProgress.Buy(currentNote)) ShowNotes(); OpenNote(currentNote); }, "Открыть запись");
            Bind(readerClose, () => { if (reader != null) reader.SetActive(false); }, "Закрыть запись");
            Bind(notesBack, ShowHome, "Назад из записей");
            // The overlay starts transparent and lets clicks through, so the map takes input until
            // a world change begins.
            if (worldTransition != null) { worldTransition.alpha = 0f; worldTransition.blocksRaycasts = false; }
            // A click on empty map background closes the level card.
            if (path != null) path.backgroundClicked.AddListener(() => CloseLevelPanel());
            if (requestedWorld != null) ShowWorld();
            else ShowHome();
        }

        private void ResolveHomeButtons()
        {
            // Without a home object, the inspector-assigned buttons are kept.
            if (home == null) return;
            journey = FindHomeButton("MenuButtons/Journey", journey);
            introButton = FindHomeButton("MenuButtons/Introduction", introButton);
            settingsButton = FindHomeButton("MenuButtons/Settings", settingsButton);
        }

        /// <summary>
        /// Looks up a child by relative path under home and returns its Button. If the child or
        /// component is absent, it returns the inspector value.
        /// </summary>
        private Button FindHomeButton(string childPath, Button fallback)
        {
            Transform t = home.transform.Find(childPath);
            Button found = t != null ? t.GetComponent<Button>() : null;
            return found != null ? found : fallback;
        }

        private void Bind(Button button, UnityEngine.Events.UnityAction action, string label, bool required = false)
        {
            // A missing button is skipped. Only buttons marked required log an error.
            if (button == null) { if (required) Debug.LogError("LunarMenu: не назначена кнопка «" + label + "». Проверьте Home/MenuButtons.", this); return; }
            // Gives the button a click event if it has none, so AddListener always has a target.
            if (button.onClick == null) button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(action);
        }

        /// <summary>
        /// Two passes fill only empty slots, so inspector references win. The first pass uses
        /// MoonToggleVisual components, including inactive ones: the music flag picks the music
        /// slot, and anything else fills the sound slot. The second pass falls back to the object
        /// names.
        /// </summary>
        private void PrepareSettingsButtons()
        {
            if (settings != null)
            {
                foreach (MoonToggleVisual visual in settings.GetComponentsInChildren<MoonToggleVisual>(true))
                {
                    Button b = visual.GetComponent<Button>();
                    if (b != null)
                    {
                        if (visual.music) { if (music == null) music = b; }
                        else if (sound == null) sound = b;
                    }
                }
                foreach (Button b in settings.GetComponentsInChildren<Button>(true))
                {
                    if (sound == null && b.name == "SpeakerToggle") sound = b;
                    if (music == null && b.name == "MusicToggle") music = b;
                }
            }
            // Every Button in the scene, including inactive ones, gets a click event if it has
            // none.
            foreach (GameObject root in gameObject.scene.GetRootGameObjects())
            {
                foreach (Button b in root.GetComponentsInChildren<Button>(true))
                    if (b.onClick == null) b.onClick = new Button.ButtonClickedEvent();
            }
            if (sound == null || music == null)
                Debug.LogError("LunarMenu: в окне настроек не найдены кнопки " + (sound == null ? "SpeakerToggle " : "") + (music == null ? "MusicToggle" : "") + ". Проверьте компоненты Button и ссылки Sound/Music.", this);
        }

        private void OpenSettings()
        {
            if (settings != null) { settings.SetActive(true); RefreshSettings(); }
        }

        private void RefreshSettings()
        {
            if (settingsSound != null) settingsSound.text = "Звук: " + (GameOptions.Sound ? "вкл" : "выкл");
            if (settingsMusic != null) settingsMusic.text = "Музыка: " + (GameOptions.Music ? "вкл" : "выкл");
        }

        private void LateUpdate()
        {
            // Checked every frame. Navigation shows on the world map, or on home when a homeView
            // exists, and hides while a dialogue is open.
            if (navigation != null)
                navigation.SetActive(((world != null && world.activeSelf) || (homeView != null && home != null && home.activeSelf)) && (dialogue == null || !dialogue.IsOpen));
            if (homeView != null) homeView.RefreshNavigation();
        }

        private void RefreshWallet()
        {
            // Reads the stored profile on each refresh.
            if (wallet != null) wallet.text = "Кристаллы: " + PlayerProfileStore.Read().crystals;
            if (totalParts != null) totalParts.text = ShipRepairProgress.Parts.ToString();
            if (content == null) return;
            int[] starCounts = new int[3];
            // A levelId seen in more than one world is counted once, because Add returns false for
            // a repeat.
            HashSet<string> counted = new HashSet<string>();
            foreach (WorldData worldData in content.worlds)
            {
                if (worldData == null || worldData.levels == null || worldData.levels.levels == null) continue;
                foreach (LevelData level in worldData.levels.levels)
                {
                    if (level == null || !counted.Add(level.levelId)) continue;
                    int collected = GameSaveStore.StarFlags(level.levelId);
                    // The value must equal rank + 1 exactly: a value of 2 adds to starCounts[1]. A
                    // 0 or anything above 3 is counted nowhere.
                    for (int rank = 0; rank < 3; rank++) if (collected == rank + 1) starCounts[rank]++;
                }
            }
            // Bounded by both the array length and 3, so a shorter or longer array cannot go out
            // of range.
            for (int rank = 0; rank < starTotals.Length && rank < 3; rank++) if (starTotals[rank] != null) starTotals[rank].text = starCounts[rank].ToString();
        }

        public void ShowHome()
        {
            GameAudio.Theme(MusicTheme.MainMenu);
            home.SetActive(true);
            if (world != null) world.SetActive(false); if (notes != null) notes.SetActive(false); if (reader != null) reader.SetActive(false);
            // When a drawer exists it replaces levelPanel, so only one of them is closed.
            if (levelDrawer != null) levelDrawer.CloseImmediately(); else if (levelPanel != null) levelPanel.SetActive(false);
            if (worldsPanel != null) worldsPanel.SetActive(false);
            RefreshWallet();
            if (homeView != null) homeView.Refresh();
        }

        public void ShowWorld()
        {
            // Closes the drawer instantly, with no animation, before the panels switch.
            if (levelDrawer != null) levelDrawer.CloseImmediately();
            home.SetActive(false); world.SetActive(true);
            if (notes != null) notes.SetActive(false);
            worldsPanel.SetActive(false); SetLevelPanel(false);
            // Starts the card at the world's current stop level, which FocusRabbit also uses.
            selectedLevel = WorldMapProgress.Stop(content.worlds[selectedWorld]);
            RefreshWorld();
            FocusRabbit();
            RefreshWallet();
        }

        /// <summary>
        /// Checks run in order: the running switch, then index bounds and a null entry, then
        /// closing the list. Picking the current world only closes the list.
        /// </summary>
        private void SelectWorld(int index)
        {
            if (changingWorld) return;
            if (index < 0 || index >= content.worlds.Length || content.worlds[index] == null) return;
            worldsPanel.SetActive(false);
            if (index == selectedWorld) return;
            StartCoroutine(ChangeWorld(index));
        }

        /// <summary>
        /// Each fade lasts 0.18 s of unscaled time, so it still runs when timeScale is 0. At 60 fps
        /// that is about 11 frames each way. The alpha is set exactly after each loop because the
        /// last frame can stop short of the end value.
        /// </summary>
        private System.Collections.IEnumerator ChangeWorld(int index)
        {
            changingWorld = true;
            if (worldTransition != null)
            {
                // Blocks clicks on the map while the overlay is visible.
                worldTransition.blocksRaycasts = true;
                for (float t = 0f; t < 0.18f; t += Time.unscaledDeltaTime)
                { worldTransition.alpha = Mathf.Clamp01(t / 0.18f); yield return null; }
                worldTransition.alpha = 1f;
            }
            // The world is swapped while the overlay is fully opaque.
            selectedWorld = index;
            selectedLevel = WorldMapProgress.Stop(content.worlds[index]);
            SetLevelPanel(false);
            RefreshWorld();
            FocusRabbit();
            if (worldTransition != null)
            {
                for (float t = 0f; t < 0.18f; t += Time.unscaledDeltaTime)
                { worldTransition.alpha = 1f - Mathf.Clamp01(t / 0.18f); yield return null; }
                worldTransition.alpha = 0f;
                worldTransition.blocksRaycasts = false;
            }
            changingWorld = false;
        }

        private void SelectLevel(int number)
        {
            // Opens the card before refreshing, so mapView.Show gets the open state.
            selectedLevel = number;
            SetLevelPanel(true);
            RefreshWorld();
            // Animates the map to node number - 1 and passes the panel width. This runs only when
            // mapView exists.
            if (mapView != null) path.Focus(WorldMapView.Position(content.worlds[selectedWorld], number - 1).x, true, path.panelWidth);
        }
        /// <summary>
        /// Jumps to the current stop node without animation. Without mapView, the map is reset
        /// instead.
        /// </summary>
        private void FocusRabbit() { if (mapView != null) path.Focus(WorldMapView.Position(content.worlds[selectedWorld], WorldMapProgress.Stop(content.worlds[selectedWorld]) - 1).x, false); else path.ResetPosition(); }
        public void CloseLevelPanel() { SetLevelPanel(false); }

        private void SetLevelPanel(bool visible)
        {
            // Passes true as the second argument when the application is not playing.
            if (levelDrawer != null) levelDrawer.SetOpen(visible, !Application.isPlaying);
            else { levelPanel.SetActive(visible); path.SetPanel(visible); }
            // The scroll hint is hidden on every panel change, open or closed.
            if (scrollHint != null) scrollHint.gameObject.SetActive(false);
            if (mapView != null && Catalog != null) mapView.Show(content, selectedWorld, selectedLevel, visible);
        }

        private void RefreshWorld()
        {
            // Without a catalog nothing updates, including the play button.
            if (!Catalog) return;
            // Area music only switches while the map is visible and no dialogue is open.
            if (world != null && world.activeSelf && (dialogue == null || !dialogue.IsOpen)) GameAudio.Area(selectedWorld);
            WorldData activeWorld = content.worlds[selectedWorld];
            worldTitle.text = activeWorld.LocalizedTitle + "  ▾";
            WorldMapProgress.Visit(activeWorld);
            for (int i = 0; i < worldButtons.Length; i++)
            {
                // A world is available when its index is within the array and the entry is
                // non-null. Buttons past the end are hidden.
                bool available = i < content.worlds.Length && content.worlds[i];
                worldButtons[i].gameObject.SetActive(available);
                if (available && i < worldLabels.Length && worldLabels[i] != null)
                    worldLabels[i].text = content.worlds[i].LocalizedTitle;
                if (available && worldButtons[i].targetGraphic)
                    worldButtons[i].targetGraphic.color = new Color(0.77f, 0.84f, 0.96f);
                // Hides the old Mark and Wash children and adds the frame graphic once. Only the
                // selected world's mark stays active.
                if (i < regionSelectionMarks.Length && regionSelectionMarks[i] != null)
                {
                    GameObject selection = regionSelectionMarks[i];
                    Transform oldMark = selection.transform.Find("Mark");
                    if (oldMark != null) oldMark.gameObject.SetActive(false);
                    Transform oldWash = selection.transform.Find("Wash");
                    if (oldWash != null) oldWash.gameObject.SetActive(false);
                    SoftButtonGraphic frame = selection.GetComponent<SoftButtonGraphic>();
                    if (frame == null) frame = selection.AddComponent<SoftButtonGraphic>();
                    frame.lilac = true; frame.actionStyle = true; frame.radius = 26f; frame.color = Color.white; frame.raycastTarget = false; selection.SetActive(i == selectedWorld);
                }
                // Labels on the selected world are dark, and those on other worlds are warm light.
                if (available)
                    foreach (Text label in worldButtons[i].GetComponentsInChildren<Text>(true))
                        label.color = (i == selectedWorld) ? new Color(0.055f, 0.13f, 0.24f) : new Color(1f, 0.9f, 0.72f);
            }
            // Shows GoldCount over the level count, for example "4/10".
            if (worldProgress != null) worldProgress.text = WorldMapView.GoldCount(Catalog) + "/" + Catalog.levels.Length;
            if (worldStars != null) worldStars.gameObject.SetActive(false);
            // The open state comes from the drawer if there is one, otherwise from levelPanel.
            if (mapView != null) mapView.Show(content, selectedWorld, selectedLevel, levelDrawer != null ? levelDrawer.IsOpen : levelPanel.activeSelf);
            LevelData level = Catalog.Get(selectedLevel);
            // If no level has this number, play is disabled and the card keeps its previous text.
            if (!level) { play.interactable = false; return; }
            // World index 1 with level 3 gives "Уровень 2–3".
            levelTitle.text = "Уровень " + (selectedWorld + 1) + "–" + selectedLevel;
            levelStatus.gameObject.SetActive(!Catalog.IsUnlocked(selectedLevel));
            // Locked is checked first, then completed, otherwise the level is new. The label is
            // only shown when the level is locked.
            levelStatus.text = !Catalog.IsUnlocked(selectedLevel) ? "Пройди предыдущий уровень" : Catalog.IsCompleted(selectedLevel) ? "Портал открыт" : "Новый маршрут";
            // Shows the full part count once the level is completed, else zero: "0/5" or "5/5".
            levelInfo.text = "Собрано деталей: " + (GameSaveStore.Completed(level.levelId) ? level.PartCount : 0) + "/" + level.PartCount;
            if (requiredParts != null) requiredParts.gameObject.SetActive(false);
            goalLabel.text = "Лучшее время: " + LevelCardView.FormatTime(LunarProgress.BestTime(level.levelId));
            if (levelCard != null) levelCard.Show(level);
            Text buttonText = play.GetComponentInChildren<Text>();
            if (buttonText != null) buttonText.text = Catalog.IsCompleted(selectedLevel) ? "Ещё раз" : "Играть";
            // Play is enabled only for unlocked levels. A completed level shows "Ещё раз" as the
            // button text.
            play.interactable = Catalog.IsUnlocked(selectedLevel);
        }

        private void Play()
        {
            // Unlock is checked again here, not just through interactable, before the scene
            // switch.
            if (!Catalog || !Catalog.IsUnlocked(selectedLevel)) return;
            GameNavigation.Play(Catalog.Get(selectedLevel), Catalog);
        }

        private void ShowNotes()
        {
            home.SetActive(false); world.SetActive(false); levelPanel.SetActive(false); worldsPanel.SetActive(false); notes.SetActive(true); RefreshWallet();
            int unlocked = 0;
            for (int i = 0; i < noteButtons.Length; i++)
            {
                LunarNote note = content.notes[i];
                // A null note hides its button and is left out of the unlocked count.
                if (note == null) { noteButtons[i].gameObject.SetActive(false); continue; }
                bool owned = LunarProgress.Owned(note.id);
                if (owned) unlocked++;
                noteButtons[i].GetComponentInChildren<Text>().text = note.title + "\n" + (owned ? "Читать" : note.price + " кристаллов");
            }
            // The total is the button count, including slots hidden for null notes.
            noteProgress.text = "Открыто " + unlocked + " из " + noteButtons.Length;
            // Guards zero buttons against division by zero. For example, 3 of 12 gives a fill of
            // 0.25.
            collectionBar.fillAmount = noteButtons.Length == 0 ? 0f : (float)unlocked / noteButtons.Length;
        }

        private void OpenNote(LunarNote n)
        {
            currentNote = n; reader.SetActive(true);
            // Ownership decides whether the text or a purchase prompt with the price is shown.
            bool owned = LunarProgress.Owned(n.id);
            noteTitle.text = n.title;
            noteText.text = owned ? n.text : "Открой запись, чтобы прочитать её.\n\nСтоимость: " + n.price + " лунных кристаллов.";
            // The illustration is shown only when a sprite exists. The height is at least 290,
            // otherwise preferred height + 25: a preferred height of 500 gives 525.
            noteIllustration.sprite = n.illustration; noteIllustration.enabled = n.illustration; float h = Mathf.Max(290f, noteText.preferredHeight + 25f);
            // The parent gets the same height so the text area grows with the text.
            noteText.rectTransform.sizeDelta = new Vector2(1020, h); ((RectTransform)noteText.transform.parent).sizeDelta = new Vector2(-20, h);
            // The buy button is hidden for owned notes. It is enabled only when the crystals cover
            // the price, and its label says which case applies.
            readerAction.gameObject.SetActive(!owned);
            readerAction.interactable = PlayerProfileStore.Read().crystals >= n.price;
            readerAction.GetComponentInChildren<Text>(true).text = readerAction.interactable ? "Открыть за " + n.price : "Не хватает кристаллов";
        }
    }
}
