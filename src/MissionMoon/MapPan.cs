/*
 * Pans a wide content rect sideways inside a viewport and keeps its anchored x within [Minimum,
 * 0]. Dragging, the scroll wheel, the scrollbar and the public move and focus calls all write that
 * one offset. A focus request either jumps at once or sets a target that LateUpdate eases toward
 * each frame. Any direct move clears the focusing flag, so user input stops a running animation.
 * RefreshControls then syncs the previous/next buttons and the scrollbar to the new offset. A left
 * click that does not drag and lands on this object itself raises backgroundClicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MissionMoon
{
    public sealed class MapPan : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler, IPointerClickHandler
    {
        public RectTransform content;
        public RectTransform viewport;
        public float fullWidth = 1920f;
        public float panelWidth = 1240f;
        public Scrollbar scrollbar;
        public Button previous;
        public Button next;
        public UnityEngine.Events.UnityEvent backgroundClicked = new UnityEngine.Events.UnityEvent();
        public Vector2[] nodePositions = new Vector2[0];
        Vector2 previousPoint;
        bool dragging;
        bool focusing;
        float focusTarget;
        float focusX;
        float focusViewportWidth;

        public float Minimum
        {
            // Most negative allowed x, the point where the content's right edge meets the
            // viewport's right edge. If the content is narrower than the viewport it is 0, and
            // panning is locked. Example: viewport 1240 and content 3000 give -1760.
            get { return Mathf.Min(0f, viewport.rect.width - content.rect.width); }
        }

        public void SetPanel(bool visible)
        {
            ResizeViewport(visible ? panelWidth : fullWidth);
        }

        public void ResizeViewport(float width)
        {
            viewport.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            RefreshLayout();
        }

        public void RefreshLayout()
        {
            Vector2 position = content.anchoredPosition;
            // Widening the viewport raises Minimum, so the current offset is clamped again to stop
            // the content from showing a gap on the right.
            position.x = Mathf.Clamp(position.x, Minimum, 0f);
            content.anchoredPosition = position;
            // The focus target depends on the viewport width, so a resize in the middle of an
            // animation has to recompute it.
            if (focusing) UpdateFocusTarget();
            RefreshControls();
        }

        void UpdateFocusTarget()
        {
            // A positive targetViewportWidth centres the point for that width instead of the
            // current one. Example: width 1240, focusX 2000 and content 3000 give 620 - 2000 =
            // -1380, which lies inside [-1760, 0].
            float width = focusViewportWidth > 0f ? focusViewportWidth : viewport.rect.width;
            focusTarget = Mathf.Clamp(width * 0.5f - focusX, Mathf.Min(0f, width - content.rect.width), 0f);
        }

        public void CancelFocus()
        {
            focusing = false;
        }

        public void ResetPosition()
        {
            focusing = false;
            content.anchoredPosition = Vector2.zero;
        }

        public void Focus(float x, bool animate = false, float targetViewportWidth = 0f)
        {
            focusX = x;
            focusViewportWidth = targetViewportWidth;
            UpdateFocusTarget();
            // Without animation the content jumps straight to the target, and focusing stays
            // false, so StepFocus does nothing.
            focusing = animate;
            if (!animate) content.anchoredPosition = new Vector2(focusTarget, 0f);
        }

        public void MoveBy(float delta)
        {
            focusing = false;
            content.anchoredPosition = new Vector2(
                Mathf.Clamp(content.anchoredPosition.x + delta, Minimum, 0f), 0f);
            RefreshControls();
        }

        public void SetNormalized(float value)
        {
            focusing = false;
            // 0 maps to the left edge (x = 0) and 1 maps to Minimum.
            content.anchoredPosition = new Vector2(Mathf.Lerp(0f, Minimum, value), 0f);
        }

        void OnEnable()
        {
            // RefreshControls writes the bar with SetValueWithoutNotify, so moving the content
            // does not call back into this listener.
            if (scrollbar) scrollbar.onValueChanged.AddListener(SetNormalized);
        }

        void OnDisable()
        {
            if (scrollbar) scrollbar.onValueChanged.RemoveListener(SetNormalized);
        }

        void LateUpdate()
        {
            // Unscaled time keeps the easing running while the time scale is 0.
            StepFocus(Time.unscaledDeltaTime);
            RefreshControls();
        }

        void StepFocus(float deltaTime)
        {
            if (!focusing) return;
            Vector2 position = content.anchoredPosition;
            // Moves 1 - e^(-10·dt) of the remaining gap each frame, so the speed does not depend
            // on frame rate. At 60 fps that is about 15% per frame.
            position.x = Mathf.Clamp(Mathf.Lerp(position.x, focusTarget, 1f - Mathf.Exp(-deltaTime * 10f)),
                Minimum, 0f);
            // Snaps onto the target once within 0.2 units, because exponential easing alone would
            // never quite reach it.
            if (Mathf.Abs(position.x - focusTarget) < 0.2f)
            {
                position.x = focusTarget;
                focusing = false;
            }
            content.anchoredPosition = position;
        }

        void RefreshControls()
        {
            if (!content || !viewport) return;
            // The 1-unit margins hide the buttons at the ends even with small float error.
            if (previous) previous.gameObject.SetActive(content.anchoredPosition.x < -1f);
            if (next) next.gameObject.SetActive(content.anchoredPosition.x > Minimum + 1f);
            if (scrollbar)
            {
                scrollbar.gameObject.SetActive(Minimum < -1f);
                // Thumb size is the visible fraction of the content. Example: 1240 / 3000 gives
                // about 0.41.
                scrollbar.size = Mathf.Clamp01(viewport.rect.width / content.rect.width);
                // Gives 0 at the left edge and 1 at the right. When Minimum is 0 it writes 0
                // instead of dividing by zero.
                scrollbar.SetValueWithoutNotify(Minimum < 0f ? content.anchoredPosition.x / Minimum : 0f);
            }
        }

        public void OnBeginDrag(PointerEventData e)
        {
            dragging = true;
            focusing = false;
            // Records the start point in viewport-local space, so each drag step is the difference
            // between two local x values.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewport, e.position, e.pressEventCamera, out previousPoint);
        }

        public void OnDrag(PointerEventData e)
        {
            Vector2 point;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(viewport, e.position, e.pressEventCamera, out point))
            {
                // MoveBy clamps the offset and cancels focus. previousPoint advances only when the
                // conversion succeeds.
                MoveBy(point.x - previousPoint.x);
                previousPoint = point;
            }
        }

        public void OnEndDrag(PointerEventData e) { dragging = false; }

        public bool IsDragging { get { return dragging; } }

        public void OnPointerClick(PointerEventData e)
        {
            // Ignores non-left buttons and any press that this object or the event system treated
            // as a drag.
            if (e.button != PointerEventData.InputButton.Left || e.dragging || dragging ||
                !e.eligibleForClick) return;
            float threshold = EventSystem.current ? EventSystem.current.pixelDragThreshold : 10f;
            // A pointer that travelled farther than the drag threshold is not a click. 10 pixels
            // is used when there is no current EventSystem.
            if (Vector2.Distance(e.position, e.pressPosition) > threshold) return;
            // Fires only when both the press and the release raycast hit this object itself, not a
            // child such as a node.
            if (e.pointerPressRaycast.gameObject != gameObject ||
                e.pointerCurrentRaycast.gameObject != gameObject) return;
            backgroundClicked.Invoke();
        }

        public void OnScroll(PointerEventData e)
        {
            // Each wheel unit moves 120 units, and x and y are summed so a vertical wheel also
            // pans sideways.
            MoveBy((e.scrollDelta.x + e.scrollDelta.y) * 120f);
        }
    }
}
