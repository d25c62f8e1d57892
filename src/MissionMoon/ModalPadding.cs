/*
 * Pads a modal frame without moving its contents. CaptureLayout snapshots the frame's size and
 * position and the geometry of its children and attachments. Apply grows or shrinks the frame by
 * twice the padding change on each axis and shifts children back by half that, so each margin
 * changes by the padding difference. LateUpdate re-applies whenever the effective padding differs
 * from the last applied pair. A profile passed to Configure overrides the serialized padding. With
 * externalLayout set, all of this gives way to ConfirmationLayout.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    [System.Serializable]
    public sealed class ModalPaddingValues
    {
        [Min(0f)] [InspectorName("Горизонтальный отступ")]
        public float horizontal = 36f;
        [Min(0f)] [InspectorName("Вертикальный отступ")]
        public float vertical = 28f;
    }

    /// <summary>
    /// Resizes a modal frame by twice the change of its padding on each axis
    /// and moves the child contents so their margins follow the new padding.
    /// </summary>
    [DefaultExecutionOrder(-100)] [ExecuteAlways]
    public sealed class ModalPadding : MonoBehaviour
    {
        [Min(0f)] [InspectorName("Горизонтальный отступ")]
        public float horizontalPadding = 36f;
        [Min(0f)] [InspectorName("Вертикальный отступ")]
        public float verticalPadding = 28f;

        /// <summary>
        /// Snapshot of one rect's anchored position and size delta taken at capture time.
        /// </summary>
        [System.Serializable]
        public struct Item
        {
            public RectTransform rect;
            public Vector2 position;
            public Vector2 size;
        }

        [Tooltip("Эти элементы остаются привязаны к рамке, как крестик.")]
        [HideInInspector]
        public RectTransform[] frameAttachments = new RectTransform[0];

        /// <summary>
        /// The snapshot and flags are serialized, so the baseline survives reloads and edit-mode
        /// changes.
        /// </summary>
        [SerializeField, HideInInspector] Item[] items = new Item[0];
        [SerializeField, HideInInspector] Item[] attachments = new Item[0];
        [SerializeField, HideInInspector] float originalHorizontal = 36f;
        [SerializeField, HideInInspector] float originalVertical = 28f;
        [SerializeField, HideInInspector] Vector2 originalSize;
        [SerializeField, HideInInspector] Vector2 originalPosition;
        [SerializeField, HideInInspector] bool captured;
        [SerializeField, HideInInspector] bool padded;
        /// <summary>
        /// NaN never compares equal, so the first LateUpdate after enabling always applies.
        /// </summary>
        Vector2 applied = new Vector2(float.NaN, float.NaN);
        ModalPaddingValues profile;
        [HideInInspector] public bool externalLayout;

        public Vector2 OriginalSize
        {
            // Before any capture this returns the live rect size instead.
            get { return captured ? originalSize : ((RectTransform)transform).rect.size; }
        }

        public Vector2 ContentOffset
        {
            // Per-side change of the effective padding from the captured baseline padding.
            get { return new Vector2(Horizontal - originalHorizontal, Vertical - originalVertical); }
        }

        float Horizontal
        {
            // A profile takes priority over the field, and negative values count as 0.
            get { return Mathf.Max(0f, profile != null ? profile.horizontal : horizontalPadding); }
        }

        float Vertical
        {
            get { return Mathf.Max(0f, profile != null ? profile.vertical : verticalPadding); }
        }

        void OnEnable()
        {
            if (!captured) CaptureLayout();
            applied = new Vector2(float.NaN, float.NaN);
        }

        void LateUpdate()
        {
            // Skipped entirely while an external layout owns the frame.
            if (!externalLayout && applied != new Vector2(Horizontal, Vertical)) Apply();
        }

        public void CaptureLayout()
        {
            RectTransform frame = (RectTransform)transform;
            originalSize = frame.sizeDelta;
            originalPosition = frame.anchoredPosition;
            var found = new System.Collections.Generic.List<Item>();
            foreach (Transform child in transform)
            {
                RectTransform rect = child as RectTransform;
                // Children whose name contains "Close", in any case, are left out, so they keep
                // their position relative to the frame.
                if (rect && child.name.IndexOf("Close", System.StringComparison.OrdinalIgnoreCase) < 0)
                    found.Add(new Item { rect = rect, position = rect.anchoredPosition, size = rect.sizeDelta });
            }
            items = found.ToArray();
            // Null attachments leave default entries that Apply and RestoreLayout skip.
            attachments = new Item[frameAttachments.Length];
            for (int i = 0; i < attachments.Length; i++)
            {
                RectTransform rect = frameAttachments[i];
                if (rect) attachments[i] = new Item { rect = rect, position = rect.anchoredPosition, size = rect.sizeDelta };
            }
            captured = true;
            // Clearing padded lets the next Configure take a fresh snapshot.
            padded = false;
        }

        public void RebaseLayout()
        {
            // Adopt the current padding and geometry as the new baseline.
            horizontalPadding = Horizontal;
            verticalPadding = Vertical;
            profile = null;
            originalHorizontal = horizontalPadding;
            originalVertical = verticalPadding;
            CaptureLayout();
            applied = new Vector2(float.NaN, float.NaN);
        }

        public void RestoreLayout()
        {
            if (externalLayout) return;
            if (!captured) return;
            RectTransform frame = (RectTransform)transform;
            frame.sizeDelta = originalSize;
            frame.anchoredPosition = originalPosition;
            foreach (Item item in items)
                if (item.rect) { item.rect.anchoredPosition = item.position; item.rect.sizeDelta = item.size; }
            foreach (Item attached in attachments)
                if (attached.rect) attached.rect.anchoredPosition = attached.position;
            padded = false;
        }

        public void Configure(ModalPaddingValues values)
        {
            // Recaptures only while unpadded. Capturing a padded frame would bake the current
            // padding into the baseline.
            if (!padded) CaptureLayout();
            profile = values;
            Apply();
        }

        public void Apply()
        {
            if (externalLayout)
            {
                // With an external layout the padding values are ignored, and only
                // ConfirmationLayout.Refresh runs, if that component exists.
                ConfirmationLayout confirmation = GetComponent<ConfirmationLayout>();
                if (confirmation) confirmation.Refresh();
                return;
            }
            if (!captured) CaptureLayout();
            RectTransform frame = (RectTransform)transform;
            Vector2 offset = ContentOffset;
            // The frame never shrinks below 100 units on either axis.
            offset.x = Mathf.Max(100f - originalSize.x, offset.x * 2f);
            offset.y = Mathf.Max(100f - originalSize.y, offset.y * 2f);
            frame.sizeDelta = originalSize + offset;
            // Shifts by the growth times the pivot's distance from centre, which keeps the frame's
            // centre fixed. Pivot 0.5 gives no shift.
            frame.anchoredPosition = originalPosition +
                Vector2.Scale(offset, frame.pivot - new Vector2(0.5f, 0.5f));
            foreach (Item item in items)
            {
                if (!item.rect) continue;
                RectTransform rect = item.rect;
                // The child's pivot as a fraction of the frame, which tells how far the frame's
                // growth moves it.
                Vector2 pivot = new Vector2(
                    Mathf.Lerp(rect.anchorMin.x, rect.anchorMax.x, rect.pivot.x),
                    Mathf.Lerp(rect.anchorMin.y, rect.anchorMax.y, rect.pivot.y));
                // Cancels the movement the frame's resize gives the child. Example: a child pinned
                // to the right edge moves 10 with a 20-unit growth, and this subtracts 10.
                rect.anchoredPosition = item.position - Vector2.Scale(offset, pivot - new Vector2(0.5f, 0.5f));
                // Stretched children lose the growth from their size delta, which keeps their
                // absolute size.
                rect.sizeDelta = item.size - Vector2.Scale(offset, rect.anchorMax - rect.anchorMin);
            }
            foreach (Item attached in attachments)
            {
                if (!attached.rect) continue;
                // Attachments rise by half the vertical growth, following the top edge of a
                // centred frame.
                attached.rect.anchoredPosition = attached.position + new Vector2(0f, offset.y * 0.5f);
            }
            // Recording the applied pair stops LateUpdate from re-applying until the padding
            // changes.
            applied = new Vector2(Horizontal, Vertical);
            padded = true;
        }
    }
}
