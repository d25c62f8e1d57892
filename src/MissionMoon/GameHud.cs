/*
 * Shows the current run of a GameSession and forwards button presses back to it, keeping no game
 * state of its own. Bind must run before anything is drawn; until then Update returns immediately.
 * Each frame Update rewrites the counters and the heart and part icons, then calls RefreshOverlay,
 * which rebuilds the modal card only when a compound key of session flags changes. Primary and
 * Secondary send the two modal buttons to different session actions depending on which window is
 * open, then force a redraw. Once ShowError runs, nothing in this class clears the error flag, so
 * the error card stays in place.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using MissionMoon.Core;

namespace MissionMoon
{
    /// <summary>UI только показывает RunState и передаёт команды в GameSession.</summary>
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "Kolobok", "Kolobok.Runtime", "PrototypeHud")]
    public sealed class GameHud : MonoBehaviour
    {
        public GameSession session;
        public Text hearts, crystals, timer, parts, message;
        public GameObject overlay, controls;
        public GameObject messagePanel;
        public Text title, body, primaryLabel, secondaryLabel;
        public Button primary, secondary, pause, help;
        public GameObject victoryActions;
        public VictoryPresentation victory;
        public Button nextLevel, worldMap, replay;
        /// <summary>
        /// FormerlySerializedAs keeps button references that were saved under the field name
        /// "restart".
        /// </summary>
        [FormerlySerializedAs("restart")] public Button menu;
        /// <summary>
        /// Slots are filled in the order of the session's Part pickups. Any slot beyond the number
        /// of parts is hidden every frame.
        /// </summary>
        public Image[] partIcons;
        /// <summary>
        /// Icon i shows heartFull while i is below the current heart count. With 2 hearts, icons 0
        /// and 1 are full and the rest are empty.
        /// </summary>
        public Image[] heartIcons;
        public Sprite heartFull, heartEmpty;
        public RectTransform modalCard;
        public GameObject helpContent;
        public Button modalClose;

        public ModalPadding modalPadding;
        /// <summary>
        /// When both graphics of a pair are assigned, the button always draws with the second one
        /// and the first is disabled. Only the lilac flag of the second graphic changes with the
        /// exit dialog.
        /// </summary>
        public Graphic primaryNormalSurface, primaryExitSurface;
        public Graphic secondaryNormalSurface, secondaryExitSurface;

        /// <summary>
        /// RefreshOverlay picks one padding set per window: help first, then exit confirmation,
        /// victory, defeat, and pause as the fallback. ShowError uses errorPadding.
        /// </summary>
        [Header("Отступы отдельных окон — с каждой стороны")]
        [InspectorName("Пауза")]
        public ModalPaddingValues pausePadding = new ModalPaddingValues();
        [InspectorName("Помощь")]
        public ModalPaddingValues helpPadding = new ModalPaddingValues();
        [InspectorName("Выход к карте")]
        public ModalPaddingValues exitPadding = new ModalPaddingValues();
        [InspectorName("Поражение")]
        public ModalPaddingValues defeatPadding = new ModalPaddingValues();
        [InspectorName("Уровень пройден")]
        public ModalPaddingValues victoryPadding = new ModalPaddingValues();
        [InspectorName("Ошибка уровня")]
        public ModalPaddingValues errorPadding = new ModalPaddingValues();

        /// <summary>
        /// bound holds Update back until Bind has run. error, once set by ShowError, stops Update
        /// and RefreshOverlay from overwriting the error card.
        /// </summary>
        private bool bound, error;
        /// <summary>
        /// Key built by the last full RefreshOverlay pass; an equal key means the modal card
        /// already matches the session.
        /// </summary>
        private string lastOverlayKey;

        /// <summary>
        /// primary, secondary, menu and body must be assigned, while the other buttons are
        /// optional. Each call adds listeners without removing earlier ones.
        /// </summary>
        public void Bind(GameSession owner)
        {
            session = owner; bound = true;
            primary.onClick.AddListener(Primary);
            secondary.onClick.AddListener(Secondary);
            if (pause) pause.onClick.AddListener(session.TogglePause);
            menu.onClick.AddListener(session.RequestMenu);
            if (help) help.onClick.AddListener(session.ToggleHelp);
            if (nextLevel) nextLevel.onClick.AddListener(session.PlayNextLevel);
            if (worldMap) worldMap.onClick.AddListener(session.ReturnToWorld);
            if (replay) replay.onClick.AddListener(session.FreeRetry);
            BindTouchInput();
            LevelMapHud map = GetComponent<LevelMapHud>();
            // A LevelMapHud on the same object is initialised with the font of the body text.
            if (map) map.Initialize(session, body.font);
            // Forces the modal to match the session right after binding.
            RefreshOverlay(true);
        }

        public void ShowError(string text)
        {
            // The layout is restored before the error padding is configured, the same order
            // RefreshOverlay uses.
            if (modalPadding) modalPadding.RestoreLayout();
            error = true;
            overlay.SetActive(true);
            if (helpContent) helpContent.SetActive(false);
            body.gameObject.SetActive(true);
            if (modalClose) modalClose.gameObject.SetActive(false);
            title.text = GameText.T("hud.level_error", "Проверьте уровень"); body.text = text;
            // Both modal buttons and the touch controls are hidden, so the error card offers no
            // action.
            primary.gameObject.SetActive(false); secondary.gameObject.SetActive(false); if (controls) controls.SetActive(false);
            if (victoryActions) victoryActions.SetActive(false);
            if (modalPadding) modalPadding.Configure(errorPadding);
        }

        void Update()
        {
            if (!bound || error || session.State == null) return;
            RunState state = session.State;
            // Filled hearts followed by empty ones; 2 hearts with MaxHearts 3 gives "♥♥♡". Hearts
            // must stay between 0 and MaxHearts, or the string constructor receives a negative
            // count.
            if (hearts) hearts.text = new string('♥', state.Hearts) + new string('♡', RunState.MaxHearts - state.Hearts);
            if (heartIcons != null)
                for (int i = 0; i < heartIcons.Length; i++)
                    if (heartIcons[i]) heartIcons[i].sprite = i < state.Hearts ? heartFull : heartEmpty;
            crystals.text = state.CrystalCount + " / " + state.TotalCrystals;
            // Parts the session has already delivered are added to both sides. With 1 delivered, 2
            // collected and 3 required, this shows "3 / 4".
            parts.text = (state.PartCount + session.DeliveredParts) + " / " + (state.RequiredCount + session.DeliveredParts);
            // Elapsed is truncated to whole seconds, so 125.7 becomes "02:05". Minutes are not
            // capped, so 6000 seconds shows "100:00".
            int s = (int)state.Elapsed; timer.text = (s / 60).ToString("00") + ":" + (s % 60).ToString("00");
            timer.color = new Color(0.98f, 0.94f, 0.84f); if (messagePanel) messagePanel.SetActive(false);
            int iconIndex = 0;
            // iconIndex keeps counting past the icon array, so parts beyond the last slot get no
            // icon.
            foreach (Pickup item in session.Items)
                if (item.kind == PickupKind.Part)
                {
                    if (iconIndex < partIcons.Length && partIcons[iconIndex])
                    {
                        // Иконки берутся из самих спрайтов деталей.
                        Image icon = partIcons[iconIndex]; icon.gameObject.SetActive(true);
                        var source = item.GetComponent<SpriteRenderer>();
                        if (source) icon.sprite = source.sprite;
                        // Collected parts are drawn fully opaque and uncollected ones at 30%
                        // alpha.
                        icon.color = new Color(1, 1, 1, state.HasPart(item.id) ? 1f : 0.3f);
                    }
                    iconIndex++;
                }
            // Hides the slots left over after the last part.
            for (; iconIndex < partIcons.Length; iconIndex++) if (partIcons[iconIndex]) partIcons[iconIndex].gameObject.SetActive(false);
            // Touch controls appear only on mobile platforms and only while the session allows
            // play.
            if (controls) controls.SetActive(session.CanPlay && ShowTouchControls);
            // Pause works only during play and only outside the exit confirmation.
            if (pause) pause.interactable = state.Phase == RunPhase.Playing && !session.MenuConfirmation;
            menu.interactable = !session.MenuConfirmation;
            RefreshOverlay(false);
        }

        /// <summary>
        /// With force false, the card is rebuilt only when the state key differs from the last one.
        /// Primary, Secondary and Bind pass true to redraw immediately.
        /// </summary>
        private void RefreshOverlay(bool force)
        {
            RunState state = session.State;
            // The language is part of the key so that switching languages rebuilds every text.
            string key = state.Phase + ":" + session.IsPaused + ":" + session.DialogueOpen + ":" + session.MapOpen + ":" + session.HelpOpen + ":" + session.MenuConfirmation + ":" + session.NavigationError + ":" + GameText.Language + ":" + session.SettingsOpen;
            // These three updates run before the key check. The victory view and the next-level
            // button therefore follow NextLevel and GameNavigation.IsLoading even when the key has
            // not changed.
            if (victory) { victory.Show(session, state.Phase == RunPhase.Victory && !session.HelpOpen && !session.MapOpen && !session.MenuConfirmation); }
            if (victoryActions) { victoryActions.SetActive(state.Phase == RunPhase.Victory && !session.HelpOpen && !session.MapOpen && !session.MenuConfirmation); }
            if (nextLevel) { nextLevel.gameObject.SetActive(session.NextLevel != null); nextLevel.interactable = !GameNavigation.IsLoading; }
            if (!force && key == lastOverlayKey) return;
            lastOverlayKey = key;
            if (modalPadding) modalPadding.RestoreLayout();
            // В окне выхода к карте кнопки меняются местами.
            RectTransform primaryRect = (RectTransform)primary.transform;
            RectTransform secondaryRect = (RectTransform)secondary.transform;
            // Both buttons use the larger absolute x to stay symmetric. With primary at -200 and
            // secondary at 180, primary moves to 200 in the exit dialog and to -200 otherwise.
            float offset = Mathf.Max(Mathf.Abs(primaryRect.anchoredPosition.x), Mathf.Abs(secondaryRect.anchoredPosition.x));
            primaryRect.anchoredPosition = new Vector2(session.MenuConfirmation ? offset : -offset, primaryRect.anchoredPosition.y);
            secondaryRect.anchoredPosition = new Vector2(session.MenuConfirmation ? -offset : offset, secondaryRect.anchoredPosition.y);
            // The map action gets the lilac surface: primary during the exit confirmation, where
            // it reads "to map", and secondary otherwise.
            ApplyModalSurface(primary, primaryNormalSurface, primaryExitSurface, session.MenuConfirmation);
            ApplyModalSurface(secondary, secondaryNormalSurface, secondaryExitSurface, !session.MenuConfirmation);
            if (controls) controls.SetActive(session.CanPlay && ShowTouchControls);
            // The card opens outside play, on pause, on exit confirmation or in help. An open map,
            // settings window or dialogue overrides all of these and hides it.
            bool show = state.Phase != RunPhase.Playing || session.IsPaused || session.MenuConfirmation || session.HelpOpen;
            if (session.MapOpen || session.SettingsOpen || session.DialogueOpen) show = false;
            overlay.SetActive(show); if (!show) return;
            if (helpContent) helpContent.SetActive(session.HelpOpen);
            body.gameObject.SetActive(!session.HelpOpen);
            // The close button appears only during play, that is for pause, help and exit
            // confirmation, and never on defeat or victory.
            if (modalClose) modalClose.gameObject.SetActive(state.Phase == RunPhase.Playing);
            // Card sizes: help 840×468, victory 640×630, defeat 760×400, and 660×330 for pause and
            // exit confirmation.
            if (modalCard) modalCard.sizeDelta = session.HelpOpen ? new Vector2(840, 468) : state.Phase == RunPhase.Victory ? new Vector2(640, 630) : state.Phase == RunPhase.Defeat ? new Vector2(760, 400) : new Vector2(660, 330);
            title.rectTransform.anchoredPosition = new Vector2(0, state.Phase == RunPhase.Victory ? -42 : -28);
            if (modalCard)
            {
                RectTransform copy = body.rectTransform;
                copy.anchorMax = copy.anchorMin = new Vector2(.5f, 1); copy.pivot = new Vector2(.5f, 1);
                copy.anchoredPosition = new Vector2(0, -94);
                // The body spans the card width minus 72. Its height is the card height minus 196,
                // or a fixed 190 on victory; a 660×330 pause card gives 588×134.
                copy.sizeDelta = new Vector2(modalCard.sizeDelta.x - 72, state.Phase == RunPhase.Victory ? 190 : modalCard.sizeDelta.y - 196);
            }
            primary.gameObject.SetActive(true); secondary.gameObject.SetActive(true);
            primary.interactable = true; secondary.interactable = true;
            if (session.HelpOpen)
            {
                title.text = GameText.T("hud.help_title", "Помощь"); primary.gameObject.SetActive(false); secondary.gameObject.SetActive(false);
            }
            else if (session.MenuConfirmation)
            {
                title.text = GameText.T("hud.exit_map_title", "Вернуться к карте?"); body.text = GameText.T("hud.exit_map_body", "Прогресс этой попытки будет потерян."); primaryLabel.text = GameText.T("ui.to_area_map", "К карте"); secondaryLabel.text = "Отмена";
            }
            else if (state.Phase == RunPhase.Defeat)
            {
                title.text = GameText.T("hud.defeat", "Упс! У зайца тоже есть предел!");
                body.text = GameText.T("hud.defeat_body", "Новая попытка начнётся с полным здоровьем. Детали и кристаллы вернутся на свои места, а время обнулится.");
                primaryLabel.text = "Ещё раз"; primary.interactable = true;
                secondaryLabel.text = GameText.T("ui.to_area_map", "К карте"); secondary.interactable = true;
            }
            else if (state.Phase == RunPhase.Victory)
            {
                // World and level numbers start at 1 and are found by matching the session's
                // LevelData in the content lists. If the content is missing or nothing matches,
                // the title says "1–1".
                int world = 1, levelNumber = 1; LunarContent content = LunarContent.Load();
                if (content) for (int w = 0; w < content.worlds.Length; w++) { LevelData[] list = content.worlds[w].levels.levels; for (int l = 0; l < list.Length; l++) if (list[l] == session.level.data) { world = w + 1; levelNumber = l + 1; } }
                title.text = "Уровень " + world + "–" + levelNumber + " пройден!";
                // When a VictoryPresentation exists the body is hidden. Otherwise the body shows
                // the session's navigation error.
                body.gameObject.SetActive(!victory);
                body.text = session.NavigationError;
                // With victoryActions present, both modal buttons are hidden because those actions
                // have their own buttons.
                if (victoryActions) { primary.gameObject.SetActive(false); secondary.gameObject.SetActive(false); }
                else { primaryLabel.text = GameText.T("ui.next", "Следующий уровень"); primary.gameObject.SetActive(session.NextLevel != null); secondaryLabel.text = GameText.T("ui.worldmap", "К карте мира"); }
            }
            else { title.text = GameText.T("ui.pause", "Пауза"); body.text = GameText.T("hud.pause_body", "Можно немного отдохнуть."); primaryLabel.text = GameText.T("ui.resume", "Продолжить"); secondaryLabel.text = GameText.T("ui.to_area_map", "К карте"); }
            // Same priority as the texts above: help, exit confirmation, victory, defeat, then
            // pause.
            if (modalPadding) modalPadding.Configure(session.HelpOpen ? helpPadding : session.MenuConfirmation ? exitPadding : state.Phase == RunPhase.Victory ? victoryPadding : state.Phase == RunPhase.Defeat ? defeatPadding : pausePadding);
        }
        /// <summary>
        /// Does nothing unless both graphics are given. Otherwise it swaps the button's target
        /// graphic to the second one and sets its lilac flag from mapAction.
        /// </summary>
        static void ApplyModalSurface(Button button, Graphic normal, Graphic surface, bool mapAction)
        {
            if (!normal || !surface) return;
            normal.enabled = false;
            surface.gameObject.SetActive(true);
            if (surface is SoftButtonGraphic soft)
            {
                soft.lilac = mapAction;
                soft.SetAllDirty();
            }
            button.targetGraphic = surface;
        }

        /// <summary>
        /// Depends only on the platform, not on screen size or input devices.
        /// </summary>
        public bool ShowTouchControls
        {
            get { return Application.isMobilePlatform; }
        }
        /// <summary>
        /// Every HoldControl under controls, inactive ones included, gets the session's input.
        /// Controls hidden at bind time still work once shown.
        /// </summary>
        private void BindTouchInput()
        {
            if (!controls) return;
            HoldControl[] holds = controls.GetComponentsInChildren<HoldControl>(true);
            for (int i = 0; i < holds.Length; i++) holds[i].input = session.input;
        }
        /// <summary>
        /// The checks run in order: closing help, confirming exit, resuming from pause, retrying
        /// after defeat, then the next level after victory. Any other phase falls back to a retry.
        /// </summary>
        private void Primary()
        {
            RunState state = session.State;
            if (session.HelpOpen) session.CloseHelp();
            else if (session.MenuConfirmation) session.ConfirmMenu();
            else if (state.Phase == RunPhase.Playing) session.Resume();
            // После полной потери уровень начинается заново.
            else if (state.Phase == RunPhase.Defeat) session.FreeRetry();
            else if (state.Phase == RunPhase.Victory) session.PlayNextLevel();
            else session.FreeRetry();
            // Redraws the card right away instead of waiting for the next Update.
            RefreshOverlay(true);
        }
        /// <summary>
        /// On victory the button returns to the world map through ReturnToWorld. Defeat and any
        /// other non-playing phase use ExitToWorld instead.
        /// </summary>
        private void Secondary()
        {
            if (session.MenuConfirmation) session.CancelMenu();
            else if (session.State.Phase == RunPhase.Playing) session.RequestMenu();
            else if (session.State.Phase == RunPhase.Victory) session.ReturnToWorld();
            else session.ExitToWorld();
            // Redraws the card right away after the action.
            RefreshOverlay(true);
        }
    }
}
