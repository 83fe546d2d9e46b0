// Stand-in for the Unity engine: Camera (projection math for screen, viewport and world points; nothing is drawn).
using System;

namespace UnityEngine {
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour {
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private RenderTexture m_TargetTexture;

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }
        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
        public int pixelWidth => m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
        public int pixelHeight => m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
        /// <summary>
        /// Computed afresh from the pixel size on each read, giving 1 when the height is 0, and it
        /// has no setter, whereas Unity's Camera.aspect can also be set.
        /// </summary>
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main {
            get {
                foreach (var go in Engine.objects)
                    if (go.CompareTag("MainCamera") && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }

        /// <summary>Nothing is drawn.</summary>
        public void Render() { }

        /// <summary>Half the visible height at distance z in front of the camera.</summary>
        float HalfHeight(float z) => m_Orthographic ? m_OrthographicSize : z * (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>
        /// Divides by the full pixel size because this camera has no viewport rect, whereas Unity
        /// maps the point through the camera's pixelRect.
        /// </summary>
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);

        /// <summary>Screen x, y in pixels (origin bottom-left) and z as distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p) {
            var v = ScreenToViewportPoint(p);
            float h = HalfHeight(p.z);
            return transform.position + transform.rotation * new Vector3((v.x * 2 - 1) * h * aspect, (v.y * 2 - 1) * h, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w) {
            var l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float h = HalfHeight(l.z);
            return new Vector3((l.x / (h * aspect) * 0.5f + 0.5f) * pixelWidth, (l.y / h * 0.5f + 0.5f) * pixelHeight, l.z);
        }

        public Ray ScreenPointToRay(Vector3 p) {
            var near = ScreenToWorldPoint(new Vector3(p.x, p.y, m_NearClipPlane));
            return new Ray(near, m_Orthographic ? transform.forward : near - transform.position);
        }
    }
}
