/*
 * Static helpers for scene hierarchies: reordering children by world z, assigning a layer down a
 * hierarchy unless a tagged object stops it, picking a main scene, listing loaded scenes, and
 * collecting components of a type. The component searches walk each scene's root objects and
 * gather from their hierarchies. The single-scene overload defaults to MainScene, and the
 * all-scenes search draws its scenes from LoadedScenes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameObjectUtils
{
    public const string IngoreDeepLayerChangeTag = "IngoreDeepLayerChange";

    public static void SortByZPosition(GameObject obj)
    {
        var children = new List<Transform> ();
        for (int i = 0; i < obj.transform.childCount; i++) {
            children.Add (obj.transform.GetChild (i));
        }
        // Sorts ascending by world z, so a child at z = 1 ends before one at z = 3. List.Sort is
        // not stable, so children with equal z may change relative order.
        children.Sort(delegate (Transform x, Transform y)
            {
                if (x.position.z > y.position.z)
                    return 1;
                else if (x.position.z < y.position.z)
                    return -1;
                else
                    return 0;
            }
        );

        // Giving indices 0 to n-1 in sorted order makes the sibling order match the sort.
        for (int i = 0; i < children.Count; i++) {
            children[i].SetSiblingIndex (i);
        }
        children.Clear ();
    }

    public static void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }
        // A tagged object keeps its layer, and because this return comes before the loop, its
        // whole subtree is left unchanged too.
        if (obj.tag == GameObjectUtils.IngoreDeepLayerChangeTag)
        {
            return;
        }
        obj.layer = newLayer;
    
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObjectUtils.SetLayerRecursively(obj.transform.GetChild(i).gameObject, newLayer);
        }
    }

    /// <summary>
    /// -1 means not yet looked up; once set, the index is reused on later reads.
    /// </summary>
    static int mainSceneID = -1;
    public static Scene MainScene
    {
        get{
            if (mainSceneID == -1) {
                for (int i = 0; i < SceneManager.sceneCount; i++) {
                    // Case-insensitive substring match, so a scene named "MainMenu" at index 2 is
                    // chosen if no earlier scene matches; with no match, index 0 is used.
                    if (SceneManager.GetSceneAt (i).name.ToLower ().Contains ("main")) {
                        mainSceneID = i;
                        break;
                    }
                }
                if (mainSceneID == -1)
                    mainSceneID = 0;
            }

            return SceneManager.GetSceneAt (mainSceneID);
        }
    }

    static List<Scene> loadedScenes = new List<Scene>();
    public static Scene[] LoadedScenes{
        get{
            // The shared list is cleared and refilled on each read, and ToArray hands the caller a
            // separate array.
            loadedScenes.Clear ();
            for (int i = 0; i < SceneManager.sceneCount; i++) {
                if (SceneManager.GetSceneAt (i).isLoaded)
                    loadedScenes.Add (SceneManager.GetSceneAt (i));
            }
            return loadedScenes.ToArray ();
        }
    }

    public static T[] FindAllObjectsOfTypeOnScene<T>(bool includeInactive, Scene scene)
    {
        var ret = new List<T> ();
        var rootObjects = scene.GetRootGameObjects ();
        for (int i = 0; i < rootObjects.Length; i++) {
            // GetComponentsInChildren includes the root itself, and includeInactive decides
            // whether inactive objects are searched.
            ret.AddRange (rootObjects [i].GetComponentsInChildren<T> (includeInactive));
        }

        return ret.ToArray ();
    }

    public static T[] FindAllObjectsOfTypeOnScene<T>(bool includeInactive)
    {
        return FindAllObjectsOfTypeOnScene<T> (includeInactive, MainScene);
    }

    public static T[] FindAllObjectsOfTypeOnAllScenes<T>(bool includeInactive)
    {
        var ret = new List<T> ();
        var loadedScenes = LoadedScenes;
        for (int k = 0; k < loadedScenes.Length; k++) {
            var rootObjects = loadedScenes[k].GetRootGameObjects ();
            for (int i = 0; i < rootObjects.Length; i++) {
                ret.AddRange (rootObjects [i].GetComponentsInChildren<T> (includeInactive));
            }
        }

        return ret.ToArray ();
    }
}
