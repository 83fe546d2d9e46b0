// Stand-in for the Tapjoy SDK's UnityCompat layer: keeps and logs the scene hooks it is handed.
using System;
using UnityEngine;

namespace TapjoyUnity.Internal.UnityCompat {
    public static class ApiBindingAndroid {
        public static bool Installed { get; private set; }

        public static void Install() {
            Installed = true;
            Debug.Log("[Tapjoy] binding installed");
        }
    }

    public sealed class SceneCompat {
        public readonly object scene;
        public readonly bool valid;
        public readonly int buildIndex;
        public readonly string name;
        public readonly string path;

        public SceneCompat(object scene, bool valid, int buildIndex, string name, string path) {
            this.scene = scene;
            this.valid = valid;
            this.buildIndex = buildIndex;
            this.name = name;
            this.path = path;
        }

        public override string ToString() {
            return name + (valid ? "" : " (invalid)") + " #" + buildIndex;
        }
    }

    public static class UnityDependency {
        public static Func<int> sceneCount;
        public static Func<SceneCompat> GetActiveScene;
        public static Func<int, SceneCompat> GetSceneAt;
        public static Func<object, string> ToJson;

        public static SceneCompat LastLoadedScene { get; private set; }
        public static SceneCompat LastUnloadedScene { get; private set; }
        public static SceneCompat ActiveScene { get; private set; }

        public static void OnActiveSceneChanged(SceneCompat oldScene, SceneCompat newScene) {
            ActiveScene = newScene;
            Debug.Log("[Tapjoy] active scene changed: " + oldScene + " -> " + newScene);
        }

        public static void OnSceneLoaded(SceneCompat scene, int mode) {
            LastLoadedScene = scene;
            Debug.Log("[Tapjoy] scene loaded: " + scene + ", mode " + mode + ", " + sceneCount() + " scene(s)");
        }

        public static void OnSceneUnloaded(SceneCompat scene) {
            LastUnloadedScene = scene;
            Debug.Log("[Tapjoy] scene unloaded: " + scene);
        }
    }
}
