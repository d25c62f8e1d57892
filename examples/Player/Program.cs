// The start: `dotnet run --project examples/Player`, then typed commands (Terminal.Help) on standard input.
using System;
using System.IO;
using UnityEngine;

namespace MissionMoon.Player {
   public static class Program {
      public static int Main(string[] args) {
         // Preferences go to the file named by MISSION_MOON_PREFS, or to .mission-moon-prefs in
         // the user's home folder when that variable is unset.
         Host.PrefsFile = Environment.GetEnvironmentVariable("MISSION_MOON_PREFS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mission-moon-prefs");
         Boot.Start();
         Host.Frame();
         Console.WriteLine("Лунный Заяц. " + Terminal.Help);
         string line;
         // The loop runs until standard input ends or a command sets Host.QuitRequested; empty
         // results print nothing.
         while (!Host.QuitRequested && (line = Console.ReadLine()) != null) {
            string output = Terminal.Execute(line);
            if (output.Length > 0) Console.WriteLine(output);
         }
         return 0;
      }
   }
}
