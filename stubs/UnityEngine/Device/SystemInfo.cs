// Stand-in for the Unity engine: SystemInfo (this machine, overridable), QualitySettings (keeps its level), keyboard types.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine {
    /// <summary>Each value comes from the host's SetDevice, else the environment (GAME_DEVICE_MODEL, GAME_DEVICE_NAME,
    /// GAME_MEMORY_MB), else this machine.</summary>
    public static class SystemInfo {
        internal static string modelOverride, nameOverride;
        internal static int? memoryOverride;

        public static string deviceModel =>
            modelOverride ?? Environment.GetEnvironmentVariable("GAME_DEVICE_MODEL") ?? RuntimeInformation.OSDescription;

        public static string deviceName =>
            nameOverride ?? Environment.GetEnvironmentVariable("GAME_DEVICE_NAME") ?? Environment.MachineName;

        /// <summary>Megabytes.</summary>
        public static int systemMemorySize {
            get {
                if (memoryOverride.HasValue) return memoryOverride.Value;
                if (int.TryParse(Environment.GetEnvironmentVariable("GAME_MEMORY_MB"), out int mb)) return mb;
                return MachineMemoryMb();
            }
        }

        private static int MachineMemoryMb() {
            try {
                foreach (string line in File.ReadLines("/proc/meminfo")) {
                    if (!line.StartsWith("MemTotal:")) continue;
                    string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    return (int)(long.Parse(parts[1]) / 1024);
                }
            } catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException) { }
            return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        }
    }

    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

    /// <summary>Four levels, as the project's settings name them; starts at the highest. A level brings its own shadows.</summary>
    public static class QualitySettings {
        private static readonly string[] levelNames = { "Low", "Medium", "High", "Ultra" };
        private static readonly ShadowQuality[] levelShadows = { ShadowQuality.Disable, ShadowQuality.HardOnly, ShadowQuality.All, ShadowQuality.All };
        private static int level = levelNames.Length - 1;

        public static ShadowQuality shadows { get; set; } = levelShadows[levelNames.Length - 1];

        public static int GetQualityLevel() { return level; }

        /// <summary>
        /// applyExpensiveChanges is ignored here, whereas in Unity it decides whether expensive
        /// changes such as anti-aliasing are applied along with the new level.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) {
            level = Mathf.Clamp(index, 0, levelNames.Length - 1);
            shadows = levelShadows[level];
        }

        internal static void Reset() { SetQualityLevel(levelNames.Length - 1); }
    }

    /// <summary>
    /// Only two of Unity's keyboard types are defined here, and they keep Unity's numbers.
    /// </summary>
    public enum TouchScreenKeyboardType { Default = 0, NumberPad = 4 }
}
