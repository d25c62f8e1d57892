/*
 * Animates a level card panel between hidden and shown and ties the map's viewport width to it.
 * SetOpen sets the target, Update eases Progress toward it each frame in unscaled time, and Apply
 * positions the panel and resizes the MapPan viewport from that value, deactivating the object
 * once fully closed.
 */
using UnityEngine;

namespace MissionMoon
{
    /// <summary>Slides the level card in and out and narrows the map viewport while it is open.</summary>
    public sealed class LevelDrawer : MonoBehaviour
    {
        public RectTransform panel;
        public MapPan pan;
        [Range(0.1f, 0.6f)] public float duration = 0.25f;
        public float topInset = 112f;
        public bool IsOpen { get; private set; }
        public int OpeningCount { get; private set; }
        public float Progress { get; private set; }

        public void SetOpen(bool open, bool instant = false)
        {
            // Counts only closed-to-open transitions; repeated open calls add nothing.
            if (open && !IsOpen) OpeningCount++;
            IsOpen = open;
            if (!open && pan) pan.CancelFocus();
            // Activating first lets Update run the slide-in.
            if (open) gameObject.SetActive(true);
            if (instant) { Progress = open ? 1f : 0f; Apply(); if (!open) gameObject.SetActive(false); }
        }

        public void CloseImmediately() { SetOpen(false, true); }

        void Update()
        {
            // The step is frame time over duration, so a full slide takes duration seconds even
            // while game time is paused; 0.25 s at 60 fps is about 15 frames.
            Progress = Mathf.MoveTowards(Progress, IsOpen ? 1f : 0f, Time.unscaledDeltaTime / Mathf.Max(0.01f, duration));
            Apply();
            if (!IsOpen && Progress <= 0f) gameObject.SetActive(false);
        }

        void Apply()
        {
            if (!panel || !pan) return;
            // The card slides in from beyond the right edge.
            float t = Mathf.SmoothStep(0f, 1f, Progress);
            // Closed position is the panel width plus 32 past its anchor, so at t = 0.5 it sits
            // halfway in.
            float closedX = panel.rect.width + 32f;
            panel.anchoredPosition = new Vector2((1f - t) * closedX, -topInset);
            var parent = panel.parent as RectTransform;
            if (parent)
            {
                panel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(100f, parent.rect.height - topInset));
            }
            pan.ResizeViewport(Mathf.Lerp(pan.fullWidth, pan.panelWidth, t));
            if (pan.next)
            {
                var r = (RectTransform)pan.next.transform;
                r.anchoredPosition = new Vector2(pan.viewport.rect.width - 75f, r.anchoredPosition.y);
            }
            if (pan.scrollbar)
            {
                var bar = (RectTransform)pan.scrollbar.transform;
                bar.anchoredPosition = new Vector2((pan.viewport.rect.width - bar.rect.width) * .5f, bar.anchoredPosition.y);
            }
        }
    }
}
