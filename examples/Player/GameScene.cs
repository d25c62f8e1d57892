// The GameScene builder (being written).
namespace MissionMoon.Player {
   public static class GameScene {
      public static void Build() { }
   }
}
