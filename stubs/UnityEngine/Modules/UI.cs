// Stand-in for Unity's scripting API: uGUI (UnityEngine.UI), events and the event system, written from how the scripts call them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events {
   public delegate void UnityAction();
   public delegate void UnityAction<T0>(T0 arg0);
   public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

   public abstract class UnityEventBase {
      internal static void Call(List<Delegate> listeners, Action<Delegate> call) {
         foreach (Delegate d in listeners.ToArray()) {
            try { call(d); }
            catch (Exception e) { Debug.LogException(e); }
         }
      }
   }

   public class UnityEvent : UnityEventBase {
      readonly List<Delegate> listeners = new List<Delegate>();
      public UnityEvent() { }
      public void AddListener(UnityAction call) => listeners.Add(call);
      public void RemoveListener(UnityAction call) => listeners.Remove(call);
      public void Invoke() => Call(listeners, d => ((UnityAction)d)());
   }

   public class UnityEvent<T0> : UnityEventBase {
      readonly List<Delegate> listeners = new List<Delegate>();
      public UnityEvent() { }
      public void AddListener(UnityAction<T0> call) => listeners.Add(call);
      public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
      public void Invoke(T0 arg0) => Call(listeners, d => ((UnityAction<T0>)d)(arg0));
   }
}

namespace UnityEngine.EventSystems {
   public abstract class UIBehaviour : MonoBehaviour {
      protected virtual void OnEnable() { }
      protected virtual void OnDisable() { }
      public virtual bool IsActive() => isActiveAndEnabled;
   }

   public class EventSystem : UIBehaviour {
      public static EventSystem current { get; set; }
      public int pixelDragThreshold { get; set; } = 10;
      /// <summary>
      /// Empty here, while Unity's EventSystem records the selection and sends deselect and select
      /// events.
      /// </summary>
      public void SetSelectedGameObject(GameObject selected) { }
      protected override void OnEnable() { base.OnEnable(); if (current == null) current = this; }
      protected override void OnDisable() { if (ReferenceEquals(current, this)) current = null; base.OnDisable(); }
   }

   public abstract class AbstractEventData { }

   public class BaseEventData : AbstractEventData {
      public BaseEventData(EventSystem eventSystem) { }
   }

   public struct RaycastResult {
      public GameObject gameObject { get; set; }
   }

   public class PointerEventData : BaseEventData {
      public enum InputButton { Left = 0, Right = 1, Middle = 2 }
      public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
      public Camera pressEventCamera { get; set; }
      public InputButton button { get; set; }
      public RaycastResult pointerCurrentRaycast { get; set; }
      public RaycastResult pointerPressRaycast { get; set; }
      public Vector2 position { get; set; }
      public Vector2 pressPosition { get; set; }
      public Vector2 scrollDelta { get; set; }
      public bool dragging { get; set; }
      public bool eligibleForClick { get; set; }
      public int pointerId { get; set; }
   }

   public interface IEventSystemHandler { }
   public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
   public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
   public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
   public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
   public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
   public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
   public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
   public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
}

namespace UnityEngine {
   public interface ICanvasRaycastFilter {
      bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
   }

   public static class RectTransformUtility {
      /// <summary>
      /// Returns the point unchanged, unlike Unity, which snaps it to the pixel grid on a
      /// pixel-perfect canvas.
      /// </summary>
      public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) => point;

      /// <summary>
      /// Returns false only for a null rect: with a camera it projects at the rect's depth along
      /// the camera instead of intersecting the rect's plane as Unity does, where a miss gives
      /// false.
      /// </summary>
      public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
         localPoint = Vector2.zero;
         if (rect == null) return false;
         Vector3 world = screenPoint;
         if (cam != null) {
            Vector3 camLocal = cam.transform.InverseTransformPoint(rect.position);
            world = cam.ScreenToWorldPoint(screenPoint, camLocal.z);
         }
         localPoint = rect.InverseTransformPoint(world);
         return true;
      }
   }
}

namespace UnityEngine.Sprites {
   public static class DataUtility {
      public static Vector4 GetOuterUV(Sprite sprite) {
         if (!sprite || !sprite.texture || sprite.texture.width <= 0 || sprite.texture.height <= 0) return new Vector4(0f, 0f, 1f, 1f);
         float w = sprite.texture.width, h = sprite.texture.height;
         Rect r = sprite.rect;
         return new Vector4(r.xMin / w, r.yMin / h, r.xMax / w, r.yMax / h);
      }
   }
}

namespace UnityEngine.UI {
   public class VertexHelper {
      readonly List<Vector3> positions = new List<Vector3>();
      readonly List<int> indices = new List<int>();
      public int currentVertCount => positions.Count;
      public int currentIndexCount => indices.Count;
      public IReadOnlyList<Vector3> Positions => positions;
      public IReadOnlyList<int> Indices => indices;
      /// <summary>
      /// Keeps only the position, dropping the color and UV that Unity's VertexHelper stores.
      /// </summary>
      public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => positions.Add(position);
      public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
      public void Clear() { positions.Clear(); indices.Clear(); }
   }

   [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
   public abstract class Graphic : UIBehaviour {
      protected static Texture2D s_WhiteTexture = Texture2D.whiteTexture;
      static Material defaultMaterial;
      static readonly List<Graphic> dirty = new List<Graphic>();
      static readonly HashSet<Graphic> queued = new HashSet<Graphic>(ReferenceEqualityComparer.Instance);

      Color m_Color = Color.white;
      Material m_Material;
      bool verticesDirty;

      public VertexHelper LastMesh { get; private set; }
      public Canvas canvas => GetComponentInParent<Canvas>();
      public RectTransform rectTransform => transform as RectTransform;
      public virtual bool raycastTarget { get; set; } = true;
      public virtual Color color {
         get => m_Color;
         set {
            if (m_Color.r == value.r && m_Color.g == value.g && m_Color.b == value.b && m_Color.a == value.a) return;
            m_Color = value;
            SetVerticesDirty();
         }
      }
      public virtual Material material {
         get => m_Material ? m_Material : defaultMaterial ?? (defaultMaterial = new Material { name = "Default UI Material" });
         set { if (ReferenceEquals(m_Material, value)) return; m_Material = value; SetMaterialDirty(); }
      }
      public virtual Texture mainTexture => s_WhiteTexture;

      /// <summary>
      /// Returns the rect unchanged, while Unity pixel-snaps it on a pixel-perfect canvas.
      /// </summary>
      public Rect GetPixelAdjustedRect() => rectTransform ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);

      public virtual void SetAllDirty() { SetVerticesDirty(); SetMaterialDirty(); }
      public virtual void SetVerticesDirty() { if (!IsActive()) return; verticesDirty = true; Queue(); }
      /// <summary>
      /// Empty here, while Unity queues a material rebuild for the graphic.
      /// </summary>
      public virtual void SetMaterialDirty() { }

      void Queue() { if (queued.Add(this)) dirty.Add(this); }

      protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }

      protected virtual void OnPopulateMesh(VertexHelper vh) {
         Rect r = GetPixelAdjustedRect();
         Color32 c = color;
         vh.Clear();
         vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
         vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
         vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
         vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
         vh.AddTriangle(0, 1, 2);
         vh.AddTriangle(2, 3, 0);
      }

      internal static void RebuildAllDirty() {
         if (dirty.Count == 0) return;
         Graphic[] batch = dirty.ToArray();
         dirty.Clear();
         queued.Clear();
         foreach (Graphic g in batch) {
            if (!g || !g.isActiveAndEnabled) continue;
            if (!g.verticesDirty) continue;
            g.verticesDirty = false;
            var vh = new VertexHelper();
            try { g.OnPopulateMesh(vh); g.LastMesh = vh; }
            catch (Exception e) { Debug.LogException(e, g); }
         }
      }
   }

   public abstract class MaskableGraphic : Graphic { }

   /// <summary>
   /// No mesh override, so sprite, type, fill and aspect settings leave the rebuilt mesh a plain
   /// quad, unlike Unity's Image, which builds sliced, tiled and filled geometry.
   /// </summary>
   public class Image : MaskableGraphic {
      public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
      Sprite m_Sprite;
      Type m_Type;
      bool m_PreserveAspect;
      float m_FillAmount = 1f, m_Multiplier = 1f;

      public Sprite sprite { get => m_Sprite; set { if (ReferenceEquals(m_Sprite, value)) return; m_Sprite = value; SetAllDirty(); } }
      public Type type { get => m_Type; set { if (m_Type == value) return; m_Type = value; SetVerticesDirty(); } }
      public bool preserveAspect { get => m_PreserveAspect; set { if (m_PreserveAspect == value) return; m_PreserveAspect = value; SetVerticesDirty(); } }
      public float fillAmount { get => m_FillAmount; set { value = Mathf.Clamp01(value); if (m_FillAmount == value) return; m_FillAmount = value; SetVerticesDirty(); } }
      public float pixelsPerUnitMultiplier { get => m_Multiplier; set { m_Multiplier = Mathf.Max(0.01f, value); SetVerticesDirty(); } }
      public float pixelsPerUnit {
         get {
            Canvas c = canvas;
            return (sprite ? sprite.pixelsPerUnit : 100f) / (c ? c.referencePixelsPerUnit : 100f);
         }
      }
      public override Texture mainTexture => sprite ? sprite.texture : s_WhiteTexture;
   }

   /// <summary>
   /// Builds the same plain quad as Graphic, so no glyphs reach the mesh, and the overflow and
   /// best-fit settings change nothing here.
   /// </summary>
   public class Text : MaskableGraphic {
      string m_Text = "";
      Font m_Font;
      int m_FontSize = 14;

      public virtual string text { get => m_Text; set { value = value ?? ""; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); } }
      public Font font { get => m_Font; set { if (ReferenceEquals(m_Font, value)) return; m_Font = value; SetAllDirty(); } }
      public int fontSize { get => m_FontSize; set { if (m_FontSize == value) return; m_FontSize = value; SetVerticesDirty(); } }
      public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
      public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;
      public bool resizeTextForBestFit { get; set; }

      string[] Lines => string.IsNullOrEmpty(m_Text) ? new string[0] : m_Text.Replace("\r", "").Split('\n');
      /// <summary>
      /// An estimate of half the font size per character, with a line height of 1.15 times the font
      /// size below, and no font measured, while Unity measures glyphs with its text generator.
      /// </summary>
      public virtual float preferredWidth {
         get {
            int longest = 0;
            foreach (string line in Lines) longest = Math.Max(longest, line.Length);
            return longest * fontSize * 0.5f;
         }
      }
      public virtual float preferredHeight => Lines.Length * fontSize * 1.15f;
   }

   public class Selectable : UIBehaviour {
      public Graphic targetGraphic { get; set; }
      public bool interactable { get; set; } = true;
      public virtual bool IsInteractable() => interactable;
   }

   public class Button : Selectable, IPointerClickHandler {
      public class ButtonClickedEvent : UnityEvent { }
      public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
      public virtual void OnPointerClick(PointerEventData eventData) {
         if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
         if (!IsActive() || !IsInteractable()) return;
         onClick?.Invoke();
      }
   }

   public class Scrollbar : Selectable {
      public class ScrollEvent : UnityEvent<float> { }
      float m_Value, m_Size = 0.2f;
      public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
      public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
      public float value {
         get => m_Value;
         set { value = Mathf.Clamp01(value); if (m_Value == value) return; m_Value = value; onValueChanged?.Invoke(value); }
      }
      public virtual void SetValueWithoutNotify(float input) => m_Value = Mathf.Clamp01(input);
   }
}
