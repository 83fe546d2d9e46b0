/*
 * Gives each MonoBehaviour type T a single static instance, kept separately for each closed
 * generic type. While the field is null, reading Instance or IsInstanceExists searches the scene
 * with FindObjectOfType; otherwise the first object of T to run Awake claims the field.
 */
using UnityEngine;


public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour {
    /// <summary>
    /// Error message if singleton is null
    /// </summary>
    private const string SingletonIsNull = "An instance of {0} is needed in the scene, but there is none.";

    protected static T instance;


    public static T Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType(typeof(T)) as T;
            }

            return instance;
        }
    }

    public static bool IsInstanceExists {
        get {
            if (instance == null) {
                instance = (T)FindObjectOfType(typeof(T));
            }

            return instance != null;
        }
    }

    private void Awake() {
        if (instance == null) {
            instance = GetComponent<T>();
        }
    }
}
