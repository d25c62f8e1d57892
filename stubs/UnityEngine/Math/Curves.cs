// Stand-in for Unity's scripting API (UnityEngine): AnimationCurve, Keyframe and Random.
using System;

namespace UnityEngine {
   public struct Keyframe {
      internal float time;
      internal float value;
      internal float inTangent;
      internal float outTangent;

      public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
      public Keyframe(float time, float value, float inTangent, float outTangent) {
         this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
      }
   }

   public class AnimationCurve {
      private readonly Keyframe[] keys;

      public AnimationCurve(params Keyframe[] keys) {
         this.keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
         Array.Sort(this.keys, (p, q) => p.time.CompareTo(q.time));
      }

      public int length => keys.Length;

      public float Evaluate(float time) {
         int n = keys.Length;
         if (n == 0) return 0f;
         if (time <= keys[0].time) return keys[0].value;
         if (time >= keys[n - 1].time) return keys[n - 1].value;
         int i = 0;
         while (time >= keys[i + 1].time) i++;
         Keyframe k0 = keys[i], k1 = keys[i + 1];
         float dt = k1.time - k0.time;
         if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
         float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
         return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
            + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
      }
   }

   public sealed class Random {
      /// <summary>
      /// Values come from an unseeded System.Random, not from Unity's own generator, so the
      /// sequence differs between runs.
      /// </summary>
      private static readonly System.Random rng = new System.Random();

      public static int Range(int minInclusive, int maxExclusive) =>
         maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
   }
}
