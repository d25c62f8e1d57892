/*
 * Plays the introduction from LunarContent: Open binds the button listeners once, shows the first
 * non-null line, and Update then types out its text one text element at a time. Advance finishes
 * the typing, steps through a chosen reply and the rabbit's answer, shows the reply buttons, or
 * moves to the next line. Close restores the menu music and calls the completion callback only
 * when the lines run out; Cancel closes without it and returns to the home menu. Input is ignored
 * while the menu's settings panel is active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    public sealed class LunarDialogue : MonoBehaviour
    {
        public LunarContent content;
        public LunarMenu menu;
        public GameObject panel, nameplate;
        public GameObject sceneLayers;
        public Image background;
        public Image portrait;
        public Sprite sceneBackground;
        public Text speaker, body;
        public Button next;
        public Button[] answers = new Button[2];
        public Button settingsButton;
        public Button menuButton;
        public GameObject continueIndicator;
        [Header("Появление текста")]
        [Min(0)] public float charactersPerSecond = 38;
        /// <summary>
        /// index is the current introduction line. replyStage is 0 for a normal line, 1 while the
        /// player's chosen reply is shown, and 2 while the rabbit's answer is shown.
        /// </summary>
        int index;
        int replyStage;
        /// <summary>
        /// Holds the start offset of each text element in fullText, so typing never splits a
        /// combined character.
        /// </summary>
        int[] elements = new int[0];
        int visibleElements;
        float revealProgress;
        string fullText = "";
        bool waitingChoice;
        bool choosing;
        bool bound;
        LunarReply selectedReply;
        System.Action completed;

        public bool IsOpen { get { return panel && panel.activeSelf; } }
        public bool IsTyping { get { return visibleElements < elements.Length; } }
        public bool IsChoosing { get { return choosing; } }
        bool Covered { get { return menu && menu.settings && menu.settings.activeInHierarchy; } }

        void Bind()
        {
            // The listeners are added only once, so repeated Open calls do not stack handlers.
            if (bound) return;
            bound = true;
            next.onClick.AddListener(Advance);
            if (settingsButton) settingsButton.onClick.AddListener(() => { if (menu && menu.worldSettingsButton) menu.worldSettingsButton.onClick.Invoke(); });
            if (menuButton) menuButton.onClick.AddListener(Cancel);
            for (int i = 0; i < answers.Length; i++)
                if (answers[i]) { int captured = i; answers[i].onClick.AddListener(() => Choose(captured)); }
        }

        public void Open(LunarContent data, System.Action onComplete, int startLine = 0)
        {
            Bind();
            content = data;
            completed = onComplete;
            index = Mathf.Max(0, startLine);
            replyStage = 0;
            selectedReply = null;
            choosing = false;
            // Missing or empty content closes at once and still invokes onComplete.
            if (!data || data.introduction == null || data.introduction.Length == 0) { Close(true); return; }
            panel.SetActive(true);
            GameAudio.Theme(MusicTheme.Introduction);
            Show();
        }

        void Show()
        {
            while (index < content.introduction.Length && content.introduction[index] == null) index++;
            if (index >= content.introduction.Length) { Close(true); return; }
            var line = content.introduction[index];
            background.sprite = line.background ? line.background : sceneBackground;
            background.color = line.blackScreen ? Color.black : Color.white;
            // The scene layers show only when the line has neither a black screen nor its own
            // background.
            if (sceneLayers) sceneLayers.SetActive(!line.blackScreen && !line.background);
            portrait.sprite = line.portrait ? line.portrait : content.portrait;
            portrait.enabled = !line.blackScreen && line.showRabbit && portrait.sprite;
            waitingChoice = line.replies != null && line.replies.Length > 0;
            Present(line.text, line.speaker);
        }

        public static string SpeakerName(string value)
        {
            // Only the recognized names map to a canonical display name. Anything else returns an
            // empty string, which hides the nameplate.
            string clean = (value ?? "").Trim();
            if (string.Equals(clean, "Заяц", System.StringComparison.OrdinalIgnoreCase) ||
                string.Equals(clean, "Лунный заяц", System.StringComparison.OrdinalIgnoreCase)) return "Лунный заяц";
            if (string.Equals(clean, "Вы", System.StringComparison.OrdinalIgnoreCase)) return "Вы";
            return "";
        }

        void Present(string text, string who)
        {
            choosing = false;
            foreach (var answer in answers) if (answer) answer.gameObject.SetActive(false);
            next.gameObject.SetActive(true);
            speaker.text = SpeakerName(who);
            if (nameplate)
            {
                nameplate.SetActive(speaker.text.Length > 0);
                // The width is at least 150, otherwise the text width rounded up plus 60. A text
                // width of 120.3 gives 181.
                if (nameplate.activeSelf) ((RectTransform)nameplate.transform).SetSizeWithCurrentAnchors(
                    RectTransform.Axis.Horizontal, Mathf.Max(150, Mathf.Ceil(speaker.preferredWidth) + 60));
            }
            fullText = text ?? "";
            elements = System.Globalization.StringInfo.ParseCombiningCharacters(fullText);
            visibleElements = 0;
            revealProgress = 0;
            body.text = "";
            // A zero speed shows the whole text at once.
            if (charactersPerSecond <= 0) { RevealAll(); return; }
            RefreshIndicator();
        }

        void RefreshIndicator()
        {
            // The continue indicator appears only once typing has finished and no choice is
            // pending.
            if (continueIndicator) continueIndicator.SetActive(IsOpen && !IsTyping && !choosing);
        }

        public void RevealAll()
        {
            visibleElements = elements.Length;
            body.text = fullText;
            RefreshIndicator();
        }

        void Reveal(int count)
        {
            visibleElements = Mathf.Min(elements.Length, count);
            // The text is cut at the start of the next element. For "ab", the offsets are [0,1],
            // so one visible element gives "a".
            body.text = visibleElements >= elements.Length ? fullText : fullText.Substring(0, elements[visibleElements]);
            RefreshIndicator();
        }

        public void Advance()
        {
            // While choosing, only the answer buttons act, through Choose.
            if (!IsOpen || Covered || choosing) return;
            // A press during typing completes the text instead of advancing.
            if (IsTyping) { RevealAll(); return; }
            if (replyStage == 1)
            {
                replyStage = 2;
                // The response portrait stays in place until the next Show resets the portrait.
                if (selectedReply.responsePortrait) { portrait.sprite = selectedReply.responsePortrait; portrait.enabled = true; }
                Present(selectedReply.rabbitResponse, "Лунный заяц");
                return;
            }
            if (replyStage == 2)
            {
                replyStage = 0;
                selectedReply = null;
                index++;
                Show();
                return;
            }
            // Show sets waitingChoice, so the choices appear only after the line's text has been
            // fully revealed and confirmed.
            if (waitingChoice) { ShowChoices(); return; }
            index++;
            Show();
        }

        void ShowChoices()
        {
            choosing = true;
            next.gameObject.SetActive(false);
            RefreshIndicator();
            var replies = content.introduction[index].replies;
            for (int i = 0; i < answers.Length; i++)
                if (answers[i])
                {
                    // Buttons beyond the reply count are hidden. Replies beyond the button count
                    // are never offered.
                    bool active = i < replies.Length && replies[i] != null;
                    answers[i].gameObject.SetActive(active);
                    if (active) answers[i].GetComponentInChildren<Text>(true).text = replies[i].text;
                }
        }

        void Choose(int i)
        {
            if (!IsOpen || !choosing || Covered) return;
            var replies = content.introduction[index].replies;
            if (i < 0 || i >= replies.Length || replies[i] == null) return;
            selectedReply = replies[i];
            replyStage = 1;
            // Cleared so that finishing this reply flow goes through stages 1 and 2 and not back
            // to the choices.
            waitingChoice = false;
            Present(selectedReply.text, "Вы");
        }

        void Update()
        {
            if (!IsOpen || Covered) return;
            if (IsTyping)
            {
                if (charactersPerSecond <= 0) { RevealAll(); return; }
                // Progress accumulates fractionally: at 38 per second, a 0.02-second frame adds
                // 0.76, and the text grows only when the whole part rises.
                revealProgress += Time.unscaledDeltaTime * charactersPerSecond;
                if ((int)revealProgress > visibleElements) Reveal((int)revealProgress);
            }
        }

        public void Cancel() { Close(false); if (menu) menu.ShowHome(); }

        void Close(bool invokeCompletion)
        {
            GameAudio.Theme(MusicTheme.MainMenu);
            // The callback is captured and cleared before it is invoked, so a callback that
            // reopens the dialogue keeps its new callback.
            var done = completed;
            completed = null;
            choosing = false;
            selectedReply = null;
            replyStage = 0;
            if (panel) panel.SetActive(false);
            if (invokeCompletion && done != null) done();
        }
    }
}
