/*
 * Keeps per-level statistics in a dictionary keyed by level name. current points at the record of
 * the level in play, so the Add methods update it in place. ChangeLevel has to run when a level
 * starts: before the first call, counts go to a record that is not in the dictionary and is never
 * saved. stats.sav holds a count followed by one name-and-record block per level.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CircuitCracker
{
    static class Stats
    {
        private class LevelStats
        {
            public float time;
            public int resets, deaths;
            public bool cleared;
        }

        private static readonly string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stats.sav");
        private static readonly Dictionary<string, LevelStats> levels = new Dictionary<string, LevelStats>();
        private static LevelStats current = new LevelStats();

        public static void LoadStats()
        {
            if (!File.Exists(path))
                return;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                // Loaded records replace same-named ones and leave other entries in memory; the
                // field order must match SaveStats.
                for (int n = reader.ReadInt32(); n > 0; n--)
                {
                    string name = reader.ReadString();
                    levels[name] = new LevelStats
                    {
                        time = reader.ReadSingle(),
                        resets = reader.ReadInt32(),
                        deaths = reader.ReadInt32(),
                        cleared = reader.ReadBoolean()
                    };
                }
            }
        }

        public static void SaveStats()
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(levels.Count);
                foreach (var level in levels)
                {
                    writer.Write(level.Key);
                    writer.Write(level.Value.time);
                    writer.Write(level.Value.resets);
                    writer.Write(level.Value.deaths);
                    writer.Write(level.Value.cleared);
                }
            }
        }

        public static void ChangeLevel(string name)
        {
            // TryGetValue sets current to null on a miss, so the new record is made and stored in
            // the same step; e.g. a first visit to a level starts at zero time, resets and deaths.
            if (!levels.TryGetValue(name, out current))
                levels[name] = current = new LevelStats();
        }

        public static void AddTime(float seconds) => current.time += seconds;
        public static void AddReset() => current.resets++;
        public static void AddDeath() => current.deaths++;
        public static void LevelCleared() => current.cleared = true;

        /// <summary>
        /// A name with no record counts as not cleared.
        /// </summary>
        public static bool HasClearedLevel(string name) => levels.TryGetValue(name, out LevelStats level) && level.cleared;
    }
}
