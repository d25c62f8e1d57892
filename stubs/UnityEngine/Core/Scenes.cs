// Stand-in for Unity's scripting API: UnityEngine.SceneManagement. A scene is what the host's builder for its path creates.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine {
   public class AsyncOperation { }
}

namespace UnityEngine.SceneManagement {
   public enum LoadSceneMode { Single = 0 }

   public struct Scene {
      internal readonly int handle;
      internal Scene(int handle) { this.handle = handle; }
      public GameObject[] GetRootGameObjects() {
         int h = handle;
         return Engine.SceneObjects().Where(g => g.transform.parent == null && g.sceneHandle == h).ToArray();
      }
      public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
      public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
      public override bool Equals(object other) => other is Scene s && s.handle == handle;
      public override int GetHashCode() => handle;
   }

   public static class SceneManager {
      public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

      /// <summary>Null when the host registered no builder for the path; else the load happens at the start of the next frame.</summary>
      public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
         if (sceneName == null || !Host.builders.ContainsKey(sceneName)) return null;
         Engine.pendingScene = sceneName;
         return new AsyncOperation();
      }

      public static void MoveGameObjectToScene(GameObject go, Scene scene) {
         if (go.transform.parent == null) go.sceneHandle = scene.handle;
      }

      internal static void RaiseLoaded(Scene scene) {
         foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded?.GetInvocationList() ?? new System.Delegate[0]) {
            try { handler(scene, LoadSceneMode.Single); } catch (System.Exception e) { Debug.LogException(e); }
         }
      }
   }
}
