/*
 * Runs the rabbit's speech bubble on lunar levels: a scripted tutorial on one level and rotating
 * facts on the others. Start binds to the GameSession, finds or creates the speech canvas, reloads
 * recently shown fact indices from the save store and re-arms state on every attempt restart.
 * Update moves the tutorial forward from the hero's position and collection counts, or picks a
 * fact not shown recently when the fact timer runs out, then shows or hides the bubble from the
 * remaining display time. LateUpdate then sizes the plate to its text and pins it above the hero
 * in canvas space, kept inside a screen margin.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MissionMoon
{
    /// <summary>
    /// The order value 300 puts this component's Update and LateUpdate after components with a
    /// lower order, such as the default of 0, so LateUpdate reads the hero position after they have
    /// run.
    /// </summary>
    [DefaultExecutionOrder(300)]
    public sealed class LunarGameplay : MonoBehaviour
    {
        [Header("Облако речи — размеры в единицах Canvas")]
        [Tooltip("Отступ текста слева и справа (с каждой стороны).")] [Min(0f)] public float speechHorizontalPadding = 18f;
        [Tooltip("Отступ текста сверху и снизу (с каждой стороны).")] [Min(0f)] public float speechVerticalPadding = 10f;
        [Tooltip("Минимальная ширина облака целиком.")] [Min(1f)] public float speechMinWidth = 240f;
        [Tooltip("Максимальная ширина облака целиком. Длинный текст переносится на новые строки.")] [Min(1f)] public float speechMaxWidth = 440f;
        [Tooltip("Расстояние от постоянной точки над зайцем до нижнего края плашки. Анимация не влияет на привязку. В единицах Canvas, не мира.")] [Min(0f)] public float speechDistanceFromRabbit = 24f;
        /// <summary>
        /// The same margin shrinks the usable canvas width in LayoutSpeech and bounds the plate's
        /// position in PositionSpeech.
        /// </summary>
        private const float SpeechScreenMargin = 12f;
        public LunarContent content;
        public GameSession session;
        public Canvas bubbleCanvas;
        public Image bubble;
        public Text bubbleText;
        public Button restart;
        /// <summary>
        /// Seconds the current line stays visible; Update shows the bubble only while this is above
        /// zero.
        /// </summary>
        private float remaining;
        private float nextFact;
        /// <summary>
        /// Marks a tutorial line; on the tutorial level, Say is ignored while this is set.
        /// </summary>
        private bool important;
        /// <summary>
        /// Index into the tutorial lines; 5 or more means the tutorial is finished and the bubble
        /// is cleared.
        /// </summary>
        private int tutorialStep;
        /// <summary>
        /// Fact indices shown lately, oldest first, saved as comma-separated text under
        /// "RecentFacts" and trimmed to content.recentFacts.
        /// </summary>
        private readonly Queue<int> recent = new Queue<int>();
        private readonly List<int> candidates = new List<int>();
        private Vector2 initialPosition;

        /// <summary>
        /// Mirrors the Min attributes and keeps the maximum width no smaller than the minimum, so
        /// min 300 and max 200 turns max into 300.
        /// </summary>
        private void OnValidate()
        {
            speechHorizontalPadding = Mathf.Max(0f, speechHorizontalPadding);
            speechVerticalPadding = Mathf.Max(0f, speechVerticalPadding);
            speechMinWidth = Mathf.Max(1f, speechMinWidth);
            speechMaxWidth = Mathf.Max(speechMinWidth, speechMaxWidth);
            speechDistanceFromRabbit = Mathf.Max(0f, speechDistanceFromRabbit);
        }

        /// <summary>
        /// The width has to be applied before preferredHeight is read, because Text wraps against
        /// its current rect width. With a 400-wide canvas, available is 376 and max becomes 376, so
        /// a text 500 wide gives 536 clamped to 376.
        /// </summary>
        private void LayoutSpeech(RectTransform frame)
        {
            RectTransform plate = bubble.rectTransform;
            RectTransform textArea = bubbleText.rectTransform;
            float available = Mathf.Max(1f, frame.rect.width - 2f * SpeechScreenMargin);
            float minWidth = Mathf.Min(Mathf.Max(1f, speechMinWidth), available);
            float maxWidth = Mathf.Min(Mathf.Max(minWidth, speechMaxWidth), available);
            // Caps padding so at least one unit of text width remains inside the widest plate.
            float hPad = Mathf.Min(Mathf.Max(0f, speechHorizontalPadding), (maxWidth - 1f) * 0.5f);
            float vPad = Mathf.Max(0f, speechVerticalPadding);
            bubbleText.resizeTextForBestFit = false;
            bubbleText.horizontalOverflow = HorizontalWrapMode.Wrap;
            bubbleText.verticalOverflow = VerticalWrapMode.Overflow;
            float width = Mathf.Clamp(Mathf.Ceil(bubbleText.preferredWidth) + 2f * hPad, minWidth, maxWidth);
            // The cap is applied again for the width actually chosen, which can be smaller than
            // the maximum.
            hPad = Mathf.Min(hPad, (width - 1f) * 0.5f);
            plate.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            textArea.anchorMin = Vector2.zero;
            textArea.anchorMax = Vector2.one;
            // Vertical offsets are zero here so the text area spans the full plate height while it
            // is measured.
            textArea.offsetMin = new Vector2(hPad, 0f);
            textArea.offsetMax = new Vector2(-hPad, 0f);
            float textHeight = Mathf.Ceil(bubbleText.preferredHeight) + 2f * vPad;
            // Adds the sprite's bottom and top slice borders converted to canvas units, so the
            // sliced rim is not squashed on short text; the 0.001 floor avoids dividing by zero.
            float artHeight = bubble.sprite
                ? (bubble.sprite.border.y + bubble.sprite.border.w) / Mathf.Max(0.001f, bubble.pixelsPerUnit * bubble.pixelsPerUnitMultiplier)
                : 0f;
            float height = Mathf.Max(textHeight, artHeight);
            plate.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            textArea.offsetMin = new Vector2(hPad, vPad);
            textArea.offsetMax = new Vector2(-hPad, -vPad);
        }

        private void PositionSpeech()
        {
            if (!bubbleCanvas) return;
            Camera camera = Camera.main;
            if (!camera) return;
            RectTransform frame = (RectTransform)bubbleCanvas.transform;
            LayoutSpeech(frame);
            // Anchors to a fixed point 0.9 world units above the hero transform rather than to any
            // animated part.
            Vector3 worldAnchor = session.hero.transform.position + Vector3.up * 0.9f;
            Vector3 screenAnchor = camera.WorldToScreenPoint(worldAnchor);
            // For overlay canvases RectTransformUtility expects a null camera; other modes use the
            // canvas camera.
            Camera eventCamera = bubbleCanvas.renderMode == RenderMode.ScreenSpaceOverlay
                ? null
                : bubbleCanvas.worldCamera;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    frame,
                    screenAnchor,
                    eventCamera,
                    out Vector2 localPoint))
            {
                // If the point cannot be mapped, the plate keeps its previous position.
                return;
            }
            RectTransform plate = bubble.rectTransform;
            // Lifts the pivot by the distance plus the part of the plate below the pivot, so the
            // bottom edge sits at that distance; with height 80 and pivot y 0.5 that is 24 + 40.
            localPoint.y += Mathf.Max(0f, speechDistanceFromRabbit)
                + plate.rect.height * plate.pivot.y;
            float minX = frame.rect.xMin + SpeechScreenMargin
                + plate.rect.width * plate.pivot.x;
            float maxX = frame.rect.xMax - SpeechScreenMargin
                - plate.rect.width * (1f - plate.pivot.x);
            float minY = frame.rect.yMin + SpeechScreenMargin
                + plate.rect.height * plate.pivot.y;
            float maxY = frame.rect.yMax - SpeechScreenMargin
                - plate.rect.height * (1f - plate.pivot.y);
            // When the plate is wider than the space between margins, maxX drops below minX and
            // the plate is pinned to the left-hand limit.
            localPoint.x = Mathf.Clamp(localPoint.x, minX, Mathf.Max(minX, maxX));
            localPoint.y = Mathf.Clamp(localPoint.y, minY, Mathf.Max(minY, maxY));
            plate.position = frame.TransformPoint(new Vector3(localPoint.x, localPoint.y, 0f));
        }

        private bool Tutorial => session && session.level && session.level.data &&
            session.level.data.levelId == "lunar_w1_01";

        public int TutorialStep => tutorialStep;

        /// <summary>
        /// Start checks the session, hero and model before anything else, and disables this
        /// component if any is missing.
        /// </summary>
        private void Start()
        {
            if (!session) session = GetComponent<GameSession>();
            // Без сессии текущая архитектура не определена: Play/Invalidate
            // либо недоступны, либо показывают NullReferenceException из
            // обычных событий цикла. Запрещаем MonoBehaviour, а не проект.
            if (!session || session.State == null || !session.hero ||
                session.hero.Model == null)
            {
                enabled = false;
                return;
            }
            if (!content) content = LunarContent.Load();
            if (!EnsureSpeechInterface()) { Debug.LogError("Не удалось загрузить облако речи зайца.", this); enabled = false; return; }
            // Sliced keeps the cartoon rim crisp at a large resolution-
            // independent size; Simple pixel-snaps slanted edges and floods
            // them with nearest-texture colours.
            bubble.type = Image.Type.Sliced;
            bubble.preserveAspect = false;
            bubble.pixelsPerUnitMultiplier = 1f;
            // Empty or non-numeric entries fail TryParse and are skipped, so an empty saved value
            // yields an empty queue.
            foreach (string value in GameSaveStore.GetString("RecentFacts", "").Split(','))
                if (int.TryParse(value, out int index)) recent.Enqueue(index);
            if (restart) restart.gameObject.SetActive(false);
            // Subscribing and then calling OnRetry directly sets up the first attempt the same way
            // as later restarts.
            session.AttemptRestarted += OnRetry;
            OnRetry();
        }

        private void OnDestroy()
        {
            if (session) session.AttemptRestarted -= OnRetry;
        }

        /// <summary>
        /// Resets tutorial progress, the display timer and the fact timer for a new attempt;
        /// without content the first fact waits 24 seconds.
        /// </summary>
        private void OnRetry()
        {
            tutorialStep = 0;
            initialPosition = session.hero.LogicalPosition;
            nextFact = content ? content.factInterval : 24f;
            remaining = 0;
            important = false;
            if (Tutorial) ShowTutorial();
        }

        /// <summary>
        /// On levels other than the tutorial level, a new line always replaces the current one.
        /// </summary>
        public void Say(string text, float seconds = 7f)
        {
            if (Tutorial && important) return;
            Show(text, seconds, false);
        }

        private void Show(string text, float seconds, bool priority)
        {
            // Иначе стартовые вызовы до LateUpdate усиливают NRE о пустом bubble.
            if (!EnsureSpeechInterface()) return;
            bubbleText.text = text;
            remaining = seconds;
            important = priority;
        }

        /// <summary>
        /// Looks up parts in a fixed order: assigned fields, then a canvas named RabbitSpeechCanvas
        /// in this scene including inactive ones, then a new one from the Resources prefab. The
        /// bubble is the RabbitSpeechBubble child and the text is the first Text under it, inactive
        /// included; returns false if either is missing.
        /// </summary>
        public bool EnsureSpeechInterface()
        {
            if (bubble && bubbleText && bubbleCanvas) return true;
            // Сначала ищем в сцене — снимок сессии уже мог сохранить
            // скрытый/отключённый Canvas, и Instantiate создал бы дубликат
            // при каждом восстановлении. Лишние пустые плашки могли закрывать
            // статистику и экран результата фиксированными RaycastTarget=true.
            if (!bubbleCanvas)
            {
                Canvas[] existing = FindObjectsByType<Canvas>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                for (int i = 0; i < existing.Length; i++)
                {
                    Canvas candidate = existing[i];
                    if (candidate.gameObject.scene == gameObject.scene && candidate.name == "RabbitSpeechCanvas")
                    {
                        bubbleCanvas = candidate;
                        break;
                    }
                }
            }
            if (!bubbleCanvas)
            {
                GameObject prefab = Resources.Load<GameObject>("UI/RabbitSpeechCanvas");
                if (!prefab) return false;
                GameObject canvas = Instantiate(prefab);
                // Moving the copy into this object's scene lets the same-scene search find it the
                // next time.
                SceneManager.MoveGameObjectToScene(canvas, gameObject.scene);
                canvas.name = "RabbitSpeechCanvas";
                bubbleCanvas = canvas.GetComponent<Canvas>();
            }
            if (!bubbleCanvas) return false;
            if (!bubble)
            {
                Transform found = bubbleCanvas.transform.Find("RabbitSpeechBubble");
                if (found) bubble = found.GetComponent<Image>();
            }
            if (bubble && !bubbleText) bubbleText = bubble.GetComponentInChildren<Text>(true);
            return bubble && bubbleText;
        }

        private void ShowTutorial()
        {
            string[] lines = { "Пойдём! Используй кнопки A и D для движения!", "Собери все пять кристаллов впереди!",
                "Удерживай пробел, чтобы перепрыгнуть стену. Затем отпусти.", "Отлично! Теперь забери деталь рядом.",
                "Здесь мы собрали все детали!" };
            if (session.IsReplay) lines[4] = "Деталь уже найдена — портал открыт! Поднимись справа и иди к порталу.";
            // 9999 seconds keeps the line up until the next step replaces it; past the last line
            // the bubble is cleared.
            if (tutorialStep < lines.Length) Show(lines[tutorialStep], 9999, true);
            else { remaining = 0; important = false; }
        }

        private void Update()
        {
            if (!session || session.State == null || !bubble || !bubbleText) return;
            if (restart) restart.gameObject.SetActive(false);
            // The bubble stays hidden, and both timers stop, while play is not allowed.
            if (!session.CanPlay) { bubble.gameObject.SetActive(false); return; }
            remaining = Mathf.Max(0, remaining - Time.deltaTime);
            nextFact -= Time.deltaTime;
            if (Tutorial)
            {
                bool advance = false;
                switch (tutorialStep)
                {
                    // Each step advances on its own condition; step 4 has no case, so the final
                    // line stays until restart.
                    case 0: advance = session.hero.LogicalPosition.x - initialPosition.x >= 1.5f; break;
                    case 1: advance = session.State.CrystalCount >= 5; break;
                    case 2: advance = session.hero.Model.Position.X >= 11f && session.hero.Model.Position.Y >= 5.4f; break;
                    case 3: advance = session.State.PartCount >= session.State.RequiredCount; break;
                }
                if (advance)
                {
                    tutorialStep++;
                    // The fragment is already collected on the replay, so the
                    // instruction must skip/ignore its "collect" step and go
                    // straight to finding the portal location above/right.
                    if (session.IsReplay && tutorialStep == 3) tutorialStep = 4;
                    ShowTutorial();
                }
            }
            else if (content && nextFact <= 0 && remaining <= 0 && content.facts.Length > 0)
            {
                candidates.Clear();
                // Keeps at most one fewer recent index than there are facts, so at least one index
                // stays selectable; 3 facts and recentFacts 5 give a limit of 2.
                int limit = Mathf.Min(content.recentFacts, Mathf.Max(0, content.facts.Length - 1));
                while (recent.Count > limit) recent.Dequeue();
                for (int i = 0; i < content.facts.Length; i++)
                    if (!recent.Contains(i) && !string.IsNullOrWhiteSpace(content.facts[i])) candidates.Add(i);
                // If every fact not excluded is blank, nothing is shown, but the interval still
                // restarts.
                if (candidates.Count > 0)
                {
                    int selected = candidates[UnityEngine.Random.Range(0, candidates.Count)];
                    recent.Enqueue(selected);
                    while (recent.Count > limit) recent.Dequeue();
                    // The recent queue is saved after each pick, so repeats are avoided across
                    // sessions.
                    GameSaveStore.SetString("RecentFacts", string.Join(",", recent));
                    GameSaveStore.Save();
                    Say(content.facts[selected], content.bubbleSeconds);
                }
                // A floor of one second keeps facts from being picked every frame if the interval
                // is zero or negative.
                nextFact = Mathf.Max(1f, content.factInterval);
            }
            bubble.gameObject.SetActive(remaining > 0);
        }

        /// <summary>
        /// Positioning runs only while the bubble is active and has time left, after Update has set
        /// its text and visibility.
        /// </summary>
        private void LateUpdate()
        {
            if (!session || session.State == null || !session.hero || !session.CanPlay ||
                remaining <= 0 || !bubble || !bubble.gameObject.activeInHierarchy) return;
            // The presenter owns the rabbit's post-movement position. Attaching
            // bubble to its transform directly inherits that animation and
            // camera shake, making the cloud seem attached to a shaky screen.
            PositionSpeech();
        }
    }
}
