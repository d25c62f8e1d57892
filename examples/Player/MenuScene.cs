// The MenuScene builder (being written).
namespace MissionMoon.Player {
   public static class MenuScene {
      public static void Build() { }
   }
}
