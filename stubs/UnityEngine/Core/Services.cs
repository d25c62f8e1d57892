// Stand-in for Unity's scripting API: Time, Debug, Application, Resources, PlayerPrefs, JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine {
   public static class Time {
      const float Frame = 1f / 60f;
      static float fixedStep = 0.02f, frameTime, fixedClock;
      static bool inFixed;
      public static int frameCount { get; private set; }
      public static float time => inFixed ? fixedClock : frameTime;
      public static float unscaledTime => frameTime;
      /// <summary>
      /// Every frame lasts exactly 1/60 s here, unlike Unity, which measures the real time between
      /// frames; there is no timeScale either.
      /// </summary>
      public static float deltaTime => inFixed ? fixedStep : frameCount > 0 ? Frame : 0;
      public static float unscaledDeltaTime => frameCount > 0 ? Frame : 0;
      public static float fixedTime => fixedClock;
      public static float fixedDeltaTime { get => fixedStep; set => fixedStep = value; }

      internal static void Reset() { frameCount = 0; frameTime = 0; fixedClock = 0; fixedStep = 0.02f; inFixed = false; }
      internal static void BeginFrame() { frameCount++; frameTime = frameCount * Frame; }
      internal static void BeginFixed() { fixedClock += fixedStep; inFixed = true; }
      internal static void EndFixed() => inFixed = false;
   }

   public static class Debug {
      static void Write(string kind, object message) => Console.Error.WriteLine(kind + ": " + message);
      public static void LogError(object message) => Write("Error", message);
      /// <summary>
      /// The context object is ignored, and every message goes to standard error as a line made of
      /// its kind and the message text.
      /// </summary>
      public static void LogError(object message, Object context) => Write("Error", message);
      public static void LogWarning(object message) => Write("Warning", message);
      public static void LogWarning(object message, Object context) => Write("Warning", message);
      public static void LogException(Exception exception) => Write("Exception", exception);
      public static void LogException(Exception exception, Object context) => Write("Exception", exception);
   }

   public static class Application {
      /// <summary>
      /// This always gives true here, even where Unity would report false, as in edit mode.
      /// </summary>
      public static bool isPlaying => true;
      public static bool isMobilePlatform => Host.MobilePlatform;
      public static void Quit() => Host.QuitRequested = true;
   }

   public static class Resources {
      public static T Load<T>(string path) where T : Object =>
         Host.resources.TryGetValue(path, out Object asset) && asset is T t ? t : null;
      public static T[] LoadAll<T>(string path) where T : Object =>
         Host.resources.Where(p => p.Key.StartsWith(path + "/", StringComparison.Ordinal) || p.Key == path)
            .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Value).OfType<T>().ToArray();
   }

   public static class PlayerPrefs {
      static readonly Dictionary<string, string> values = new Dictionary<string, string>();

      public static int GetInt(string key, int defaultValue) =>
         values.TryGetValue(key, out string v) && v.StartsWith("i:") && int.TryParse(v.Substring(2), out int i) ? i : defaultValue;
      public static string GetString(string key, string defaultValue) =>
         values.TryGetValue(key, out string v) && v.StartsWith("s:") ? v.Substring(2) : defaultValue;
      public static void SetInt(string key, int value) => values[key] = "i:" + value;
      public static void SetString(string key, string value) => values[key] = "s:" + value;

      public static void Save() {
         if (Host.PrefsFile == null) return;
         File.WriteAllLines(Host.PrefsFile, values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
      }

      internal static void Load() {
         values.Clear();
         if (Host.PrefsFile == null || !File.Exists(Host.PrefsFile)) return;
         foreach (string line in File.ReadAllLines(Host.PrefsFile)) {
            string[] parts = line.Split('\t');
            if (parts.Length == 2) values[Uri.UnescapeDataString(parts[0])] = Uri.UnescapeDataString(parts[1]);
         }
      }
   }

   /// <summary>JSON of the fields Unity serializes: public ones and [SerializeField] ones.</summary>
   public static class JsonUtility {
      static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

      internal static IEnumerable<FieldInfo> SerializedFields(Type type) {
         var result = new List<FieldInfo>();
         for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
               if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) result.Add(f);
         return result;
      }

      public static string ToJson(object obj) => obj == null ? "" : ToNode(obj).ToJsonString();

      static JsonNode ToNode(object value) {
         if (value == null) return null;
         Type type = value.GetType();
         if (type.IsPrimitive || value is string || type.IsEnum || value is decimal) return JsonValue.Create(JsonSerializer.SerializeToElement(value, type, Options));
         if (value is IList list) { var array = new JsonArray(); foreach (object item in list) array.Add(ToNode(item)); return array; }
         var node = new JsonObject();
         foreach (FieldInfo f in SerializedFields(type)) node[f.Name] = ToNode(f.GetValue(value));
         return node;
      }

      public static T FromJson<T>(string json) {
         if (string.IsNullOrEmpty(json)) return default;
         JsonNode node;
         try { node = JsonNode.Parse(json); }
         catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
         if (!(node is JsonObject obj)) throw new ArgumentException("JSON must represent an object type.");
         return (T)FromNode(obj, typeof(T));
      }

      static object FromNode(JsonNode node, Type type) {
         if (node == null) return null;
         if (!(node is JsonObject obj) || type.IsPrimitive || type == typeof(string) || type.IsArray || typeof(IList).IsAssignableFrom(type)) {
            try { return node.Deserialize(type, Options); }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException) { throw new ArgumentException("JSON value does not fit " + type.Name, e); }
         }
         object result = Activator.CreateInstance(type, true);
         foreach (FieldInfo f in SerializedFields(type))
            if (obj.TryGetPropertyValue(f.Name, out JsonNode value)) f.SetValue(result, FromNode(value, f.FieldType));
         return result;
      }
   }
}
