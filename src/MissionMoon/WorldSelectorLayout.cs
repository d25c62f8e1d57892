/*
 * Sizes a selector panel's width to fit its title and progress texts, capped at maximumWidth, and
 * narrows the title to the space between the inset and the right padding. It refreshes on enable
 * and in LateUpdate whenever either text differs from the last laid-out value.
 */
using UnityEngine;
using UnityEngine.UI;
namespace MissionMoon
{
public sealed class WorldSelectorLayout : MonoBehaviour
{
    public Text title;
    public Text progress;
    public float textInset = 142f;
    public float rightPadding = 30f;
    public float progressInset = 52f;
    public float maximumWidth = 840f;
    string previousTitle, previousProgress;
    void OnEnable() { Refresh(); }
    void LateUpdate()
    {
        if (title && (title.text != previousTitle || progress && progress.text != previousProgress)) Refresh();
    }
    public void Refresh()
    {
        if (!title) return;

        previousTitle = title.text;
        previousProgress = progress ? progress.text : "";
        float textWidth = Mathf.Max(title.preferredWidth,
                                    progress ? progressInset + progress.preferredWidth : 0f);
        // For example, with a title 500 wide and progress 400 wide: max(500, 52 + 400) = 500, and
        // 142 + 500 + 30 gives a width of 672.
        float desired = Mathf.Min(maximumWidth, Mathf.Ceil(textInset + textWidth + rightPadding));
        ((RectTransform)transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, desired);
        title.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, desired - textInset - rightPadding);
    }
}
}
