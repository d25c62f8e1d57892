// Stand-in for Unity's scripting API: rendering, camera, canvas, animator, audio and 2D physics, written from how the scripts call them.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine {
   public class Renderer : Component {
      public bool enabled { get; set; } = true;
      public int sortingOrder { get; set; }
      public Material sharedMaterial { get; set; }
   }

   public sealed class SpriteRenderer : Renderer {
      public Sprite sprite { get; set; }
      public Color color { get; set; } = Color.white;
      public bool flipX { get; set; }
      public bool flipY { get; set; }
   }

   public sealed class Sprite : Object {
      Sprite() { }
      public Texture2D texture { get; private set; }
      public Rect rect { get; private set; }
      public Vector4 border { get; private set; }
      public float pixelsPerUnit { get; private set; } = 100f;
      /// <summary>
      /// Centered on the origin whatever the pivot, unlike Unity, where a sprite's bounds are
      /// placed by its pivot.
      /// </summary>
      public Bounds bounds => new Bounds { size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f) };

      /// <summary>
      /// The pivot argument is ignored here, while Unity stores it as the sprite's pivot.
      /// </summary>
      public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
         if (!texture) throw new ArgumentNullException(nameof(texture));
         return new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f, name = "" };
      }
   }

   public class Texture : Object {
      public int width { get; protected set; }
      public int height { get; protected set; }
   }

   public sealed class Texture2D : Texture {
      static Texture2D white;
      Texture2D() { }
      public Texture2D(int width, int height) { this.width = width; this.height = height; }
      public static Texture2D whiteTexture => white ?? (white = new Texture2D(4, 4) { name = "UnityWhite" });
   }

   public class Material : Object {
      public Material() { }
   }

   public sealed class Mesh : Object {
      readonly List<Vector3> verts = new List<Vector3>();
      readonly List<Color> vertColors = new List<Color>();
      readonly List<Vector2> uv0 = new List<Vector2>();
      readonly List<int> tris = new List<int>();
      public Mesh() { }
      Bounds bounds;
      public void SetVertices(List<Vector3> inVertices) { verts.Clear(); verts.AddRange(inVertices); }
      public void SetColors(List<Color> inColors) { vertColors.Clear(); vertColors.AddRange(inColors); }
      /// <summary>
      /// UV channels other than 0 are dropped here, while Unity keeps up to eight channels.
      /// </summary>
      public void SetUVs(int channel, List<Vector2> uvs) { if (channel != 0) return; uv0.Clear(); uv0.AddRange(uvs); }
      public void SetTriangles(List<int> triangles, int submesh) {
         foreach (int i in triangles)
            if (i < 0 || i >= verts.Count) throw new ArgumentException("Mesh.SetTriangles: some indices are referencing out of bounds vertices.");
         tris.Clear(); tris.AddRange(triangles);
      }
      public void RecalculateBounds() {
         if (verts.Count == 0) { bounds = new Bounds(); return; }
         Vector3 min = verts[0], max = verts[0];
         foreach (Vector3 v in verts) {
            min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
            max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
         }
         // Only the size is set and the center stays at zero, unlike Unity, which centers the
         // bounds between the extreme vertices.
         bounds = new Bounds { size = new Vector3(max.x - min.x, max.y - min.y, max.z - min.z) };
      }
   }

   public sealed class MeshFilter : Component {
      public Mesh sharedMesh { get; set; }
   }

   public class MeshRenderer : Renderer { }

   public sealed class Font : Object {
      public Font() { }
      public Font(string name) { this.name = name; }
   }

   public sealed class Camera : Behaviour {
      /// <summary>
      /// A fixed field of view, while Unity's Camera exposes fieldOfView as a settable property.
      /// </summary>
      const float FieldOfView = 60f;
      float? aspectValue;
      public static Camera main {
         get {
            // Returns the first active and enabled camera of any tag, unlike Unity, which only
            // picks a camera tagged MainCamera.
            foreach (Camera c in FindObjectsByType<Camera>(FindObjectsSortMode.None)) if (c.isActiveAndEnabled) return c;
            return null;
         }
      }
      public bool orthographic { get; set; }
      public float orthographicSize { get; set; } = 5f;
      public float aspect { get => aspectValue ?? (float)Host.ScreenWidth / Host.ScreenHeight; set => aspectValue = value; }

      float HalfHeightAt(float depth) => orthographic ? orthographicSize : depth * (float)Math.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);

      public Vector3 WorldToScreenPoint(Vector3 position) {
         Vector3 local = transform.InverseTransformPoint(position);
         float halfH = HalfHeightAt(local.z);
         if (halfH == 0f) return new Vector3(Host.ScreenWidth * 0.5f, Host.ScreenHeight * 0.5f, local.z);
         return new Vector3((local.x / (halfH * aspect) * 0.5f + 0.5f) * Host.ScreenWidth,
                            (local.y / halfH * 0.5f + 0.5f) * Host.ScreenHeight, local.z);
      }

      internal Vector3 ScreenToWorldPoint(Vector2 screen, float depth) {
         float halfH = HalfHeightAt(depth);
         float x = (screen.x / Host.ScreenWidth - 0.5f) * 2f * halfH * aspect;
         float y = (screen.y / Host.ScreenHeight - 0.5f) * 2f * halfH;
         return transform.TransformPoint(new Vector3(x, y, depth));
      }
   }

   public sealed class Canvas : Behaviour {
      public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
      public Camera worldCamera { get; set; }
      public float scaleFactor { get; set; } = 1f;
      public float referencePixelsPerUnit { get; set; } = 100f;
      public static void ForceUpdateCanvases() => UI.Graphic.RebuildAllDirty();
   }

   public sealed class CanvasGroup : Behaviour {
      public float alpha { get; set; } = 1f;
      public bool blocksRaycasts { get; set; } = true;
   }

   public sealed class CanvasRenderer : Component { }

   public static class Gizmos {
      public static Color color { get; set; } = Color.white;
      /// <summary>
      /// The Draw methods draw nothing here, while in Unity they draw in the Scene view when gizmos
      /// are shown.
      /// </summary>
      public static void DrawLine(Vector3 from, Vector3 to) { }
      public static void DrawWireCube(Vector3 center, Vector3 size) { }
      public static void DrawWireSphere(Vector3 center, float radius) { }
   }

   // ---- animation ----
   public class RuntimeAnimatorController : Object {
      internal readonly string[] parameterNames, stateNames;
      RuntimeAnimatorController() { parameterNames = stateNames = new string[0]; }
      public RuntimeAnimatorController(string[] parameterNames, string[] stateNames) {
         this.parameterNames = (string[])(parameterNames ?? new string[0]).Clone();
         this.stateNames = (string[])(stateNames ?? new string[0]).Clone();
      }
      internal string FindState(int hash) {
         foreach (string s in stateNames)
            if (Animator.StringToHash(s) == hash || Animator.StringToHash("Base Layer." + s) == hash) return s;
         return null;
      }
   }

   public class AnimatorControllerParameter {
      internal AnimatorControllerParameter(string name) { this.name = name; }
      public string name { get; }
      public int nameHash => Animator.StringToHash(name);
   }

   public struct AnimatorStateInfo {
      readonly int shortHash;
      readonly float time;
      internal AnimatorStateInfo(int shortHash, float time) { this.shortHash = shortHash; this.time = time; }
      public int shortNameHash => shortHash;
      public float normalizedTime => time;
   }

   public class Animator : Behaviour {
      RuntimeAnimatorController controller;
      readonly Dictionary<int, float> floats = new Dictionary<int, float>();
      readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
      readonly Dictionary<int, bool> triggers = new Dictionary<int, bool>();
      int stateHash;
      float stateTime;

      public RuntimeAnimatorController runtimeAnimatorController {
         get => controller;
         set {
            if (ReferenceEquals(controller, value)) return;
            controller = value;
            floats.Clear(); bools.Clear(); triggers.Clear();
            stateHash = controller && controller.stateNames.Length > 0 ? StringToHash(controller.stateNames[0]) : 0;
            stateTime = 0f;
         }
      }
      public float speed { get; set; } = 1f;
      public AnimatorControllerParameter[] parameters {
         get {
            if (!controller) return new AnimatorControllerParameter[0];
            return Array.ConvertAll(controller.parameterNames, n => new AnimatorControllerParameter(n));
         }
      }

      public void SetFloat(int id, float value) => floats[id] = value;
      public void SetBool(int id, bool value) => bools[id] = value;
      public void SetTrigger(int id) => triggers[id] = true;
      public void ResetTrigger(int id) => triggers[id] = false;

      public bool HasState(int layerIndex, int stateID) => layerIndex == 0 && controller && controller.FindState(stateID) != null;

      /// <summary>
      /// The layer argument is ignored here.
      /// </summary>
      public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) {
         string state = controller ? controller.FindState(stateNameHash) : null;
         if (state == null) { Debug.LogWarning("Animator.Play: State could not be found", this); return; }
         stateHash = StringToHash(state);
         stateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
      }

      public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(stateHash, stateTime);

      /// <summary>
      /// Adds seconds straight to the normalized time, so it counts seconds rather than loops of
      /// the state's length as Unity's normalizedTime does.
      /// </summary>
      public void Update(float deltaTime) { if (controller) stateTime += deltaTime * speed; }

      public static int StringToHash(string name) {
         uint crc = 0xFFFFFFFFu;
         foreach (byte b in Encoding.UTF8.GetBytes(name ?? "")) {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
         }
         return unchecked((int)~crc);
      }
   }

   // ---- audio ----
   public sealed class AudioClip : Object {
      AudioClip() { }
      public int samples { get; private set; }
      public int channels { get; private set; }
      public int frequency { get; private set; }
      public float length => frequency > 0 ? (float)samples / frequency : 0f;
      public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
         new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
   }

   public class AudioBehaviour : Behaviour { }

   public sealed class AudioSource : AudioBehaviour {
      bool playing;
      float startedAt;
      public AudioClip clip { get; set; }
      public bool loop { get; set; }
      public bool mute { get; set; }
      public bool playOnAwake { get; set; } = true;
      public float spatialBlend { get; set; }
      public float volume { get; set; } = 1f;
      public bool isPlaying => playing && clip && isActiveAndEnabled && (loop || clip.length <= 0f || Time.unscaledTime - startedAt < clip.length);

      public void Play() {
         if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source", this); return; }
         playing = true;
         startedAt = Time.unscaledTime;
      }
      public void Stop() => playing = false;
      public void PlayOneShot(AudioClip clip, float volumeScale = 1f) {
         if (!clip) { Debug.LogWarning("PlayOneShot was called with a null AudioClip.", this); return; }
         if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source", this); return; }
         // Only records the clip name in Host.Cues, so no sound is played and volumeScale is
         // ignored.
         Host.Cues.Add(clip.name);
      }
   }

   // ---- 2D physics ----
   public class Collider2D : Behaviour {
      public bool isTrigger { get; set; }
      public Vector2 offset { get; set; }
   }

   public sealed class CircleCollider2D : Collider2D {
      public float radius { get; set; } = 0.5f;
   }

   public sealed class BoxCollider2D : Collider2D {
      public Vector2 size { get; set; } = new Vector2(1f, 1f);
   }

   public struct ContactFilter2D {
      public bool useTriggers;
      public bool useLayerMask;
      public bool useDepth;
   }

   public static class Physics2D {
      public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, List<Collider2D> results) {
         if (results == null) throw new ArgumentNullException(nameof(results));
         results.Clear();
         foreach (Collider2D c in Object.FindObjectsByType<Collider2D>(FindObjectsSortMode.None)) {
            // Layer mask and depth filtering are ignored even when useLayerMask or useDepth is
            // set, unlike Unity's ContactFilter2D.
            if (!c.isActiveAndEnabled || (c.isTrigger && !contactFilter.useTriggers)) continue;
            if (Overlaps(c, point, radius)) results.Add(c);
         }
         return results.Count;
      }

      static bool Overlaps(Collider2D c, Vector2 point, float radius) {
         Vector2 center = c.transform.TransformPoint(c.offset);
         Vector3 scale = c.transform.lossyScale;
         float sx = Math.Abs(scale.x), sy = Math.Abs(scale.y);
         float dx = point.x - center.x, dy = point.y - center.y;
         if (c is CircleCollider2D circle) {
            float reach = circle.radius * Math.Max(sx, sy) + radius;
            return dx * dx + dy * dy <= reach * reach;
         }
         // The box is treated as aligned to the world axes, so the transform's rotation is
         // ignored, unlike Unity.
         if (c is BoxCollider2D box) {
            float hx = box.size.x * sx * 0.5f, hy = box.size.y * sy * 0.5f;
            float ox = dx - Mathf.Clamp(dx, -hx, hx), oy = dy - Mathf.Clamp(dy, -hy, hy);
            return ox * ox + oy * oy <= radius * radius;
         }
         return false;
      }

      public static void SyncTransforms() { }
   }
}
