// Stand-in for the Unity player loop: the host program (Host) registers scenes and Resources assets, starts
// the game and runs frames; Engine sends the scripts' messages by reflection in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
   /// <summary>The host's side of the stand-in: what Unity's player and the Unity project would provide.</summary>
   public static class Host {
      public const int ScreenWidth = 1920, ScreenHeight = 1080;
      /// <summary>Names of the audio clips cued with PlayOneShot since the host last cleared the list.</summary>
      public static readonly List<string> Cues = new List<string>();
      /// <summary>File that PlayerPrefs.Save writes and Start reads; null keeps them in memory only.</summary>
      public static string PrefsFile;
      public static bool MobilePlatform;
      public static bool QuitRequested { get; internal set; }
      public static string ScenePath => Engine.ActiveScene > 0 ? Engine.scenePaths[Engine.ActiveScene] : null;

      internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
      internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
      static int assetDepth;
      internal static bool BuildingAssets => assetDepth > 0;

      public static void RegisterScene(string path, Action builder) => builders[path] = builder;
      public static void RegisterResource(string path, Object asset) => resources[path] = asset;
      public static void ClearRegistrations() { builders.Clear(); resources.Clear(); }

      /// <summary>Runs <paramref name="build"/> so that the GameObjects it creates are assets (prefabs), not scene objects.</summary>
      public static T Asset<T>(Func<T> build) {
         assetDepth++;
         try { return build(); } finally { assetDepth--; }
      }

      /// <summary>Starts the player the Unity way: start-up statics of <paramref name="scripts"/>, then the first scene.</summary>
      public static void Start(string firstScene, params Assembly[] scripts) {
         Engine.Reset();
         PlayerPrefs.Load();
         Cues.Clear(); QuitRequested = false;
         var methods = scripts.SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(p => p.a != null).ToList();
         foreach (var stage in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.BeforeSceneLoad })
            foreach (var p in methods.Where(p => p.a.loadType == stage)) Engine.Invoke(p.m, null);
         if (SceneManager.LoadSceneAsync(firstScene, LoadSceneMode.Single) == null) throw new InvalidOperationException("No builder for scene " + firstScene);
         Engine.LoadPendingScene();
      }

      public static void Frame() => Engine.Frame();
      public static void Run(float seconds) { for (int i = Mathf.CeilToInt(seconds * 60 - 1e-3f); i > 0; i--) Engine.Frame(); }
   }

   internal static class Engine {
      internal const int DontDestroyScene = -1;
      internal static int ActiveScene;
      internal static int CreationScene => Host.BuildingAssets ? 0 : ActiveScene;
      internal static int deferDepth;
      internal static bool Deferring => deferDepth > 0;
      internal static readonly Dictionary<int, string> scenePaths = new Dictionary<int, string>();
      internal static string pendingScene;
      internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
      static readonly List<GameObject> all = new List<GameObject>();
      static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
      static MonoBehaviour[] sorted;
      static readonly List<Object> destroyQueue = new List<Object>();
      static int nextOrder, sceneCounter;
      static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

      internal static void Reset() {
         foreach (GameObject g in all.Where(g => g && g.Live && g.transform.parent == null).ToList()) DestroyNow(g);
         all.RemoveAll(g => g.destroyed); behaviours.Clear(); sorted = null; destroyQueue.Clear(); coroutines.Clear(); scenePaths.Clear();
         pendingScene = null; deferDepth = 0;
         ActiveScene = ++sceneCounter;
         scenePaths[ActiveScene] = "";
         Time.Reset();
      }

      internal static void Register(GameObject go) => all.Add(go);
      internal static IEnumerable<GameObject> SceneObjects() => all.Where(g => g && g.Live && !g.deferred).ToList();

      // ---- messages ----
      internal static void Send(Component c, string message) {
         var key = (c.GetType(), message);
         if (!messages.TryGetValue(key, out MethodInfo m)) {
            m = null;
            for (Type t = c.GetType(); m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
               m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            messages[key] = m;
         }
         if (m != null) Invoke(m, c);
      }

      internal static void Invoke(MethodInfo m, object target) {
         try { m.Invoke(target, null); }
         catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
      }

      /// <summary>
      /// Scripts with the same DefaultExecutionOrder run in the order their components were added,
      /// which is a fixed order that Unity does not promise.
      /// </summary>
      static int Order(MonoBehaviour b) => b.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
      static MonoBehaviour[] Sorted() {
         if (sorted == null) {
            behaviours.RemoveAll(b => b.destroyed);
            sorted = behaviours.OrderBy(Order).ThenBy(b => b.order).ToArray();
         }
         return sorted;
      }

      static bool Running(Component c) => !c.destroyed && c.awoken && (!(c is Behaviour b) || b.enabled) && c.gameObject.activeInHierarchy;

      /// <summary>A component was added: tracked, and woken at once when its object is a live, active scene object.</summary>
      internal static void Added(Component c) {
         Track(c);
         GameObject go = c.gameObject;
         if (go.deferred || !go.Live || !go.activeInHierarchy) return;
         Wake(c);
      }

      internal static void Track(Component c) {
         c.order = nextOrder++;
         if (c is MonoBehaviour b) { behaviours.Add(b); sorted = null; }
      }

      static void Wake(Component c) {
         if (c.destroyed) return;
         if (!c.awoken) { c.awoken = true; if (c is MonoBehaviour) Send(c, "Awake"); }
         if (!c.destroyed && c is MonoBehaviour b && b.enabled && b.gameObject.activeInHierarchy) Send(c, "OnEnable");
      }

      static IEnumerable<GameObject> Subtree(GameObject go, bool activeOnly) {
         yield return go;
         foreach (Transform child in go.transform.children.ToArray())
            if (!activeOnly || child.gameObject.activeSelf)
               foreach (GameObject g in Subtree(child.gameObject, activeOnly)) yield return g;
      }

      /// <summary>Awake and OnEnable for what became active in the hierarchy under <paramref name="go"/>.</summary>
      internal static void Activated(GameObject go) {
         if (go.deferred || !go.Live || !go.activeInHierarchy) return;
         foreach (GameObject g in Subtree(go, true).ToList())
            foreach (Component c in g.components.ToArray()) Wake(c);
      }

      internal static void Deactivating(GameObject go) {
         if (go.activeInHierarchy) Disable(go);
      }

      internal static void ParentChanged(GameObject go, bool wasActive) {
         bool now = go.activeInHierarchy;
         if (wasActive == now) return;
         if (now) Activated(go);
         else Disable(go);
      }

      /// <summary>OnDisable (and the end of their coroutines) for the running behaviours under <paramref name="go"/>.</summary>
      static void Disable(GameObject go) {
         if (go.deferred || !go.Live) return;
         foreach (GameObject g in Subtree(go, true).ToList())
            foreach (Component c in g.components.ToArray())
               if (c is MonoBehaviour b && b.awoken && b.enabled && !b.destroyed) { Send(b, "OnDisable"); StopCoroutines(b); }
      }

      static void StopCoroutines(MonoBehaviour b) => coroutines.RemoveAll(c => c.owner == b);

      /// <summary>Ends deferral for objects a scene builder or a deferred Instantiate made: Awake/OnEnable in execution order.</summary>
      static void WakeDeferred() {
         var pending = all.Where(g => g.deferred).ToList();
         foreach (GameObject g in pending) g.deferred = false;
         var comps = pending.SelectMany(g => g.components).ToList();
         foreach (Component c in comps.Where(c => !(c is MonoBehaviour))) if (c.gameObject.activeInHierarchy) c.awoken = true;
         foreach (MonoBehaviour b in comps.OfType<MonoBehaviour>().OrderBy(Order).ThenBy(b => b.order).ToList())
            if (b.gameObject && b.gameObject.activeInHierarchy) Wake(b);
      }

      // ---- destruction ----
      internal static void QueueDestroy(Object obj) { if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj); }

      internal static void DestroyNow(Object obj) {
         if (!obj) return;
         if (obj is GameObject go) {
            if (go.activeInHierarchy && go.Live) Deactivating(go);
            foreach (GameObject g in Subtree(go, false).ToList()) {
               foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour b && b.awoken && !b.destroyed) Send(b, "OnDestroy");
               foreach (Component c in g.components) { c.destroyed = true; if (c is MonoBehaviour b) StopCoroutines(b); }
               g.destroyed = true;
            }
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            all.RemoveAll(g => g.destroyed);
            sorted = null;
         } else if (obj is Component comp) {
            if (comp is Transform) throw new InvalidOperationException("Can't destroy Transform component of " + comp.name);
            if (comp is MonoBehaviour b) {
               if (Running(b)) Send(b, "OnDisable");
               if (b.awoken) Send(b, "OnDestroy");
               StopCoroutines(b);
               sorted = null;
            }
            comp.destroyed = true;
            comp.gameObject.components.Remove(comp);
         } else obj.destroyed = true;
      }

      // ---- scenes ----
      internal static void LoadPendingScene() {
         string path = pendingScene;
         pendingScene = null;
         foreach (GameObject root in all.Where(g => g && g.transform.parent == null && g.sceneHandle == ActiveScene && ActiveScene > 0).ToList()) DestroyNow(root);
         ActiveScene = ++sceneCounter;
         scenePaths[ActiveScene] = path;
         deferDepth++;
         try { Host.builders[path](); } finally { deferDepth--; }
         WakeDeferred();
         SceneManager.RaiseLoaded(new Scene(ActiveScene));
      }

      // ---- coroutines ----
      internal static bool Step(Coroutine c) {
         c.frame = Time.frameCount;
         while (c.stack.Count > 0) {
            IEnumerator top = c.stack.Peek();
            bool more;
            try { more = top.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); return false; }
            if (!more) { c.stack.Pop(); continue; }
            if (top.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
            // Any yielded value that is not an IEnumerator, null or otherwise, resumes the routine
            // on the next frame. Unity would instead wait for the point that a YieldInstruction
            // such as WaitForEndOfFrame names.
            return true;
         }
         return false;
      }

      // ---- the frame ----
      static void ForRunning(string message, Func<MonoBehaviour, bool> when = null) {
         foreach (MonoBehaviour b in Sorted()) if (Running(b) && b.gameObject.Live && (when == null || when(b))) Send(b, message);
      }

      static void RunStarts() {
         bool again = true;
         while (again) {
            again = false;
            foreach (MonoBehaviour b in Sorted())
               if (!b.started && Running(b) && b.gameObject.Live) { b.started = true; again = true; Send(b, "Start"); }
         }
      }

      internal static void Frame() {
         Time.BeginFrame();
         if (pendingScene != null) LoadPendingScene();
         RunStarts();
         while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f) {
            Time.BeginFixed();
            RunStarts();
            ForRunning("FixedUpdate", b => b.started);
            Time.EndFixed();
         }
         RunStarts();
         ForRunning("Update", b => b.started);
         foreach (Coroutine c in coroutines.ToList()) {
            if (c.frame == Time.frameCount || !coroutines.Contains(c)) continue;
            if (!c.owner || !c.owner.gameObject.activeInHierarchy || !Step(c)) coroutines.Remove(c);
         }
         foreach (Animator a in Object.FindObjectsByType<Animator>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)) a.Update(Time.deltaTime);
         ForRunning("LateUpdate", b => b.started);
         UI.Graphic.RebuildAllDirty();
         foreach (Object o in destroyQueue.ToList()) DestroyNow(o);
         destroyQueue.Clear();
      }
   }
}
