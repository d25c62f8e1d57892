// The host's part of the start: registers the game's Resources assets and its scene builders, then starts the
// player the Unity way (start-up statics, then the menu scene).
using UnityEngine;
using UnityEngine.InputSystem;

namespace MissionMoon.Player {
   public static class Boot {
      public static void Start() {
         Host.ClearRegistrations();
         Keyboard.current = new Keyboard();
         Content.Register();
         Host.RegisterScene(GameNavigation.MenuScene, MenuScene.Build);
         Host.RegisterScene(GameNavigation.GameScene, GameScene.Build);
         Host.Start(GameNavigation.MenuScene, typeof(GameNavigation).Assembly);
      }
   }
}
