// Stand-in for Unity's Instantiate: a deep copy of a GameObject with its children and components, in which
// references to objects inside the copied hierarchy point at the copies. Game scripts keep the fields Unity
// serializes (public or [SerializeField]); runtime state starts fresh, as it does in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine {
   internal static class Cloner {
      static readonly string[] Bookkeeping = { "awoken", "started", "order", "destroyed", "sceneHandle", "deferred", "owner" };
      static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

      static FieldInfo[] Fields(Type type) {
         if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
         var result = new List<FieldInfo>();
         for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
            bool engine = t.Assembly == typeof(Object).Assembly;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
               if (engine ? !Bookkeeping.Contains(f.Name) && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                          : JsonUtility.SerializedFields(t).Contains(f)) result.Add(f);
         }
         return fieldCache[type] = result.ToArray();
      }

      internal static T Clone<T>(T original, Transform parent) where T : Object {
         var map = new Dictionary<Object, Object>();
         GameObject source = original as GameObject ?? (original as Component)?.gameObject;
         if (source == null) {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            map[original] = copy;
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            return (T)copy;
         }
         var objects = new List<GameObject>();
         MapTree(source, map, objects);
         foreach (var pair in map.ToList()) CopyFields(pair.Key, pair.Value, map);
         GameObject root = (GameObject)map[source];
         root.name = source.name + "(Clone)";
         root.transform.ClearParent();
         foreach (GameObject g in objects) { g.deferred = Engine.Deferring; Engine.Register(g); foreach (Component c in g.components) Engine.Track(c); }
         root.sceneHandle = Engine.CreationScene;
         if (parent != null) root.transform.SetParent(parent, false);
         if (!root.deferred) Engine.Activated(root);
         return (T)map[original];
      }

      static void MapTree(GameObject go, Dictionary<Object, Object> map, List<GameObject> objects) {
         var copy = new GameObject(go.name, true);
         map[go] = copy;
         objects.Add(copy);
         foreach (Component c in go.components) map[c] = (Object)Activator.CreateInstance(c.GetType(), true);
         foreach (Transform child in go.transform.children) MapTree(child.gameObject, map, objects);
      }

      static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
         foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), map));
         if (to is Component c) c.owner = (GameObject)map[((Component)from).gameObject];
      }

      static object Copy(object value, Dictionary<Object, Object> map) {
         switch (value) {
            case null: return null;
            case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
            case string _: return value;
            // Every UnityEvent in the copy starts empty in this stub, so listeners set up in the
            // inspector are lost. Unity's Instantiate copies those persistent listeners.
            case UnityEventBase e: return Activator.CreateInstance(e.GetType(), true);
            case Array array: {
               Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
               for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
               return copy;
            }
            case IList list when value.GetType().IsGenericType: {
               var copy = (IList)Activator.CreateInstance(value.GetType());
               foreach (object item in list) copy.Add(Copy(item, map));
               return copy;
            }
            // Dictionaries are copied here, while Unity does not serialize them, so in Unity a
            // clone's dictionary field keeps only its initial value.
            case IDictionary dict: {
               var copy = (IDictionary)Activator.CreateInstance(value.GetType());
               foreach (DictionaryEntry entry in dict) copy[entry.Key] = Copy(entry.Value, map);
               return copy;
            }
         }
         Type type = value.GetType();
         if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == typeof(Object).Assembly) return value;
         object result = Activator.CreateInstance(type, true);
         CopyFields(value, result, map);
         return result;
      }
   }
}
