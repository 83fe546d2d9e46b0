// Stand-in for the Unity engine: the host API (scene load, frames, input, pause, screen, reset) and the
// static services Time, Input, Screen, Application, Debug, LayerMask, Random, JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    /// <summary>What the engine's host (example/ and tests) calls to drive the stand-in.</summary>
    public static partial class EngineHost {
        public const float DefaultDeltaTime = 1f / 60f;

        static partial void ResetPeriphery();

        /// <summary>Destroys every object (with OnDisable/OnDestroy), drops scenes, coroutines, time, input, screen and layers.</summary>
        public static void Reset() {
            Engine.Reset();
            Physics.Reset();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            LayerMask.Reset();
            Application.targetFrameRate = -1;
            ResetPeriphery();
        }

        /// <summary>Builds a scene: objects made by <paramref name="build"/> get their fields first; then each
        /// active one gets Awake and OnEnable in creation order; then sceneLoaded and activeSceneChanged fire.</summary>
        public static Scene LoadScene(string name, Action build) {
            var old = SceneManager.active;
            if (old != null) {
                foreach (var go in Engine.objects.ToArray())
                    if (go.transform.parentT == null && go.sceneData == old) Engine.DestroyNow(go);
                SceneManager.Unload(old);
            }
            var data = SceneManager.Add(name);
            int first = Engine.objects.Count;
            Engine.loading = true;
            try { build?.Invoke(); } finally { Engine.loading = false; }
            foreach (var go in Engine.objects.Skip(first).ToArray())
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray()) Engine.UpdateState(mb);
            SceneManager.Loaded(data, old);
            return new Scene(data);
        }

        public static void RunFrame(float dt = DefaultDeltaTime) => Engine.RunFrame(dt);
        public static void RunFrames(int count, float dt = DefaultDeltaTime) {
            for (int i = 0; i < count; i++) Engine.RunFrame(dt);
        }

        public static void PointerDown(Vector2 screenPos) => Input.Queue(KeyCode.Mouse0, true, screenPos);
        public static void PointerMove(Vector2 screenPos) => Input.Queue(KeyCode.None, false, screenPos);
        public static void PointerUp() => Input.Queue(KeyCode.Mouse0, false, null);
        public static void KeyDown(KeyCode key) => Input.Queue(key, true, null);
        public static void KeyUp(KeyCode key) => Input.Queue(key, false, null);

        /// <summary>To every behaviour on an active object: OnApplicationFocus(!paused), then OnApplicationPause(paused).</summary>
        public static void SetApplicationPaused(bool paused) {
            Engine.SendAll("OnApplicationFocus", !paused);
            Engine.SendAll("OnApplicationPause", paused);
        }

        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }
    }

    public static class Time {
        static float dt, udt;
        internal static float fixedAccum;
        internal static bool inFixed;

        /// <summary>Scaled frame time; inside FixedUpdate and physics, the fixed step.</summary>
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        /// <summary>Unscaled frame time; inside FixedUpdate, the fixed step in unscaled time.</summary>
        public static float unscaledDeltaTime => inFixed && timeScale > 0 ? fixedDeltaTime / timeScale : udt;
        public static float smoothDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Advances only by the frame time passed to BeginFrame, not by the wall clock as in Unity,
        /// so it stands still between frames and follows whatever dt the host hands to RunFrame.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>The fixed step in unscaled time.</summary>
        public static float fixedUnscaledDeltaTime => timeScale > 0 ? fixedDeltaTime / timeScale : fixedDeltaTime;
        public static int frameCount { get; private set; }
        static float scale = 1f;
        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }

        internal static void BeginFrame(float frameTime) {
            frameCount++;
            udt = frameTime;
            dt = frameTime * scale;
            smoothDeltaTime = frameCount == 1 ? dt : smoothDeltaTime + (dt - smoothDeltaTime) * 0.2f;
            time += dt;
            unscaledTime += udt;
            realtimeSinceStartup += udt;
        }

        internal static void Reset() {
            dt = udt = fixedAccum = 0;
            inFixed = false;
            smoothDeltaTime = time = unscaledTime = realtimeSinceStartup = 0;
            frameCount = 0;
            scale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    /// <summary>
    /// Only three of Unity's key codes, each with the number Unity gives it.
    /// </summary>
    public enum KeyCode { None = 0, Escape = 27, Mouse0 = 323 }

    /// <summary>Fed by the host; a press or release shows for exactly one frame, starting the next frame.</summary>
    public static class Input {
        static readonly List<(KeyCode key, bool down, Vector2? pos)> pending = new List<(KeyCode, bool, Vector2?)>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), downs = new HashSet<KeyCode>(), ups = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only button 0 is tracked, so buttons 1 and 2, which Unity reports, always give false
        /// here.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && held.Contains(KeyCode.Mouse0);
        public static bool GetMouseButtonDown(int button) => button == 0 && downs.Contains(KeyCode.Mouse0);
        public static bool GetMouseButtonUp(int button) => button == 0 && ups.Contains(KeyCode.Mouse0);
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => downs.Contains(key);
        public static bool GetKeyUp(KeyCode key) => ups.Contains(key);

        internal static void Queue(KeyCode key, bool down, Vector2? pos) => pending.Add((key, down, pos));

        /// <summary>Applies queued events in order, stopping before one that would press or release a key twice in a frame.</summary>
        internal static void BeginFrame() {
            downs.Clear();
            ups.Clear();
            int n = 0;
            for (; n < pending.Count; n++) {
                var (key, down, pos) = pending[n];
                if (key != KeyCode.None) {
                    if (downs.Contains(key) || ups.Contains(key)) break;
                    if (down) { if (held.Add(key)) downs.Add(key); }
                    else if (held.Remove(key)) ups.Add(key);
                }
                if (pos.HasValue) mousePosition = pos.Value;
            }
            pending.RemoveRange(0, n);
        }

        internal static void Reset() {
            pending.Clear(); held.Clear(); downs.Clear(); ups.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen {
        /// <summary>
        /// Fixed at 1080 by 1920 until the host calls SetScreen, whereas Unity reports the real
        /// window size.
        /// </summary>
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;

        internal static void Reset() {
            width = 1080; height = 1920;
            autorotateToPortrait = autorotateToPortraitUpsideDown = autorotateToLandscapeLeft = autorotateToLandscapeRight = true;
        }
    }

    public static class Application {
        public static int targetFrameRate { get; set; } = -1;
    }

    public static class Debug {
        /// <summary>
        /// Writes to standard output, with a plain text prefix for warnings and errors, instead of
        /// to Unity's console.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public struct LayerMask {
        static readonly Dictionary<string, int> builtIn = new Dictionary<string, int> {
            ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5 };
        static readonly List<string> user = new List<string>();

        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int v) => new LayerMask { mask = v };

        /// <summary>Built-in layers by name; any other name gets the next user layer from 8 on first use.</summary>
        public static int NameToLayer(string layerName) {
            if (builtIn.TryGetValue(layerName, out int l)) return l;
            int i = user.IndexOf(layerName);
            // Unity gives -1 for a name that is not set up as a layer; here such a name is handed
            // the next free user layer (8 for the first new name, 9 for the next), and -1 comes
            // only once all 24 slots from 8 to 31 are taken.
            if (i < 0) {
                if (user.Count >= 24) return -1;
                user.Add(layerName);
                i = user.Count - 1;
            }
            return 8 + i;
        }
        internal static void Reset() => user.Clear();
    }

    public static class Random {
        static System.Random rng = new System.Random();
        /// <summary>
        /// Backed by System.Random, so a given seed yields a different sequence here than the same
        /// seed yields in Unity.
        /// </summary>
        public static void InitState(int seed) => rng = new System.Random(seed);
        /// <summary>In [0, 1], both ends included.</summary>
        public static float value => (float)(rng.Next() / (double)(int.MaxValue - 1));
        public static float Range(float min, float max) => min + (max - min) * value;
        /// <summary>In [min, max); min when max is not above min.</summary>
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    }

    /// <summary>Serialized fields (public or [SerializeField]) as JSON.</summary>
    public static class JsonUtility {
        public static string ToJson(object obj) {
            if (obj == null) return "";
            var sb = new StringBuilder();
            Write(sb, obj, 0);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object v, int depth) {
            switch (v) {
                case null: sb.Append("null"); return;
                case string s: sb.Append('"').Append(s.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"'); return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case Enum e: sb.Append(Convert.ToInt64(e)); return;
                case IConvertible c when v.GetType().IsPrimitive: sb.Append(c.ToString(CultureInfo.InvariantCulture)); return;
                case Object o when depth > 0: sb.Append("{\"instanceID\":").Append(o.GetHashCode()).Append('}'); return;
                case IList l:
                    sb.Append('[');
                    for (int i = 0; i < l.Count; i++) { if (i > 0) sb.Append(','); Write(sb, l[i], depth + 1); }
                    sb.Append(']');
                    return;
            }
            sb.Append('{');
            bool first = true;
            for (var t = v.GetType(); t != null && t != typeof(object) && depth < 10; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (!first) sb.Append(',');
                    first = false;
                    sb.Append('"').Append(f.Name).Append("\":");
                    Write(sb, f.GetValue(v), depth + 1);
                }
            sb.Append('}');
        }
    }
}
