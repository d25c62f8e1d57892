// Stand-in for Unity's scripting API (object model): Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject. Written from the way the game's scripts call them; no engine behind it but Core/Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {
   public class Object {
      string objectName;
      internal bool destroyed;

      /// <summary>A component's name is its GameObject's name, as in Unity.</summary>
      public string name {
         get => this is Component c && c.owner != null ? c.owner.name : objectName;
         set { if (this is Component c && c.owner != null) c.owner.name = value; else objectName = value; }
      }

      public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
      public static bool operator ==(Object a, Object b) {
         bool aliveA = a, aliveB = b;
         if (!aliveA || !aliveB) return aliveA == aliveB;
         return ReferenceEquals(a, b);
      }
      public static bool operator !=(Object a, Object b) => !(a == b);
      public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
      public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
      /// <summary>
      /// Unity prints a component with its GameObject's name and the full type name. This prints
      /// only the short type name, and for a component an empty name, because setting a component's
      /// name writes to its GameObject and leaves the component's own name null.
      /// </summary>
      public override string ToString() => (objectName ?? "") + " (" + GetType().Name + ")";

      public static void Destroy(Object obj) { if (obj) Engine.QueueDestroy(obj); }
      public static void DestroyImmediate(Object obj) { if (obj) Engine.DestroyNow(obj); }
      public static void DontDestroyOnLoad(Object target) {
         GameObject go = target as GameObject ?? (target as Component)?.gameObject;
         if (!go) return;
         Transform root = go.transform;
         while (root.parent) root = root.parent;
         root.gameObject.sceneHandle = Engine.DontDestroyScene;
      }

      public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
      public static T Instantiate<T>(T original, Transform parent) where T : Object {
         if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
         return Cloner.Clone(original, parent);
      }

      public static T FindAnyObjectByType<T>() where T : Object {
         T[] all = FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
         return all.Length > 0 ? all[0] : null;
      }
      public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
      /// <summary>
      /// The sortMode argument is ignored, and results always come in GameObject creation order,
      /// each object followed by its components. Unity sorts by instance ID when asked for
      /// FindObjectsSortMode.InstanceID.
      /// </summary>
      public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object {
         var result = new List<T>();
         foreach (GameObject go in Engine.SceneObjects()) {
            if (findObjectsInactive != FindObjectsInactive.Include && !go.activeInHierarchy) continue;
            if (go is T self) result.Add(self);
            foreach (Component c in go.components)
               if (c is T t && !c.destroyed) result.Add(t);
         }
         return result.ToArray();
      }
   }

   public class ScriptableObject : Object {
      public static T CreateInstance<T>() where T : ScriptableObject {
         T result = (T)Activator.CreateInstance(typeof(T), true);
         result.name = typeof(T).Name;
         return result;
      }
   }

   public sealed class GameObject : Object {
      internal readonly List<Component> components = new List<Component>();
      internal Transform transformComponent;
      internal int sceneHandle;
      internal bool deferred;
      bool active = true;

      public GameObject(string name) {
         this.name = name;
         sceneHandle = Engine.CreationScene;
         deferred = Engine.Deferring;
         transformComponent = new Transform();
         Attach(transformComponent);
         Engine.Register(this);
      }

      internal GameObject(string name, bool bare) { this.name = name; }

      public Transform transform => transformComponent;
      public bool activeSelf => active;
      public bool activeInHierarchy => active && (transformComponent.parent == null || transformComponent.parent.gameObject.activeInHierarchy);
      public Scene scene {
         get {
            Transform root = transformComponent;
            while (root.parent != null) root = root.parent;
            return new Scene(root.gameObject.sceneHandle);
         }
      }
      internal bool Live => scene.handle > 0 || scene.handle == Engine.DontDestroyScene;

      internal void Attach(Component c) { c.owner = this; components.Add(c); }

      public void SetActive(bool value) {
         if (value == active) return;
         if (!value) Engine.Deactivating(this);
         active = value;
         if (value) Engine.Activated(this);
      }

      public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

      internal Component AddComponent(Type type) {
         foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            foreach (Type needed in new[] { req.m_Type0, req.m_Type1 })
               if (needed != null && GetComponent(needed) == null) AddComponent(needed);
         if (type == typeof(RectTransform) || type == typeof(Transform)) {
            if (type == typeof(RectTransform) && !(transformComponent is RectTransform)) ReplaceTransform(new RectTransform());
            return transformComponent;
         }
         var c = (Component)Activator.CreateInstance(type, true);
         Attach(c);
         Engine.Added(c);
         return c;
      }

      void ReplaceTransform(RectTransform rect) {
         Transform old = transformComponent;
         rect.CopyFrom(old);
         components[components.IndexOf(old)] = rect;
         rect.owner = this;
         transformComponent = rect;
         old.destroyed = true;
      }

      internal Component GetComponent(Type type) {
         foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
         return null;
      }
      public T GetComponent<T>() => GetComponent(typeof(T)) is T t ? t : default;
      public T GetComponentInChildren<T>(bool includeInactive) => transformComponent.GetComponentInChildren<T>(includeInactive);
      public T[] GetComponentsInChildren<T>(bool includeInactive) => transformComponent.GetComponentsInChildren<T>(includeInactive);
   }

   public class Component : Object {
      internal GameObject owner;
      internal bool awoken, started;
      internal int order;

      public GameObject gameObject => owner;
      public Transform transform => owner.transformComponent;

      public T GetComponent<T>() => owner.GetComponent<T>();
      public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
      public T GetComponentInChildren<T>(bool includeInactive) {
         T[] all = GetComponentsInChildren<T>(includeInactive);
         return all.Length > 0 ? all[0] : default;
      }
      public T GetComponentInParent<T>() {
         for (Transform t = transform; t != null; t = t.parent)
            if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is T found) return found;
         return default;
      }
      public T[] GetComponentsInChildren<T>(bool includeInactive) {
         var result = new List<T>();
         Collect(transform, includeInactive, result);
         return result.ToArray();
      }
      static void Collect<T>(Transform t, bool includeInactive, List<T> result) {
         if (!includeInactive && !t.gameObject.activeInHierarchy) return;
         foreach (Component c in t.gameObject.components) if (c is T found && !c.destroyed) result.Add(found);
         foreach (Transform child in t.children) Collect(child, includeInactive, result);
      }
   }

   public class Behaviour : Component {
      bool isEnabled = true;
      public bool enabled {
         get => isEnabled;
         set {
            if (value == isEnabled) return;
            bool wasRunning = awoken && gameObject.activeInHierarchy && isEnabled;
            isEnabled = value;
            if (!awoken || !gameObject.activeInHierarchy || owner.deferred) return;
            if (value) Engine.Send(this, "OnEnable");
            else if (wasRunning) Engine.Send(this, "OnDisable");
         }
      }
      public bool isActiveAndEnabled => isEnabled && owner != null && gameObject.activeInHierarchy;
   }

   public sealed class Coroutine {
      internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
      internal MonoBehaviour owner;
      internal int frame;
   }

   public class MonoBehaviour : Behaviour {
      public Coroutine StartCoroutine(IEnumerator routine) {
         var c = new Coroutine { owner = this };
         c.stack.Push(routine);
         if (Engine.Step(c)) Engine.coroutines.Add(c);
         return c;
      }
   }
}
