// Stand-in for the Unity engine: the host API's device part (reset of prefs, quality and device values; device setter).
namespace UnityEngine {
    public static partial class EngineHost {
        static partial void ResetPeriphery() {
            PlayerPrefs.Reset();
            QualitySettings.Reset();
            SystemInfo.modelOverride = SystemInfo.nameOverride = null;
            SystemInfo.memoryOverride = null;
            EventSystems.EventSystem.current = null;
        }

        /// <summary>Sets what SystemInfo reports; null keeps the current value.</summary>
        public static void SetDevice(string model = null, string name = null, int? memoryMb = null) {
            if (model != null) SystemInfo.modelOverride = model;
            if (name != null) SystemInfo.nameOverride = name;
            if (memoryMb.HasValue) SystemInfo.memoryOverride = memoryMb;
        }
    }
}
