/*
 * Keeps an orthographic camera's visible width when the screen is narrower than the minimum
 * aspect: size 5 with a 9:16 minimum on a 0.5 aspect becomes 5 times 0.5625 divided by 0.5, which
 * is 5.625.
 */
using UnityEngine;

namespace Utils {
    [RequireComponent(typeof(Camera))]
    public class CameraAspectFitter : MonoBehaviour {
        [SerializeField] private Vector2 minAcceptableAspectRatio = new Vector2(9, 16);

        private float minAcceptableAspect {
            get { return minAcceptableAspectRatio.x / minAcceptableAspectRatio.y; }
        }

        private Camera cam;
        private float  scaleFactor;

        private void Awake() {
            cam = GetComponent<Camera>();
            scaleFactor = cam.orthographicSize * (minAcceptableAspect);
            if (cam.aspect < minAcceptableAspect) {
                cam.orthographicSize = scaleFactor / cam.aspect;
            }
        }
    }
}
