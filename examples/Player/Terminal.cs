// The player's typed commands: what a person would see (screen) and do (click, keys, wait, quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace MissionMoon.Player {
   /// <summary>
   /// Each command acts on the running scene through Host and then advances frames itself: click
   /// runs one frame, a key command runs one or two, and wait runs many. A following screen command
   /// therefore already shows the effect of the input.
   /// </summary>
   public static class Terminal {
      public const string Help = "Команды: screen, click ИМЯ, down/up/tap КЛАВИША (a, d, space, escape, h, m), wait СЕКУНДЫ, quit";

      /// <summary>Runs one typed command and returns what the player prints for it.</summary>
      public static string Execute(string line) {
         // The line is split into at most two parts, so a button name containing spaces stays
         // whole in arg. A null or blank line gives an empty reply.
         string[] words = (line ?? "").Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
         if (words.Length == 0) return "";
         string arg = words.Length > 1 ? words[1].Trim() : "";
         switch (words[0].ToLowerInvariant()) {
            case "screen": return Screen();
            case "click": return Click(arg);
            case "down": return Key(arg, k => k.Press(), false);
            case "up": return Key(arg, k => k.Release(), false);
            case "tap": return Key(arg, k => k.Press(), true);
            case "wait":
               // Negative or non-numeric input is rejected, and InvariantCulture needs a decimal
               // point rather than a comma. wait 0 is accepted and runs no frames, while wait 1.5
               // runs ceil(89.999) = 90 frames in Host.Run.
               if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0) return "Нужно число секунд: wait 1.5";
               Host.Run(seconds);
               return "";
            case "quit": Application.Quit(); return "";
            default: return "Неизвестная команда. " + Help;
         }
      }

      /// <summary>
      /// Builds slash-separated names from the root down, such as Canvas/Panel/Title. It is used
      /// both to print labels and to match click names.
      /// </summary>
      static string Path(Transform t) => t.parent ? Path(t.parent) + "/" + t.gameObject.name : t.gameObject.name;

      static string Screen() {
         var text = new StringBuilder();
         text.AppendLine("Сцена: " + Host.ScenePath);
         // Only active labels that have visible text are listed, in the order FindObjectsByType
         // returns them. Line breaks become " / " so that each label stays on one printed line.
         foreach (Text label in UnityEngine.Object.FindObjectsByType<Text>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            if (!string.IsNullOrWhiteSpace(label.text)) text.AppendLine("  " + Path(label.transform) + ": " + label.text.Replace("\n", " / "));
         foreach (Button button in UnityEngine.Object.FindObjectsByType<Button>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            text.AppendLine("  [" + button.gameObject.name + "]" + (button.interactable ? "" : " (недоступна)"));
         // Only looping clips that are playing count as music. One-shot sounds are reported from
         // Host.Cues instead.
         foreach (AudioSource source in UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            if (source.loop && source.isPlaying && source.clip)
               text.AppendLine("  Музыка: " + source.clip.name + (source.mute ? " (без звука)" : ""));
         if (Host.Cues.Count > 0) text.AppendLine("  Звуки: " + string.Join(", ", Host.Cues));
         // Clearing the list here means each cued sound is reported by one screen command only.
         Host.Cues.Clear();
         return text.ToString().TrimEnd();
      }

      static string Click(string name) {
         Button target = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .FirstOrDefault(b => b.gameObject.name == name || Path(b.transform).EndsWith("/" + name, StringComparison.Ordinal));
         if (!target) return "Нет активной кнопки «" + name + "».";
         if (!target.interactable) return "Кнопка «" + name + "» недоступна.";
         // The click is sent straight to the button without a raycast, so a button that another UI
         // element covers is still clicked. One frame then lets the scene respond.
         target.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
         Host.Frame();
         return "";
      }

      /// <summary>
      /// Only these six keys can be driven. Key lowercases the name before the lookup, so "Space"
      /// also works.
      /// </summary>
      static readonly Dictionary<string, Func<Keyboard, KeyControl>> Keys = new Dictionary<string, Func<Keyboard, KeyControl>> {
         ["a"] = k => k.aKey, ["d"] = k => k.dKey, ["space"] = k => k.spaceKey,
         ["escape"] = k => k.escapeKey, ["h"] = k => k.hKey, ["m"] = k => k.mKey,
      };

      static string Key(string name, Action<ButtonControl> act, bool tap) {
         if (!Keys.TryGetValue(name.ToLowerInvariant(), out var key)) return "Нет такой клавиши: " + name + ". " + Help;
         // down leaves the key held across later commands until up releases it. tap presses, runs
         // a frame so scripts see the press, then releases and runs another frame.
         act(key(Keyboard.current));
         Host.Frame();
         if (tap) { key(Keyboard.current).Release(); Host.Frame(); }
         return "";
      }
   }
}
