/*
 * The first Awake installs the Android API binding and connects Unity's scene management to the
 * Tapjoy layer. It forwards scene change, load and unload events to UnityDependency and gives it
 * delegates for the scene count, scene lookup and JSON conversion. Scenes are passed on as
 * SceneCompat values built by Wrap.
 */
using TapjoyUnity.Internal.UnityCompat;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace TapjoyUnity.Internal {
    public sealed class TapjoyUnityInit : MonoBehaviour {
        void Awake() {
            // The flag is static, so later instances skip registration and the handlers are not
            // added twice.
            if (initialized) {
                return;
            }

            initialized = true;

            ApiBindingAndroid.Install();

            SceneManager.activeSceneChanged += (oldScene, newScene) => {
                                                   UnityDependency.OnActiveSceneChanged(Wrap(oldScene),
                                                                                        Wrap(newScene));
                                               };

            // The load mode is passed on as its integer value.
            SceneManager.sceneLoaded += (scene, mode) => {
                                            UnityDependency.OnSceneLoaded(Wrap(scene),
                                                                          (int)mode);
                                        };

            SceneManager.sceneUnloaded += (scene) => {
                                              UnityDependency.OnSceneUnloaded(Wrap(scene));
                                          };

            UnityDependency.sceneCount = () => SceneManager.sceneCount;
            UnityDependency.GetActiveScene = () => Wrap(SceneManager.GetActiveScene());
            UnityDependency.GetSceneAt = (index) => Wrap(SceneManager.GetSceneAt(index));
            UnityDependency.ToJson = JsonUtility.ToJson;
        }

        static SceneCompat Wrap(Scene scene) {
            return new SceneCompat(scene, scene.IsValid(), scene.buildIndex, scene.name,
                                   scene.path);
        }


        static bool initialized;


        static TapjoyUnityInit() { }
    }
}
