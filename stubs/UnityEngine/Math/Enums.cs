// Stand-in for Unity's scripting API (UnityEngine): plain enums the scripts name.
namespace UnityEngine {
   public enum FindObjectsInactive {
      Exclude = 0,
      Include = 1
   }

   public enum FindObjectsSortMode {
      None = 0
   }

   public enum HorizontalWrapMode {
      Wrap = 0,
      Overflow = 1
   }

   public enum VerticalWrapMode {
      Truncate = 0,
      Overflow = 1
   }

   public enum RenderMode {
      ScreenSpaceOverlay = 0
   }
}
