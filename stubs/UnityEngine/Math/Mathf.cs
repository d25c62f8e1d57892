// Stand-in for Unity's scripting API (UnityEngine): Mathf.
using System;

namespace UnityEngine {
   public struct Mathf {
      public const float PI = (float)Math.PI;
      public const float Deg2Rad = (float)(Math.PI / 180.0);

      public static float Abs(float f) => Math.Abs(f);
      public static float Ceil(float f) => (float)Math.Ceiling(f);
      public static int CeilToInt(float f) => (int)Math.Ceiling(f);
      public static int FloorToInt(float f) => (int)Math.Floor(f);
      public static float Round(float f) => (float)Math.Round(f);
      public static float Sqrt(float f) => (float)Math.Sqrt(f);
      public static float Pow(float f, float p) => (float)Math.Pow(f, p);
      public static float Exp(float power) => (float)Math.Exp(power);
      public static float Sin(float f) => (float)Math.Sin(f);
      public static float Cos(float f) => (float)Math.Cos(f);

      public static float Max(float a, float b) => a > b ? a : b;
      public static int Max(int a, int b) => a > b ? a : b;
      public static float Min(float a, float b) => a < b ? a : b;
      public static int Min(int a, int b) => a < b ? a : b;
      public static float Min(params float[] values) {
         if (values.Length == 0) return 0f;
         float m = values[0];
         for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
         return m;
      }

      public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
      public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
      public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

      public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
      public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

      public static float SmoothStep(float from, float to, float t) {
         t = Clamp01(t);
         t = -2f * t * t * t + 3f * t * t;
         return to * t + from * (1f - t);
      }

      public static float MoveTowards(float current, float target, float maxDelta) {
         if (Math.Abs(target - current) <= maxDelta) return target;
         // A NaN target throws here, because Math.Sign throws ArithmeticException for NaN; Unity's
         // Mathf.Sign gives -1 for NaN instead.
         return current + Math.Sign(target - current) * maxDelta;
      }

      public static float Repeat(float t, float length) =>
         Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);

      public static float SmoothDamp(float current, float target, ref float currentVelocity,
            float smoothTime, float maxSpeed, float deltaTime) {
         smoothTime = Math.Max(0.0001f, smoothTime);
         float omega = 2f / smoothTime;
         float k = omega * deltaTime;
         float decay = 1f / (1f + k + 0.48f * k * k + 0.235f * k * k * k);
         float change = current - target;
         float originalTo = target;
         float maxChange = maxSpeed * smoothTime;
         change = Clamp(change, -maxChange, maxChange);
         target = current - change;
         float push = (currentVelocity + omega * change) * deltaTime;
         currentVelocity = (currentVelocity - omega * push) * decay;
         float output = target + (change + push) * decay;
         if (originalTo - current > 0f == output > originalTo) {
            output = originalTo;
            currentVelocity = 0f;
         }
         return output;
      }

      public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime) {
         float delta = Repeat(target - current, 360f);
         if (delta > 180f) delta -= 360f;
         return SmoothDamp(current, current + delta, ref currentVelocity, smoothTime, float.PositiveInfinity, Time.deltaTime);
      }
   }
}
