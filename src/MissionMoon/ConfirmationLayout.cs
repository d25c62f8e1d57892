/*
 * Lays out a confirmation panel: the question text is pinned to the top and sized to the width
 * left between the close-button zones, and the two answer buttons are placed side by side at the
 * bottom. Bind finds or adds this component and a ModalPadding on the question's parent, sets the
 * padding's externalLayout flag, copies the references from a HomeExitConfirmation and runs one
 * pass. Refresh runs again every LateUpdate and also in edit mode. It sizes the text first,
 * because the panel height and button row depend on the text height.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    [ExecuteAlways]
    [DefaultExecutionOrder(-80)]
    public sealed class ConfirmationLayout : MonoBehaviour
    {
        [InspectorName("Высота по содержимому")]
        public bool autoHeight = true;
        [InspectorName("Расстояние до кнопок"), Min(0)] public float contentGap = 32;
        [InspectorName("Расстояние между кнопками"), Min(0)] public float buttonGap = 24;
        [InspectorName("Высота кнопок"), Min(1)] public float buttonHeight = 64;
        public ModalPadding padding;
        public Text question;
        public RectTransform no;
        public RectTransform yes;
        public RectTransform close;

        private void LateUpdate()
        {
            Refresh();
        }

        /// <summary>
        /// Does nothing until padding, question, no and yes are all set; close is optional.
        /// </summary>
        public void Refresh()
        {
            if (!padding || !question || !no || !yes)
            {
                return;
            }

            RectTransform panel = (RectTransform)transform;
            float side = Mathf.Max(0, padding.horizontalPadding);
            float vertical = Mathf.Max(0, padding.verticalPadding);
            float panelWidth = panel.rect.width;
            // Each side reserves the larger of the horizontal padding and the close button's
            // distance from its anchor plus its width plus 12. For example, a button at x -20 that
            // is 40 wide reserves 72, leaving 456 for the text in a 600-wide panel.
            float closeSpan = close
                ? Mathf.Max(side, Mathf.Abs(close.anchoredPosition.x) + close.rect.width + 12)
                : side;
            float innerWidth = panelWidth - 2 * closeSpan;

            RectTransform text = question.rectTransform;
            Vector2 top = new Vector2(0.5f, 1);
            text.anchorMin = top;
            text.anchorMax = top;
            text.pivot = new Vector2(0.5f, 1);
            text.anchoredPosition = new Vector2(0, -vertical);
            text.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Max(1, innerWidth));
            // The width is set first because preferredHeight depends on how the text wraps at that
            // width; rounding up keeps the last line from being cut off.
            float textHeight = Mathf.Ceil(question.preferredHeight);
            text.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, textHeight);

            if (autoHeight)
            {
                // Example: padding 40, text 90, gap 32 and buttons 64 give a height of 80 + 90 +
                // 32 + 64 = 266.
                panel.SetSizeWithCurrentAnchors(
                    RectTransform.Axis.Vertical,
                    vertical * 2 + textHeight + contentGap + buttonHeight);
            }

            // Both buttons share the width inside the side padding minus one gap. Each centre sits
            // half a button plus half a gap from the middle, so the space between them is exactly
            // buttonGap. With a width of 600, side padding 40 and gap 24, each button is 248 wide,
            // centred at ±136.
            float buttonWidth = Mathf.Max(1, (panelWidth - side * 2 - buttonGap) * 0.5f);
            for (int i = 0; i < 2; i++)
            {
                RectTransform button = i == 0 ? no : yes;
                Vector2 bottom = new Vector2(0.5f, 0);
                button.anchorMin = bottom;
                button.anchorMax = bottom;
                button.pivot = new Vector2(0.5f, 0);
                button.anchoredPosition = new Vector2((i == 0 ? -1 : 1) * (buttonWidth + buttonGap) * 0.5f, vertical);
                button.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, buttonWidth);
                button.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, buttonHeight);
            }
        }

        public static ConfirmationLayout Bind(HomeExitConfirmation owner)
        {
            Transform panel = owner.question.transform.parent;
            ConfirmationLayout layout = panel.GetComponent<ConfirmationLayout>();
            if (!layout)
            {
                layout = panel.gameObject.AddComponent<ConfirmationLayout>();
            }

            layout.padding = panel.GetComponent<ModalPadding>();
            if (!layout.padding)
            {
                layout.padding = panel.gameObject.AddComponent<ModalPadding>();
            }

            layout.padding.externalLayout = true;
            layout.question = owner.question;
            layout.no = (RectTransform)owner.no.transform;
            layout.yes = (RectTransform)owner.yes.transform;
            layout.close = (RectTransform)owner.close.transform;
            // One pass runs at once, so the panel is already laid out before its first LateUpdate.
            layout.Refresh();
            return layout;
        }
    }
}
