// Stand-in for Unity's scripting API (UnityEngine): Color and Color32.
using System;
using System.Globalization;

namespace UnityEngine {
   public struct Color {
      public float r;
      public float g;
      public float b;
      public float a;

      public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }
      public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

      public static Color black => new Color(0f, 0f, 0f, 1f);
      public static Color white => new Color(1f, 1f, 1f, 1f);
      public static Color cyan => new Color(0f, 1f, 1f, 1f);

      public static Color Lerp(Color a, Color b, float t) {
         t = Mathf.Clamp01(t);
         return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
      }

      public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);

      public override string ToString() =>
         string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
   }

   public struct Color32 {
      public byte r;
      public byte g;
      public byte b;
      public byte a;

      public static implicit operator Color32(Color c) =>
         new Color32 { r = ToByte(c.r), g = ToByte(c.g), b = ToByte(c.b), a = ToByte(c.a) };

      private static byte ToByte(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255f);

      public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r, g, b, a);
   }
}
