// Stand-in for Unity's scripting API: Transform and RectTransform (parenting, local/world space, rect layout).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
   public class Transform : Component, IEnumerable {
      internal readonly List<Transform> children = new List<Transform>();
      Transform parentTransform;
      internal Vector3 localPos;
      Quaternion localRot = Quaternion.identity;
      Vector3 scale = Vector3.one;

      internal void CopyFrom(Transform old) {
         parentTransform = old.parentTransform;
         if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
         children.AddRange(old.children);
         foreach (Transform child in children) child.parentTransform = this;
         localPos = old.localPos; localRot = old.localRot; scale = old.scale;
      }

      internal void ClearParent() => parentTransform = null;
      public Transform parent { get => parentTransform; set => SetParent(value, true); }
      public int childCount => children.Count;
      public Transform GetChild(int index) => children[index];
      public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();

      public virtual Vector3 localPosition { get => localPos; set => localPos = value; }
      public Quaternion localRotation { get => localRot; set => localRot = value; }
      public Vector3 localScale { get => scale; set => scale = value; }

      public Vector3 position {
         get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
         set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
      }
      public Quaternion rotation {
         get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
         set => localRot = parentTransform == null ? value : Inverse(parentTransform.rotation) * value;
      }
      public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }
      /// <summary>
      /// lossyScale here is the component-wise product of the scales up the parent chain, with
      /// rotations ignored; Unity derives it from the world matrix, so under a rotated parent with
      /// non-uniform scale the two give different results.
      /// </summary>
      public Vector3 lossyScale => parentTransform == null ? scale : Vector3.Scale(parentTransform.lossyScale, scale);

      public Vector3 TransformPoint(Vector3 p) {
         Vector3 local = localPosition + localRot * Vector3.Scale(scale, p);
         return parentTransform == null ? local : parentTransform.TransformPoint(local);
      }
      public Vector3 InverseTransformPoint(Vector3 p) {
         Vector3 inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
         Vector3 v = Inverse(localRot) * (inParent - localPosition);
         return new Vector3(Divide(v.x, scale.x), Divide(v.y, scale.y), Divide(v.z, scale.z));
      }
      static float Divide(float a, float b) => b == 0 ? 0 : a / b;
      static Quaternion Inverse(Quaternion q) => new Quaternion { x = -q.x, y = -q.y, z = -q.z, w = q.w };

      public void SetParent(Transform newParent, bool worldPositionStays) {
         if (newParent == parentTransform) return;
         Vector3 worldPos = position; Quaternion worldRot = rotation; Vector3 worldScale = lossyScale;
         bool wasActive = gameObject.activeInHierarchy;
         int oldScene = gameObject.scene.handle;
         if (parentTransform != null) parentTransform.children.Remove(this);
         gameObject.sceneHandle = newParent == null ? oldScene : 0;
         parentTransform = newParent;
         if (newParent != null) newParent.children.Add(this);
         if (worldPositionStays) {
            position = worldPos; rotation = worldRot;
            Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
            scale = new Vector3(Divide(worldScale.x, ps.x), Divide(worldScale.y, ps.y), Divide(worldScale.z, ps.z));
         }
         Engine.ParentChanged(gameObject, wasActive);
      }

      public Transform Find(string path) {
         Transform current = this;
         foreach (string part in path.Split('/')) {
            Transform next = null;
            foreach (Transform child in current.children) if (child.gameObject.name == part) { next = child; break; }
            if (next == null) return null;
            current = next;
         }
         return current;
      }
   }

   public sealed class RectTransform : Transform {
      public enum Axis { Horizontal = 0, Vertical = 1 }

      Vector2 anchorMinValue = new Vector2(.5f, .5f), anchorMaxValue = new Vector2(.5f, .5f), pivotValue = new Vector2(.5f, .5f);
      Vector2 sizeDeltaValue = new Vector2(100, 100), anchored;

      public Vector2 anchorMin { get => anchorMinValue; set => anchorMinValue = value; }
      public Vector2 anchorMax { get => anchorMaxValue; set => anchorMaxValue = value; }
      public Vector2 pivot { get => pivotValue; set => pivotValue = value; }
      public Vector2 sizeDelta { get => sizeDeltaValue; set => sizeDeltaValue = value; }
      public Vector2 anchoredPosition { get => anchored; set => anchored = value; }

      Rect ParentRect {
         get {
            if (parent is RectTransform p) return p.rect;
            if (gameObject.GetComponent<Canvas>() is Canvas canvas) {
               float s = canvas.scaleFactor > 0 ? canvas.scaleFactor : 1;
               return new Rect(0, 0, Host.ScreenWidth / s, Host.ScreenHeight / s);
            }
            return new Rect(0, 0, 0, 0);
         }
      }
      bool IsScreenRoot => !(parent is RectTransform) && gameObject.GetComponent<Canvas>() != null;

      public Rect rect {
         get {
            Rect p = ParentRect;
            if (IsScreenRoot) return new Rect(-p.width * pivotValue.x, -p.height * pivotValue.y, p.width, p.height);
            Vector2 size = new Vector2(p.width * (anchorMaxValue.x - anchorMinValue.x), p.height * (anchorMaxValue.y - anchorMinValue.y)) + sizeDeltaValue;
            return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
         }
      }

      Vector2 AnchorReference {
         get {
            Rect p = ParentRect;
            return new Vector2(p.xMin + p.width * (anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x),
                               p.yMin + p.height * (anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y));
         }
      }

      public override Vector3 localPosition {
         get { if (IsScreenRoot) return new Vector3(Host.ScreenWidth * pivotValue.x, Host.ScreenHeight * pivotValue.y, 0); Vector2 a = AnchorReference + anchored; return new Vector3(a.x, a.y, localPos.z); }
         set { localPos = value; if (!IsScreenRoot) anchored = (Vector2)value - AnchorReference; }
      }

      public Vector2 offsetMin {
         get => anchored - Vector2.Scale(sizeDeltaValue, pivotValue);
         set { Vector2 max = offsetMax; sizeDeltaValue = max - value; anchored = value + Vector2.Scale(sizeDeltaValue, pivotValue); }
      }
      public Vector2 offsetMax {
         get => anchored + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue);
         set { Vector2 min = offsetMin; sizeDeltaValue = value - min; anchored = min + Vector2.Scale(sizeDeltaValue, pivotValue); }
      }

      public void SetSizeWithCurrentAnchors(Axis axis, float size) {
         Rect p = ParentRect;
         if (axis == Axis.Horizontal) sizeDeltaValue.x = size - p.width * (anchorMaxValue.x - anchorMinValue.x);
         else sizeDeltaValue.y = size - p.height * (anchorMaxValue.y - anchorMinValue.y);
      }
   }
}
