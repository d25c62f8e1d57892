// Stand-in for Unity's scripting API (UnityEngine): vectors, quaternion, matrix, bounds and rect.
using System;
using System.Globalization;

namespace UnityEngine {
   public struct Vector2 {
      public float x;
      public float y;

      public Vector2(float x, float y) { this.x = x; this.y = y; }

      public static Vector2 zero => new Vector2(0f, 0f);
      public static Vector2 one => new Vector2(1f, 1f);
      public static Vector2 up => new Vector2(0f, 1f);

      public float sqrMagnitude => x * x + y * y;

      public Vector2 normalized {
         get {
            float m = (float)Math.Sqrt(x * x + y * y);
            return m > 1e-5f ? new Vector2(x / m, y / m) : zero;
         }
      }

      public static Vector2 Lerp(Vector2 a, Vector2 b, float t) {
         t = Mathf.Clamp01(t);
         return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
      }
      public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
      public static float Distance(Vector2 a, Vector2 b) {
         float dx = a.x - b.x, dy = a.y - b.y;
         return (float)Math.Sqrt(dx * dx + dy * dy);
      }
      public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;

      public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
      public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
      public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
      public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
      public static bool operator ==(Vector2 a, Vector2 b) {
         float dx = a.x - b.x, dy = a.y - b.y;
         return dx * dx + dy * dy < 1e-10f;
      }
      public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

      public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
      public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

      public override bool Equals(object other) => other is Vector2 v && x.Equals(v.x) && y.Equals(v.y);
      /// <summary>
      /// HashCode.Combine is seeded per process, so hash values differ from Unity's and from run to
      /// run, though equal vectors still hash alike within one run.
      /// </summary>
      public override int GetHashCode() => HashCode.Combine(x, y);
      public override string ToString() =>
         string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
   }

   public struct Vector3 {
      public float x;
      public float y;
      public float z;

      public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }
      public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

      public static Vector3 zero => new Vector3(0f, 0f, 0f);
      public static Vector3 one => new Vector3(1f, 1f, 1f);
      public static Vector3 up => new Vector3(0f, 1f, 0f);

      public float sqrMagnitude => x * x + y * y + z * z;

      public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

      public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity,
            float smoothTime, float maxSpeed, float deltaTime) {
         smoothTime = Math.Max(0.0001f, smoothTime);
         float omega = 2f / smoothTime;
         float k = omega * deltaTime;
         float decay = 1f / (1f + k + 0.48f * k * k + 0.235f * k * k * k);
         float cx = current.x - target.x, cy = current.y - target.y, cz = current.z - target.z;
         Vector3 originalTo = target;
         float maxChange = maxSpeed * smoothTime;
         float sq = cx * cx + cy * cy + cz * cz;
         if (sq > maxChange * maxChange) {
            float s = maxChange / (float)Math.Sqrt(sq);
            cx *= s; cy *= s; cz *= s;
         }
         float tx = current.x - cx, ty = current.y - cy, tz = current.z - cz;
         float px = (currentVelocity.x + omega * cx) * deltaTime;
         float py = (currentVelocity.y + omega * cy) * deltaTime;
         float pz = (currentVelocity.z + omega * cz) * deltaTime;
         currentVelocity = new Vector3((currentVelocity.x - omega * px) * decay,
            (currentVelocity.y - omega * py) * decay, (currentVelocity.z - omega * pz) * decay);
         var output = new Vector3(tx + (cx + px) * decay, ty + (cy + py) * decay, tz + (cz + pz) * decay);
         float overshoot = (originalTo.x - current.x) * (output.x - originalTo.x)
            + (originalTo.y - current.y) * (output.y - originalTo.y)
            + (originalTo.z - current.z) * (output.z - originalTo.z);
         if (overshoot > 0f) {
            output = originalTo;
            currentVelocity = zero;
         }
         return output;
      }

      public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
      public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
      public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
      public static bool operator ==(Vector3 a, Vector3 b) {
         float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
         return dx * dx + dy * dy + dz * dz < 1e-10f;
      }
      public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

      public override bool Equals(object other) =>
         other is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
      public override int GetHashCode() => HashCode.Combine(x, y, z);
      public override string ToString() =>
         string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
   }

   public struct Vector3Int {
      private int m_X;
      private int m_Y;
      private int m_Z;

      public Vector3Int(int x, int y, int z) { m_X = x; m_Y = y; m_Z = z; }

      public int x { get => m_X; set => m_X = value; }
      public int y { get => m_Y; set => m_Y = value; }
      public int z { get => m_Z; set => m_Z = value; }

      public static Vector3Int zero => new Vector3Int(0, 0, 0);
      public static Vector3Int up => new Vector3Int(0, 1, 0);
      public static Vector3Int down => new Vector3Int(0, -1, 0);
      public static Vector3Int left => new Vector3Int(-1, 0, 0);
      public static Vector3Int right => new Vector3Int(1, 0, 0);

      public static Vector3Int operator +(Vector3Int a, Vector3Int b) =>
         new Vector3Int(a.m_X + b.m_X, a.m_Y + b.m_Y, a.m_Z + b.m_Z);

      public override bool Equals(object other) =>
         other is Vector3Int v && m_X == v.m_X && m_Y == v.m_Y && m_Z == v.m_Z;
      public override int GetHashCode() => HashCode.Combine(m_X, m_Y, m_Z);
      public override string ToString() =>
         string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", m_X, m_Y, m_Z);
   }

   public struct Vector4 {
      public float x;
      public float y;
      public float z;
      public float w;

      public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

      public static implicit operator Vector4(Vector2 v) => new Vector4(v.x, v.y, 0f, 0f);

      public static bool operator ==(Vector4 a, Vector4 b) {
         float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z, dw = a.w - b.w;
         return dx * dx + dy * dy + dz * dz + dw * dw < 1e-10f;
      }
      public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);

      public override bool Equals(object other) =>
         other is Vector4 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z) && w.Equals(v.w);
      public override int GetHashCode() => HashCode.Combine(x, y, z, w);
      public override string ToString() =>
         string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2}, {3:F2})", x, y, z, w);
   }

   public struct Quaternion {
      public float x;
      public float y;
      public float z;
      public float w;

      /// <summary>
      /// The constructor is private here, so other code builds a quaternion only through identity,
      /// Euler, the product operator or an object initializer; Unity's Quaternion(x, y, z, w)
      /// constructor is public.
      /// </summary>
      private Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

      public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

      // Degrees; rotates about z, then x, then y (world axes), as Unity's Euler does.
      public static Quaternion Euler(float x, float y, float z) {
         double hx = x * Math.PI / 360.0, hy = y * Math.PI / 360.0, hz = z * Math.PI / 360.0;
         var qx = new Quaternion((float)Math.Sin(hx), 0f, 0f, (float)Math.Cos(hx));
         var qy = new Quaternion(0f, (float)Math.Sin(hy), 0f, (float)Math.Cos(hy));
         var qz = new Quaternion(0f, 0f, (float)Math.Sin(hz), (float)Math.Cos(hz));
         return qy * qx * qz;
      }

      public static float Angle(Quaternion a, Quaternion b) {
         float dot = Math.Min(Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w), 1f);
         return dot > 1f - 1e-6f ? 0f : (float)(Math.Acos(dot) * 2.0 * 180.0 / Math.PI);
      }

      // Degrees in [0, 360), the inverse of Euler.
      public Vector3 eulerAngles {
         get {
            double qx = x, qy = y, qz = z, qw = w;
            double r02 = 2.0 * (qx * qz + qw * qy), r22 = 1.0 - 2.0 * (qx * qx + qy * qy);
            double r10 = 2.0 * (qx * qy + qw * qz), r11 = 1.0 - 2.0 * (qx * qx + qz * qz);
            double r12 = 2.0 * (qy * qz - qw * qx);
            double r00 = 1.0 - 2.0 * (qy * qy + qz * qz), r20 = 2.0 * (qx * qz - qw * qy);
            double cosX = Math.Sqrt(r02 * r02 + r22 * r22);
            double ax = Math.Atan2(-r12, cosX), ay, az;
            if (cosX > 1e-3) {
               ay = Math.Atan2(r02, r22);
               az = Math.Atan2(r10, r11);
            } else {
               ay = Math.Atan2(-r20, r00);
               az = 0.0;
            }
            return new Vector3(Wrap(ax), Wrap(ay), Wrap(az));
         }
      }

      private static float Wrap(double radians) {
         double d = radians * 180.0 / Math.PI % 360.0;
         if (d < 0.0) d += 360.0;
         float f = (float)d;
         return f >= 360f || f == 0f ? 0f : f;
      }

      public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
         a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
         a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
         a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
         a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

      public static Vector3 operator *(Quaternion q, Vector3 v) {
         float tx = 2f * (q.y * v.z - q.z * v.y);
         float ty = 2f * (q.z * v.x - q.x * v.z);
         float tz = 2f * (q.x * v.y - q.y * v.x);
         return new Vector3(
            v.x + q.w * tx + (q.y * tz - q.z * ty),
            v.y + q.w * ty + (q.z * tx - q.x * tz),
            v.z + q.w * tz + (q.x * ty - q.y * tx));
      }
   }

   public struct Matrix4x4 {
      /// <summary>
      /// Only the diagonal is stored; Unity's Matrix4x4 holds all sixteen entries.
      /// </summary>
      internal float m00, m11, m22, m33;

      public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };
   }

   public struct Bounds {
      /// <summary>
      /// size is stored on its own here; Unity's Bounds keeps center and extents and derives size
      /// as twice the extents.
      /// </summary>
      public Vector3 size { get; set; }
   }

   public struct BoundsInt {
      private Vector3Int m_Position;
      private Vector3Int m_Size;

      public BoundsInt(Vector3Int position, Vector3Int size) { m_Position = position; m_Size = size; }

      public int xMin {
         get => m_Position.x;
         set { int max = xMax; m_Position.x = value; m_Size.x = max - value; }
      }
      public int yMin {
         get => m_Position.y;
         set { int max = yMax; m_Position.y = value; m_Size.y = max - value; }
      }
      public int zMin {
         get => m_Position.z;
         set { int max = zMax; m_Position.z = value; m_Size.z = max - value; }
      }
      public int xMax { get => m_Position.x + m_Size.x; set => m_Size.x = value - m_Position.x; }
      public int yMax { get => m_Position.y + m_Size.y; set => m_Size.y = value - m_Position.y; }
      public int zMax { get => m_Position.z + m_Size.z; set => m_Size.z = value - m_Position.z; }
   }

   public struct Rect {
      private float m_X;
      private float m_Y;
      private float m_Width;
      private float m_Height;

      public Rect(float x, float y, float width, float height) {
         m_X = x; m_Y = y; m_Width = width; m_Height = height;
      }

      public float x { get => m_X; set => m_X = value; }
      public float y { get => m_Y; set => m_Y = value; }
      public float width { get => m_Width; set => m_Width = value; }
      public float height { get => m_Height; set => m_Height = value; }

      public Vector2 position {
         get => new Vector2(m_X, m_Y);
         set { m_X = value.x; m_Y = value.y; }
      }
      public Vector2 size {
         get => new Vector2(m_Width, m_Height);
         set { m_Width = value.x; m_Height = value.y; }
      }
      public Vector2 center {
         get => new Vector2(m_X + m_Width / 2f, m_Y + m_Height / 2f);
         set { m_X = value.x - m_Width / 2f; m_Y = value.y - m_Height / 2f; }
      }

      public float xMin { get => m_X; set { float max = xMax; m_X = value; m_Width = max - value; } }
      public float yMin { get => m_Y; set { float max = yMax; m_Y = value; m_Height = max - value; } }
      public float xMax { get => m_X + m_Width; set => m_Width = value - m_X; }
      public float yMax { get => m_Y + m_Height; set => m_Height = value - m_Y; }

      public bool Contains(Vector2 point) =>
         point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
   }
}
