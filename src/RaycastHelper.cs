/*
 * Static helpers that cast a physics ray, either through a camera's screen point (the mouse by
 * default) or from an origin along a direction, and return the hit through one shared static
 * field.
 */
using UnityEngine;


public class RaycastHelper : MonoBehaviour {
    private static RaycastHit hitInfo;

    public static RaycastHit RayCast(Camera camera, LayerMask layerMask, float maxDistance =
        500f, Vector3? mousePosition = null) {
        Vector3 posNow =
            mousePosition == null ? Input.mousePosition : mousePosition.Value;
        posNow.z = 0f;

        // With a null camera no cast runs, so the hit from the previous call is returned.
        if (camera != null) {
            Physics.Raycast(camera.ScreenPointToRay(posNow), out hitInfo, maxDistance,
                            layerMask);
        }

        return hitInfo;
    }


    public static RaycastHit RayCast(Vector3 origin, Vector3 direction, LayerMask layerMask, float maxDistance =
                                         500f) {
        Physics.Raycast(origin, direction, out hitInfo, maxDistance, layerMask);
        return hitInfo;
    }
}
