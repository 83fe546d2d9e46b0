// Stand-in for the Unity engine: PlayerPrefs kept in a plain key=value text file named by GAME_PREFS_FILE (or for the run only).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine {
    /// <summary>One "key=value" a line, values as text (ints in invariant culture). Loaded on first use, written on
    /// every Set and on Save. Without GAME_PREFS_FILE nothing is read or written.</summary>
    public static class PlayerPrefs {
        public const string FileSetting = "GAME_PREFS_FILE";
        private static Dictionary<string, string> values;

        private static Dictionary<string, string> Values {
            get {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                string file = Environment.GetEnvironmentVariable(FileSetting);
                if (!string.IsNullOrEmpty(file) && File.Exists(file)) {
                    foreach (string line in File.ReadAllLines(file)) {
                        int eq = line.IndexOf('=');
                        if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) {
            return Values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        }

        public static void SetInt(string key, int value) {
            Values[key] = value.ToString(CultureInfo.InvariantCulture);
            Save();
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteAll() {
            Values.Clear();
            Save();
        }

        public static void Save() {
            string file = Environment.GetEnvironmentVariable(FileSetting);
            if (string.IsNullOrEmpty(file) || values == null) return;
            var lines = new List<string>();
            foreach (var p in values) lines.Add(p.Key + "=" + p.Value);
            File.WriteAllLines(file, lines);
        }

        /// <summary>Forgets the in-memory values; the next use reads the file again.</summary>
        internal static void Reset() { values = null; }
    }
}
