/*
 * Builds a maze row by row with Eller's set-merging method, then optionally opens more interior
 * walls to add loops. One xorshift generator seeded from the settings makes every random choice.
 * The order of the loops and the short-circuiting of each random.Next call therefore fix the maze
 * for a given seed, and reordering any condition changes the output.
 */
using System;
using System.Collections.Generic;

namespace MissionMoon.Core
{
    /// <summary>
    /// Fixed generator — do not change: the same seed must always produce the same maze.
    /// </summary>
    internal sealed class MazeRandom
    {
        private uint state;

        public MazeRandom(int seed)
        {
            state = unchecked((uint)(seed + unchecked((int)0x9E3779B9)));
            // Xorshift keeps a zero state at zero forever, so a seed that lands on zero is
            // replaced; after that the state never becomes zero.
            if (state == 0) state = 0x6D2B79F5;
        }

        /// <summary>Uniform on [0, maximum). Bit masking would shift generation between sizes.</summary>
        public int Next(int maximum)
        {
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return (int)(state % (uint)maximum);
        }
    }

    public static class MazeGenerator
    {
        public static MazeLayout Generate(MazeSettings settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            settings.Validate();
            int columns = settings.columns;
            int rows = settings.rows;
            int next = 1;
            int[] sets = new int[columns];
            // vertical[x, y] is the wall between columns x and x+1 in row y, and horizontal[x, y]
            // is the wall between rows y and y+1; true means closed.
            bool[,] vertical = new bool[columns, rows];
            bool[,] horizontal = new bool[columns, rows];
            MazeRandom random = new MazeRandom(settings.seed);
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    if (sets[x] == 0) sets[x] = next++;
                    vertical[x, y] = true;
                    horizontal[x, y] = true;
                }
                for (int x = 0; x < columns - 1; x++)
                {
                    if (sets[x] == sets[x + 1]) continue;
                    // On the last row every neighbouring pair in different sets is joined, so no
                    // set is left cut off.
                    if (y != rows - 1 && random.Next(2) != 0) continue;
                    vertical[x, y] = false;
                    int from = sets[x + 1], to = sets[x];
                    // Relabels the whole right-hand set: joining at x = 0 turns sets [1,2,2,3]
                    // into [1,1,1,3].
                    for (int c = 0; c < columns; c++) if (sets[c] == from) sets[c] = to;
                }
                if (y == rows - 1) continue;
                HashSet<int> seen = new HashSet<int>();
                for (int x = 0; x < columns; x++)
                {
                    if (!seen.Add(sets[x])) continue;
                    List<int> members = new List<int>();
                    for (int c = 0; c < columns; c++) if (sets[c] == sets[x]) members.Add(c);
                    bool linked = false;
                    for (int i = 0; i < members.Count; i++)
                        if (random.Next(2) != 0) { horizontal[members[i], y] = false; linked = true; }
                    if (linked) continue;
                    horizontal[members[random.Next(members.Count)], y] = false;
                }
                // Columns with no opening below drop their set and get a fresh id on the next row.
                for (int x = 0; x < columns; x++) if (horizontal[x, y]) sets[x] = 0;
            }
            if (settings.extraPassagesPercent > 0)
            {
                for (int y = 0; y < rows; y++)
                {
                    for (int x = 0; x < columns; x++)
                    {
                        // Border walls are never opened, and a number is drawn only for a wall
                        // that is still closed.
                        if (x + 1 < columns && vertical[x, y] && random.Next(100) < settings.extraPassagesPercent) vertical[x, y] = false;
                        if (y + 1 < rows && horizontal[x, y] && random.Next(100) < settings.extraPassagesPercent) horizontal[x, y] = false;
                    }
                }
            }
            return new MazeLayout(settings, vertical, horizontal);
        }
    }
}
