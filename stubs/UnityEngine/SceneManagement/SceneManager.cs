// Stand-in for the Unity engine: scenes, the loaded-scene list and the scene events.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene {
        internal sealed class Data {
            public string name, path;
            public int buildIndex, handle;
            public bool isLoaded;
        }

        readonly Data d;
        internal Scene(Data d) { this.d = d; }

        public string name => d?.name;
        public string path => d?.path;
        public int buildIndex => d?.buildIndex ?? -1;
        public bool isLoaded => d != null && d.isLoaded;
        public bool IsValid() => d != null;
        /// <summary>The scene's top-level objects in creation order.</summary>
        public GameObject[] GetRootGameObjects() {
            var l = new List<GameObject>();
            // An invalid scene gives an empty array in this stub, and an unloaded one still lists
            // its objects, unlike Unity, which throws an ArgumentException when the scene is
            // invalid or not loaded.
            foreach (var go in Engine.objects) if (go.transform.parentT == null && go.sceneData == d && d != null) l.Add(go);
            return l.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.d == b.d;
        public static bool operator !=(Scene a, Scene b) => a.d != b.d;
        public override bool Equals(object o) => o is Scene s && s.d == d;
        public override int GetHashCode() => d?.handle ?? 0;
    }

    public static class SceneManager {
        static readonly List<Scene.Data> loaded = new List<Scene.Data>();
        static readonly Dictionary<string, int> buildIndices = new Dictionary<string, int>();
        static int handles;
        internal static Scene.Data active;
        internal static readonly Scene.Data DontDestroyScene = new Scene.Data { name = "DontDestroyOnLoad", path = "", buildIndex = -1, handle = -1, isLoaded = true };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);
        public static Scene GetActiveScene() => new Scene(active);

        /// <summary>A scene's build index is fixed by the order in which names are first loaded.</summary>
        internal static Scene.Data Add(string name) {
            if (!buildIndices.TryGetValue(name, out int index)) buildIndices[name] = index = buildIndices.Count;
            var d = new Scene.Data { name = name, path = "Assets/Scenes/" + name + ".unity", buildIndex = index, handle = ++handles, isLoaded = true };
            loaded.Add(d);
            active = d;
            return d;
        }

        internal static void Unload(Scene.Data d) {
            d.isLoaded = false;
            loaded.Remove(d);
            if (active == d) active = null;
            sceneUnloaded?.Invoke(new Scene(d));
        }

        internal static void Loaded(Scene.Data d, Scene.Data previous) {
            // The mode passed is always Single in this stub, whereas Unity reports the mode the
            // scene was actually loaded with, so additive loads arrive as Additive there.
            sceneLoaded?.Invoke(new Scene(d), LoadSceneMode.Single);
            activeSceneChanged?.Invoke(new Scene(previous), new Scene(d));
        }

        /// <summary>Scenes are forgotten; handlers added to the events stay, as they would for the whole run.</summary>
        internal static void Reset() {
            loaded.Clear();
            buildIndices.Clear();
            active = null;
        }
    }
}
