// Small helpers with which the scene builders create what a Unity scene file would hold.
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon.Player {
   /// <summary>
   /// Every helper here funnels through Node, so each created object gets its name and, when a
   /// parent is given, is attached under it before any component is added.
   /// </summary>
   public static class Build {
      public static GameObject Node(string name, Transform parent = null) {
         var go = new GameObject(name);
         // The Unity bool conversion on the Transform treats a null or destroyed parent as false,
         // so such a node stays at the scene root. SetParent with false keeps the node's local
         // values instead of adjusting them to hold its world position.
         if (parent) go.transform.SetParent(parent, false);
         return go;
      }

      public static T Add<T>(string name, Transform parent = null) where T : Component => Node(name, parent).AddComponent<T>();

      /// <summary>A UI object (RectTransform) under <paramref name="parent"/>, stretched over it unless a size is given.</summary>
      public static RectTransform Rect(string name, Transform parent, float width = -1, float height = -1) {
         var rect = Node(name, parent).AddComponent<RectTransform>();
         // A negative width selects stretch mode, and height is then ignored. Anchors 0..1 with a
         // zero sizeDelta make the rect cover its parent exactly. Any width of zero or more keeps
         // the default anchors and uses width by height as a fixed size.
         if (width < 0) { rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.sizeDelta = Vector2.zero; }
         else rect.sizeDelta = new Vector2(width, height);
         return rect;
      }

      public static T Ui<T>(string name, Transform parent, float width = -1, float height = -1) where T : Component =>
         Rect(name, parent, width, height).gameObject.AddComponent<T>();

      public static Canvas Canvas(string name) {
         var canvas = Add<Canvas>(name);
         // The canvas node comes from Add, which only gives it the GameObject's own transform, so
         // a RectTransform is added here to make the canvas root a UI rect like the children built
         // under it.
         canvas.gameObject.AddComponent<RectTransform>();
         return canvas;
      }

      /// <summary>
      /// Unlike Rect, a label defaults to a fixed 400 by 60 size, so it stretches over its parent
      /// only when a negative width is passed.
      /// </summary>
      public static Text Label(string name, Transform parent, string text = "", float width = 400, float height = 60) {
         var label = Ui<Text>(name, parent, width, height);
         label.text = text;
         return label;
      }

      public static Image Image(string name, Transform parent, float width = -1, float height = -1) => Ui<Image>(name, parent, width, height);

      /// <summary>A button with an image and a child "Label" text.</summary>
      public static Button Button(string name, Transform parent, string text = null, float width = 320, float height = 96) {
         // The button's Image is its target graphic. The child text is named "Label" and gets the
         // button's own size. GameScene finds it by that name, so a button built with null text
         // has no such child.
         var image = Image(name, parent, width, height);
         var button = image.gameObject.AddComponent<Button>();
         button.targetGraphic = image;
         if (text != null) Label("Label", image.transform, text, width, height);
         return button;
      }
   }
}
