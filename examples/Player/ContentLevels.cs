// The levels of the content (see Content.cs), drawn as 24×12 tile maps, top row first:
// # ground, E entrance, c crystal, p ship part, X hazard, O portal; objects sit in their cell's centre.
using System;
using System.Collections.Generic;
using UnityEngine;
using MissionMoon.Core;

namespace MissionMoon.Player {
   public static partial class Content {
      // The tutorial that LunarGameplay runs: five crystals just ahead of the entrance, a wall four tiles high
      // (held jump; a tapped one rises 0.8) whose top puts the rabbit at x ≥ 11, y ≈ 5.47, the part on it,
      // and the portal up on the right, past the pit with the hazard.
      static LevelData Level1(GroundSpriteTile brush) => Level("lunar_w1_01", "Первые шаги", brush, 101, 90,
         "#......................#",
         "#......................#",
         "#......................#",
         "#....................O.#",
         "#.................######",
         "#.................######",
         "#.............p...######",
         "#.........#####...######",
         "#.........#####...######",
         "#.........#####...######",
         "#.E.ccccc.#####.X.######",
         "########################");

      /// <summary>
      /// The map is scanned top row first and left to right, so crystal 1 is the one at row 2,
      /// column 10. This map holds six crystals and two parts.
      /// </summary>
      static LevelData Level2(GroundSpriteTile brush) => Level("lunar_w1_02", "Кратерные ступени", brush, 202, 100,
         "#......................#",
         "#......................#",
         "#.........c.p.c........#",
         "#........######........#",
         "#......................#",
         "#....c.............p...#",
         "#...####.........####..#",
         "#......................#",
         "#......................#",
         "#......................#",
         "#.E...c.c...X.....c..O.#",
         "########################");

      /// <summary>
      /// This level has seed 303 and 100 star seconds. Its entrance stands on a ledge above a pit
      /// that holds three crystals and the hazard.
      /// </summary>
      static LevelData Level3(GroundSpriteTile brush) => Level("lunar_w2_01", "Радужный мост", brush, 303, 100,
         "#......................#",
         "#......................#",
         "#......................#",
         "#..........p...........#",
         "#.........###..........#",
         "#.......c......c.......#",
         "#......##......##......#",
         "#.E..c............c.O..#",
         "######............######",
         "######............######",
         "######..c..X.c....######",
         "########################");

      /// <summary>
      /// The portal is at the top left, while the entrance is at the bottom left.
      /// </summary>
      static LevelData Level4(GroundSpriteTile brush) => Level("lunar_w2_02", "Уступы залива", brush, 404, 120,
         "#......................#",
         "#.O....c...............#",
         "#######..........c.....#",
         "#...............#####..#",
         "#.........c............#",
         "#.....######.......p...#",
         "#.................####.#",
         "#..p......c............#",
         "#.####..........####...#",
         "#......................#",
         "#.E..c.....X......c....#",
         "########################");

      /// <summary>
      /// The seed goes into MazeSettings and starSeconds into StarTimes. The map rows are the
      /// params array, given top row first.
      /// </summary>
      static LevelData Level(string id, string title, GroundSpriteTile brush, int seed, float starSeconds, params string[] map) {
         const int width = 24, height = 12;
         // The row count and the width of each row are checked before any cell is read, so a
         // malformed map throws ArgumentException and returns no level.
         if (map.Length != height) throw new ArgumentException(id + ": the map needs " + height + " rows.");
         var rules = Make<LevelRules>("Rules_" + id);
         rules.levelId = id;
         rules.title = title;
         rules.starTimes = new StarTimes(starSeconds);
         var level = Make<LevelData>(id);
         level.levelId = id;
         level.rules = rules;
         level.movement = Movement;
         level.groundBrush = brush;
         level.mazeSettings = new MazeSettings { seed = seed };
         level.areaMin = Vector3Int.zero;
         level.areaSize = new Vector3Int(width, height, 1);
         // The kill bounds reach 3 units past each side and 4 units below and above the map. For
         // 24 by 12 that gives (-3,-4) to (27,16).
         level.killBoundsMin = new Vector2(-3, -4);
         level.killBoundsMax = new Vector2(width + 3, height + 4);
         var tiles = new List<LevelTileData>();
         var objects = new List<LevelObjectData>();
         int crystals = 0, parts = 0;
         for (int row = 0; row < height; row++) {
            if (map[row].Length != width) throw new ArgumentException(id + ": map row " + row + " is not " + width + " wide.");
            for (int x = 0; x < width; x++) {
               // Row 0 is the top of the drawing, so y is flipped: row 0 gives y 11 and row 11
               // gives y 0.
               int y = height - 1 - row;
               // Objects are placed at their cell's centre. The 'E' in row 10, column 2 gives y 1
               // and an entrance at (2.5, 1.5).
               var centre = new Vector3(x + .5f, y + .5f, 0);
               // Any other character, such as '.', adds nothing. When a map has several 'E' cells,
               // the last one scanned sets the entrance, and a map with none leaves it at its
               // default.
               switch (map[row][x]) {
                  case '#': tiles.Add(new LevelTileData { position = new Vector3Int(x, y, 0), tile = brush }); break;
                  case 'E': level.entrance = centre; break;
                  // The counter is incremented before use, so the first crystal becomes "Crystal
                  // 1" with id "lunar_w1_01_crystal_1". Ids therefore follow scan order.
                  case 'c': objects.Add(Place("Crystal " + ++crystals, CrystalPrefab, centre, id + "_crystal_" + crystals, PickupKind.Crystal)); break;
                  case 'p':
                     objects.Add(Place("Part " + ++parts, PartPrefab, centre, id + "_part_" + parts, PickupKind.Part));
                     // Parts cycle through the first four PartVariant values by part number. Part
                     // 1 gets 0, part 4 gets 3 and part 5 gets 0 again.
                     objects[objects.Count - 1].element = (PartVariant)((parts - 1) % 4);
                     break;
                  // Hazards and portals carry a null pickupId and the kind PickupKind.Crystal.
                  case 'X': objects.Add(Place("Hazard", HazardPrefab, centre, null, PickupKind.Crystal)); break;
                  case 'O': objects.Add(Place("Portal", PortalPrefab, centre, null, PickupKind.Crystal)); break;
               }
            }
         }
         level.tiles = tiles.ToArray();
         level.objects = objects.ToArray();
         return level;
      }

      static LevelObjectData Place(string name, GameObject prefab, Vector3 position, string id, PickupKind kind) =>
         new LevelObjectData { name = name, prefab = prefab, position = position, pickupId = id, pickupKind = kind };
   }
}
