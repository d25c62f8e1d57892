/*
 * Keeps player progress and runs one level attempt. GameSaveStore reads and writes either
 * PlayerPrefs under a "MissionMoon." prefix or, in test mode, in-memory dictionaries, and
 * BeginTest seeds that temporary profile from a GameTestSettings asset. GameSession builds a
 * RunState from the level's pickups and lets play advance only while no overlay, pause or scene
 * load is active. It routes pickups, damage, falls and exit attempts to that state, and on victory
 * writes progress before GameNavigation moves on. GameSettingsPanel flips GameOptions and marks
 * the session's settings overlay, so CanPlay stays false while its modal is shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using MissionMoon.Core;

namespace MissionMoon
{
    public static class GameSaveStore
    {
        /// <summary>
        /// Test-mode storage; keys are kept without the PlayerPrefs prefix and are discarded by
        /// ResetTest.
        /// </summary>
        private static readonly Dictionary<string, int> numbers = new Dictionary<string, int>();
        private static readonly Dictionary<string, string> strings
            = new Dictionary<string, string>();
        public static bool IsTest { get; private set; }

        public static int GetInt(string key, int fallback = 0)
        {
            return IsTest
                ? numbers.TryGetValue(key, out var value) ? value : fallback
                : PlayerPrefs.GetInt("MissionMoon." + key, fallback);
        }
        public static void SetInt(string key, int value)
        {
            if (IsTest) numbers[key] = value;
            else PlayerPrefs.SetInt("MissionMoon." + key, value);
        }
        public static string GetString(string key, string fallback = "")
        {
            return IsTest
                ? strings.TryGetValue(key, out var value) ? value : fallback
                : PlayerPrefs.GetString("MissionMoon." + key, fallback);
        }
        public static void SetString(string key, string value)
        {
            if (IsTest) strings[key] = value;
            else PlayerPrefs.SetString("MissionMoon." + key, value);
        }
        public static void Save() { if (!IsTest) PlayerPrefs.Save(); }

        /// <summary>
        /// Clamps the stored value into 0..3, so a stored 5 reads as 3 and -2 reads as 0.
        /// </summary>
        public static int StarFlags(string id) =>
            Math.Max(0, Math.Min(3, GetInt("Progress.CrystalStars.v1." + id)));
        public static bool Completed(string id)
        {
            // The fallback of -1 detects whether the completion key exists. When it doesn't, the
            // low three bits of the Progress.Stars key decide, so 4 counts as completed and 8 does
            // not.
            return GetInt("Progress.Completed." + id, -1) >= 0
                ? GetInt("Progress.Completed." + id) == 1
                : (GetInt("Progress.Stars." + id) & 0x7) != 0;
        }
        public static int BestCrystals(string id) =>
            Math.Max(0, GetInt("Progress.BestCrystals.v1." + id));
        /// <summary>
        /// Only ever raises stored results: with 2 stored and tier 3 the stars become 3, with 3
        /// stored and tier 1 they stay 3, and the crystal record keeps the larger count.
        /// </summary>
        public static void RecordVictory(string id, int tier, int crystals = 0)
        {
            SetInt("Progress.Completed." + id, 1);
            SetInt("Progress.CrystalStars.v1." + id, Math.Max(StarFlags(id),
                Math.Min(3, tier)));
            SetInt("Progress.BestCrystals.v1." + id,
                Math.Max(BestCrystals(id), crystals));
            Save();
        }

        public static void ResetTest()
        {
            // Leaving test mode sends later reads and writes back to PlayerPrefs and discards the
            // temporary values.
            IsTest = false; numbers.Clear(); strings.Clear();
        }
        public static void BeginTest(GameTestSettings settings)
        {
            // The profile is read while test mode is still off; every SetInt and SetString after
            // IsTest is set goes only to the dictionaries.
            ResetTest();
            var inventory = settings.keepProfile
                ? PlayerProfileStore.Read() : new PlayerInventory();
            IsTest = true;
            SetString("Language", string.IsNullOrEmpty(settings.language)
                ? "ru" : settings.language.ToLowerInvariant());
            inventory.crystals = Math.Max(0, settings.crystals);
            inventory.lastLevelId = "";
            inventory.lastRewardToken = "";
            // The per-level list applies only when simulation is off. Null items or levels are
            // skipped, stars are clamped to 0..3, any stars imply completion, and the last such
            // item in array order becomes lastLevelId.
            if (!settings.simulateThroughLevel && settings.progress is not null)
                foreach (var item in settings.progress)
                {
                    if (item is null || !item.level) continue;
                    var stars = Math.Max(0, Math.Min(3, item.stars));
                    SetInt("Progress.CrystalStars.v1." + item.level.levelId, stars);
                    SetInt("Progress.Completed." + item.level.levelId,
                        item.completed || stars > 0 ? 1 : 0);
                    if (item.completed || stars > 0)
                        inventory.lastLevelId = item.level.levelId;
                }
            // These are seed values; a successful simulation below overwrites the parts balance.
            SetInt("ShipRepair.Parts.v1", Math.Max(0, settings.shipParts));
            SetInt("ShipRepair.Stage.v1",
                ShipRepairRules.ClampStage(settings.shipRepairStage));
            // With simulation on but no level chosen, neither the list nor the simulation sets any
            // level progress.
            if (settings.simulateThroughLevel && settings.lastCompletedLevel)
            {
                var root = LunarContent.Load();
                var ordered = new List<LevelData>();
                var found = false;
                // Collects levels across worlds in catalog order, up to and including the chosen
                // one, and leaves both loops once it is found.
                if (root && root.worlds is not null)
                    foreach (var world in root.worlds)
                    {
                        if (!world || !world.levels || world.levels.levels is null)
                            continue;
                        foreach (var level in world.levels.levels)
                        {
                            if (!level) continue;
                            ordered.Add(level);
                            if (level == settings.lastCompletedLevel)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found) break;
                    }
                if (found)
                {
                    int parts = 0, crystals = 0;
                    // Each collected level counts as a top-tier win with all its crystals and
                    // parts.
                    foreach (var level in ordered)
                    {
                        RecordVictory(level.levelId, 3, level.CrystalCount);
                        ShipRepairProgress.AwardLevel(level.levelId, level.PartCount);
                        parts += level.PartCount;
                        crystals += level.CrystalCount;
                    }
                    var ship = ShipRepairSettings.Load();
                    var spent = 0;
                    // Spent parts are the costs of every stage below the current repair stage.
                    // With levels giving 4 and 6 parts, and stages 0 and 1 costing 3 and 5 at
                    // stage 2, the balance becomes 10 - 8 = 2. Without ship settings nothing is
                    // deducted.
                    if (ship)
                        for (var stage = 0; stage < ShipRepairProgress.Stage; stage++)
                            spent += ShipRepairRules.Cost(ship.stageCosts, stage);
                    SetInt("ShipRepair.Parts.v1", Math.Max(0, parts - spent));
                    // The simulated crystal total replaces the crystal count from the settings.
                    inventory.crystals = crystals;
                    inventory.lastLevelId = settings.lastCompletedLevel.levelId;
                    WorldMapProgress.RecordVictory(settings.lastCompletedLevel, true, root);
                }
                else Debug.LogWarning("Выбранный тестовый уровень отсутствует в каталогах областей.");
            }
            SetInt("ShipRepair.Imported.v1", 1);
            PlayerProfileStore.Save(inventory);
        }

        /// <summary>
        /// Clears test mode at each play start, so a temporary profile from an earlier session
        /// doesn't remain active.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetForPlay() => ResetTest();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void ConfigureForPlay()
        {
        }
    }

    /// <summary>
    /// The earlier execution order lets this Start create State before components with the default
    /// order run their Start.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "Kolobok", "Kolobok.Runtime",
        "PrototypeSession")]
    public sealed class GameSession : MonoBehaviour
    {
        public GameLevel level;
        public LunarRabbitMotor hero;
        public PlayerInputController input;
        public GameHud hud;
        public RunState State { get; private set; }
        public string NavigationError { get; private set; }
        /// <summary>
        /// Prefers the catalog the level was launched with; otherwise it uses the catalog on the
        /// level's LevelLayoutLoader, or null.
        /// </summary>
        public LevelCatalog Catalog
        {
            get
            {
                if (GameNavigation.CurrentCatalog) return GameNavigation.CurrentCatalog;
                var loader = level ? level.GetComponent<LevelLayoutLoader>() : null;
                return loader ? loader.catalog : null;
            }
        }
        public LevelData NextLevel
        {
            get
            {
                var catalog = Catalog;
                if (!catalog || catalog.levels is null || !level || !level.data)
                    return null;
                // Stops one short of the end, so the last level has no successor. In [A, B, C], B
                // yields C and C yields null; if a level repeats, the first match wins.
                for (var index = 0; index < catalog.levels.Length - 1; index++)
                    if (catalog.levels[index] == level.data)
                        return catalog.levels[index + 1];
                return null;
            }
        }
        public void PlayNextLevel()
        {
            if (State is null || State.Phase != RunPhase.Victory ||
                !NextLevel || GameNavigation.IsLoading) return;
            // Play throws when the level fails validation or its scene can't be loaded; the
            // message is logged and shown through NavigationError instead.
            NavigationError = "";
            try { GameNavigation.Play(NextLevel, Catalog); }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                NavigationError = GameText.T("hud.next_error",
                    "Не удалось открыть следующий уровень: {0}", exception.Message);
            }
        }
        public void ReturnToWorld()
        {
            if (State is null || State.Phase != RunPhase.Victory ||
                GameNavigation.IsLoading) return;
            GameNavigation.ReturnToWorld(WorldMapProgress.ReturnCatalog(Catalog));
        }
        public void ExitToWorld()
        {
            // Unlike ReturnToWorld, leaving is allowed in any phase, and the catalog is derived
            // from the current level.
            if (State is null || GameNavigation.IsLoading) return;
            if (input) input.Clear();
            GameNavigation.ReturnToWorld(WorldMapProgress.CatalogForLevel(
                level ? level.data : null, Catalog));
        }
        public bool DialogueOpen { get; private set; }
        public void SetDialogueOpen(bool value)
        {
            DialogueOpen = value;
            if (input) input.Clear();
        }
        public event Action AttemptRestarted;
        public bool SettingsOpen { get; private set; }
        public void SetSettingsOpen(bool value)
        {
            SettingsOpen = value;
            if (input) input.Clear();
        }
        public bool HelpOpen { get; private set; }
        public bool MapOpen { get; private set; }
        public bool MenuConfirmation { get; private set; }
        /// <summary>
        /// Play advances only in the Running phase, with no pause source, pending scene load,
        /// confirmation or overlay open.
        /// </summary>
        public bool CanPlay => State is not null && State.Phase == RunPhase.Running &&
            !manualPause && !focusPause && !appPause &&
            !GameNavigation.IsLoading && !MenuConfirmation && !HelpOpen && !MapOpen
            && !SettingsOpen && !DialogueOpen;
        /// <summary>
        /// True for manual, focus or app pause, a pending load, help or map. Confirmation, settings
        /// and dialogue don't count, so opening settings mid-run leaves this false.
        /// </summary>
        public bool IsPaused => State is not null &&
            State.Phase == RunPhase.Running && !CanPlay && !MenuConfirmation
            && !SettingsOpen && !DialogueOpen;
        public bool Invulnerable => protection > 0f;
        public IReadOnlyList<Pickup> Items => items;
        public bool IsReplay { get; private set; }
        /// <summary>
        /// On a replay the level's full part count is reported as delivered, since PrepareAttempt
        /// hides the parts then.
        /// </summary>
        public int DeliveredParts
        {
            get => IsReplay && level && level.data ? level.data.PartCount : 0;
        }
        private Pickup[] items;
        private bool manualPause;
        private bool focusPause;
        private bool appPause;
        /// <summary>
        /// Seconds of invulnerability left after a hit; it counts down only while CanPlay is true.
        /// </summary>
        private float protection;
        private float exitMessageCooldown;

        private void PrepareAttempt()
        {
            // A completed level is replayed without parts: crystals always reappear, but parts
            // appear only before the first clear. A replay's RunState therefore gets an empty part
            // list, while crystalTotal still counts every crystal.
            IsReplay = GameSaveStore.Completed(level.LevelId);
            int crystalTotal = 0;
            var parts = new List<string>();
            foreach (var item in items)
            {
                var exists = item.kind == PickupKind.Crystal || !IsReplay;
                item.gameObject.SetActive(exists);
                if (item.kind == PickupKind.Crystal) crystalTotal++;
                else if (exists) parts.Add(item.id);
            }
            State = new RunState(crystalTotal, parts,
                level.data ? level.data.EffectiveCrystalGoals
                    : CrystalGoals.ForTotal(crystalTotal));
        }

        private void Start()
        {
            // Missing references or level errors disable the component, which stops Update, and
            // show the message on the HUD if one is assigned.
            if (!level || !hero)
            {
                Debug.LogError("Лунный Заяц: у Session не назначен Level или Hero.");
                enabled = false;
                if (hud) hud.ShowError("Назначьте Level и Hero у объекта Session.");
                return;
            }
            var errors = level.ValidateLevel();
            if (errors.Count > 0)
            {
                Debug.LogError("Лунный Заяц: " + string.Join("\n", errors));
                enabled = false;
                if (hud) hud.ShowError(string.Join("\n", errors));
                return;
            }
            // Inactive pickups are included so every pickup is listed whatever its initial state;
            // PrepareAttempt then sets each one's visibility.
            items = level.objectsRoot.GetComponentsInChildren<Pickup>(true);
            PrepareAttempt();
            hero.Initialize(level.ReadGrid());
            StartRun();
            GameAudio.AreaForLevel(level.data);
            if (hud) hud.Bind(this);
        }

        private void Update()
        {
            // Timers freeze whenever CanPlay is false, so pauses and overlays also halt protection
            // and the message cooldown.
            if (!CanPlay) return;
            State.Tick(Time.deltaTime);
            protection = Mathf.Max(0f, protection - Time.deltaTime);
            exitMessageCooldown = Mathf.Max(0f, exitMessageCooldown - Time.deltaTime);
            if (State.Phase == RunPhase.Failed)
            {
                if (input) input.Clear();
                hero.SnapRender();
            }
        }
        /// <summary>
        /// Closes every overlay and clears the manual pause. Unlike ResetAttempt, it neither
        /// rebuilds State nor resets the timers.
        /// </summary>
        public void StartRun()
        {
            if (State is null) return;
            NavigationError = ""; MenuConfirmation = false; HelpOpen = false;
            MapOpen = false; SettingsOpen = false;
            State.Start();
            manualPause = false;
            if (input) input.Clear();
        }
        public void FreeRetry()
        {
            ResetAttempt();
        }
        private void ResetAttempt()
        {
            if (State is null) return;
            // A new token per attempt gives RewardVictory a distinct identifier for each run; the
            // field initializer covers the first run.
            walletRunToken = Guid.NewGuid().ToString("N");
            NavigationError = "";
            // PrepareAttempt replaces State, so Start runs on a fresh RunState, and
            // AttemptRestarted fires only after every flag is reset.
            PrepareAttempt();
            hero.Respawn(useCheckpoint: false);
            protection = 0f;
            exitMessageCooldown = 0f;
            manualPause = false;
            MenuConfirmation = false;
            HelpOpen = false;
            MapOpen = false;
            SettingsOpen = false;
            if (input) input.Clear();
            State.Start();
            AttemptRestarted?.Invoke();
        }

        public void RequestMenu()
        {
            // Ignored while a confirmation is already pending; ConfirmMenu acts only when this
            // flag is set.
            if (State is null || MenuConfirmation) return;
            HelpOpen = false; MapOpen = false; MenuConfirmation = true;
            if (input) input.Clear();
            hero.SnapRender();
        }
        public void CancelMenu() { MenuConfirmation = false; if (input) input.Clear(); }
        public void ConfirmMenu() { if (MenuConfirmation) ExitToWorld(); }
        public void ToggleHelp()
        {
            // Help and map are mutually exclusive, and neither opens while the menu confirmation
            // is pending.
            if (State is null || MenuConfirmation) return;
            MapOpen = false;
            HelpOpen = !HelpOpen;
            if (input) input.Clear();
            hero.SnapRender();
        }
        public void CloseHelp()
        {
            HelpOpen = false; MapOpen = false;
            if (input) input.Clear();
        }
        public void ToggleMap()
        {
            if (State is null || MenuConfirmation) return;
            HelpOpen = false;
            MapOpen = !MapOpen;
            if (input) input.Clear();
            hero.SnapRender();
        }
        public void CloseMap() { MapOpen = false; if (input) input.Clear(); }
        public void TogglePause()
        {
            // Closes the map first, then help, then the confirmation. Only with none of them open
            // and the run Running does the manual pause toggle, so with help open one call closes
            // help and leaves pause unchanged.
            if (MapOpen) CloseMap();
            else if (HelpOpen) CloseHelp();
            else if (MenuConfirmation) CancelMenu();
            else if (State is not null && State.Phase == RunPhase.Running)
            {
                manualPause = !manualPause;
                if (input) input.Clear();
            }
        }
        public void Resume()
        {
            manualPause = false;
            if (input) input.Clear();
        }

        public void Collect(Pickup item)
        {
            if (!CanPlay) return;
            // Pickups the state doesn't accept stay active and play no sound.
            var collected = item.kind == PickupKind.Crystal
                ? State.CollectCrystal(item.id) : State.CollectPart(item.id);
            if (collected && item.kind == PickupKind.Part)
            {
                // Each accepted part saves a checkpoint, which Fall later respawns at.
                hero.SaveCheckpoint();
                if (State.PartCount == State.RequiredCount)
                {
                    var gameplay = GetComponent<LunarGameplay>();
                    if (gameplay)
                        gameplay.Say("Здесь мы собрали все детали!", 5f);
                }
            }
            if (collected)
            {
                GameAudio.Cue(item.kind == PickupKind.Crystal ? "crystal" : "part");
                item.gameObject.SetActive(false);
            }
        }

        public bool Damage()
        {
            // Returns false without effect when play is blocked, during protection, or when the
            // state refuses the hit. A hit that fails the run clears protection; any other grants
            // the level's protection time.
            if (!CanPlay || protection > 0f || !State.Damage()) return false;
            GameAudio.Cue("hurt");
            hero.PlayDamageFeedback();
            if (State.Phase == RunPhase.Failed)
            {
                protection = 0f;
                if (input) input.Clear();
                hero.SnapRender();
            }
            else protection = level.rules.damageProtection;
            return true;
        }
        public void Fall()
        {
            if (!CanPlay) return;
            // Clearing protection first means protection can't absorb a fall. Only a fall that
            // doesn't fail the run respawns at the checkpoint and restarts protection.
            protection = 0f;
            if (!Damage()) return;
            if (State.Phase != RunPhase.Failed)
            {
                hero.Respawn(useCheckpoint: true);
                hero.PlayDamageFeedback();
                protection = level.rules.damageProtection;
            }
        }
        public void TryExit(LevelExit source = null)
        {
            if (!CanPlay) return;
            if (State.Finish())
            {
                GameAudio.Cue("win");
                // Read before RecordVictory marks the level completed; read afterwards it would
                // never be true.
                var firstVictory = !GameSaveStore.Completed(level.LevelId);
                LunarProgress.RecordTime(level.LevelId, State.Elapsed);
                GameSaveStore.RecordVictory(level.LevelId, State.StarTier,
                    State.CrystalCount);
                PlayerProfileStore.RewardVictory(walletRunToken, level.LevelId,
                    State.CrystalCount);
                ShipRepairProgress.AwardLevel(level.LevelId, State.PartCount);
                WorldMapProgress.RecordVictory(level.data, firstVictory);
                if (input) input.Clear();
            }
            else if (exitMessageCooldown <= 0f)
            {
                var gameplay = GetComponent<LunarGameplay>();
                // Picks the Russian plural form: a last digit of 1 gives the singular, 2 to 4 the
                // second form, and anything else or last two digits of 11 to 14 the third. So 21
                // takes the singular, 22 the second form, and 12 and 25 the third.
                var missing = State.RequiredCount - State.PartCount;
                var lastDigit = missing % 10;
                var lastTwoDigits = missing % 100;
                var word = lastTwoDigits >= 11 && lastTwoDigits <= 14 ? "деталей"
                    : lastDigit == 1 ? "деталь"
                    : lastDigit >= 2 && lastDigit <= 4 ? "детали" : "деталей";
                if (gameplay)
                    gameplay.Say("Осталось найти " + missing + " " + word + ".", 5f);
                // The cooldown counts down only in Update while CanPlay, so the message repeats at
                // most every 3.5 seconds of active play.
                exitMessageCooldown = 3.5f;
            }
        }
        /// <summary>
        /// Focus loss and application pause set separate flags that CanPlay checks, so either alone
        /// halts play.
        /// </summary>
        private void OnApplicationFocus(bool focus)
        {
            focusPause = !focus;
            if (!focus && input) input.Clear();
        }
        private void OnApplicationPause(bool paused)
        {
            appPause = paused;
            if (paused && input) input.Clear();
        }
        private void OnDisable() { if (input) input.Clear(); }

        /// <summary>
        /// Identifies the current attempt to RewardVictory; ResetAttempt replaces it.
        /// </summary>
        private string walletRunToken = Guid.NewGuid().ToString("N");
    }

    public sealed class GameSettingsPanel : MonoBehaviour
    {
        public GameObject modal;
        public UnityEngine.UI.Button open, close, sound, music;
        public UnityEngine.UI.Button previousLanguage, nextLanguage;
        public UnityEngine.UI.Text soundValue, musicValue;
        public UnityEngine.UI.Text languageValue;
        public GameSession session;

        /// <summary>
        /// bound makes Bind add its listeners only once; shownFrame records the frame Show ran, so
        /// an Escape press in that same frame doesn't close the modal at once.
        /// </summary>
        private bool bound; private int shownFrame = -1;

        private void OnEnable()
        {
            GameOptions.Changed += Refresh;
            GameText.LanguageChanged += Refresh;
        }
        /// <summary>
        /// Disabling the panel also releases the session's settings flag, which would otherwise
        /// keep CanPlay false.
        /// </summary>
        private void OnDisable()
        {
            GameOptions.Changed -= Refresh;
            GameText.LanguageChanged -= Refresh;
            if (session) session.SetSettingsOpen(false);
        }
        private void Start() => Bind();

        private void Update()
        {
            if (modal && modal.activeSelf &&
                Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame && Time.frameCount != shownFrame)
                Hide();
        }

        public void Bind()
        {
            if (bound) return;
            // When no session is assigned, it is taken from a GameHud on the same object.
            if (!session)
            {
                var hud = GetComponent<GameHud>();
                if (hud) session = hud.session;
            }
            bound = true;
            open.onClick.AddListener(Show);
            close.onClick.AddListener(Hide);
            sound.onClick.AddListener(() => GameOptions.Sound = !GameOptions.Sound);
            music.onClick.AddListener(() => GameOptions.Music = !GameOptions.Music);
            // Выбор языка скрыт в интерфейсе.
            if (previousLanguage) previousLanguage.onClick.AddListener(() => MoveLanguage(-1));
            if (nextLanguage) nextLanguage.onClick.AddListener(() => MoveLanguage(1));
            if (previousLanguage) previousLanguage.gameObject.SetActive(false);
            if (nextLanguage) nextLanguage.gameObject.SetActive(false);
            if (languageValue) languageValue.gameObject.SetActive(false);
            // The modal starts hidden, and the labels are filled once without waiting for an
            // event.
            modal.SetActive(false);
            Refresh();
        }
        public void Show()
        {
            // Help, map and the menu confirmation are closed first, so settings is the only open
            // overlay.
            if (session)
            {
                session.CloseHelp();
                session.CloseMap();
                session.CancelMenu();
                session.SetSettingsOpen(true);
            }
            modal.SetActive(true); shownFrame = Time.frameCount;
            Refresh();
        }
        public void Hide()
        {
            modal.SetActive(false);
            if (session) session.SetSettingsOpen(false);
        }
        public void MoveLanguage(int delta)
        {
            var languages = GameText.AvailableLanguages;
            // An unknown current language counts as index 0, and the index wraps around: with
            // three languages, index 0 and delta -1 give (0 - 1 + 3) % 3 = 2.
            var index = Array.IndexOf(languages, GameText.Language);
            if (index < 0) index = 0;
            GameText.SetLanguage(languages[
                (index + delta % languages.Length + languages.Length) % languages.Length]);
        }
        public void Refresh()
        {
            if (soundValue) soundValue.text = GameText.T(GameOptions.Sound ? "settings.on" : "settings.off", GameOptions.Sound ? "Вкл" : "Выкл");
            if (musicValue) musicValue.text = GameText.T(GameOptions.Music ? "settings.on" : "settings.off", GameOptions.Music ? "Вкл" : "Выкл");
            if (languageValue) languageValue.text = GameText.LanguageName(GameText.Language);
        }
    }


    /// <summary>
    /// One level's progress for BeginTest to seed when simulation is off; stars are clamped to 0..3
    /// there as well.
    /// </summary>
    [Serializable]
    public sealed class TestLevelProgress
    {
        public LevelData level;
        public bool completed;
        [Range(0, 3)] public int stars = 1;
    }

    /// <summary>
    /// Input for GameSaveStore.BeginTest. When simulation finds the chosen level, the crystals
    /// value and the seeded parts balance are replaced by totals derived from the completed levels.
    /// </summary>
    public sealed class GameTestSettings : ScriptableObject
    {
        [Tooltip("Только Unity Editor. Каждый Play начинает новый временный профиль.")]
        public bool enabledInEditor = false;
        [Range(0, ShipRepairRules.Stages)] public int shipRepairStage;
        [Tooltip("Считать все уровни до выбранного включительно пройденными на золото.")]
        public bool simulateThroughLevel;
        public LevelData lastCompletedLevel;
        [Min(0)] public int crystals = 500;
        public bool keepProfile = true;
        [Header("Тест восстановления корабля — только временное сохранение")]
        [Min(0)] public int shipParts = 100;
        public string language = "ru";
        public TestLevelProgress[] progress = new TestLevelProgress[0];
    }
}
