namespace MissionMoon.Core {
   /// <summary>
   /// Corners run counterclockwise from the bottom left and are numbered 0 to 3.
   /// </summary>
   public enum RoundedCorner { BottomLeft, BottomRight, TopRight, TopLeft }

   /// <summary>
   /// The result of a swept query against tiles: how far the sweep got, the normal of the surface it met,
   /// and whether anything was hit at all.
   /// </summary>
   public struct SweepHit {
      public float Fraction;
      public V2 Normal;
      public bool Found;
   }
}
