using System.Linq;
using MissionMoon.Player;
using UnityEngine;
using Xunit;

namespace MissionMoon.Tests.Game {
   /// <summary>Game tests share the stand-in's static state (scenes, saves, navigation): one collection, run in turn.</summary>
   [CollectionDefinition("Game", DisableParallelization = true)]
   public sealed class GameCollection { }

   /// <summary>Starts the example player as Program does (in-memory saves) and runs its typed commands.</summary>
   public static class Play {
      public static void Start() {
         // A null PrefsFile keeps saves in memory, so each start begins with empty saves.
         Host.PrefsFile = null;
         Boot.Start();
         Host.Frame();
      }

      /// <summary>Runs the commands in turn and returns the last one's output.</summary>
      public static string Do(params string[] commands) => commands.Select(Terminal.Execute).ToList().LastOrDefault();

      public static string Screen() => Terminal.Execute("screen");

      /// <summary>
      /// Inactive objects are included, so hidden panels are found; null if none has the name.
      /// </summary>
      public static T Find<T>(string name) where T : Component =>
         Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault(c => c.gameObject.name == name);
   }
}
