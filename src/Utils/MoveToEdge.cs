/*
 * Moves an object once, a frame after Start, toward a chosen screen edge or corner so that its
 * collider's world bounds sit just inside that edge. The edge point comes from the camera's
 * ScreenToWorldPoint and is shifted inward by half the collider size. It is then blended from the
 * start position by percentToMove_0_1. Depth always stays at the starting z.
 */
using System.Collections;

using UnityEngine;


namespace Utils {
    /// <summary>
    /// Moves the pivot of an object to the Screen Edge. Used to move UI elements to screen edges
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class MoveToEdge : MonoBehaviour {
        /// <summary>
        /// Screen Edge with Screen WidthxHeight resolution
        /// </summary>
        public enum ScreenEdge {
            Top,
            Right,
            Left,
            Bottom,
            RightBottom,
            LeftBottom,
            TopLeft,
            TopRight
        }

        /// <summary>
        /// If this is left empty, Start falls back to Camera.main.
        /// </summary>
        [SerializeField] private Camera       camera;
        [SerializeField] private ScreenEdge   destinationEdge;
        /// <summary>
        /// Blend factor from start to edge. Mathf.Lerp clamps it to 0..1, so 0 leaves the object in
        /// place and 0.5 moves it halfway.
        /// </summary>
        [SerializeField] private float        percentToMove_0_1 = 1;

        private Transform trans;
        private Collider  baseCollider;

        /// <summary>
        /// Working values kept as fields; originPos is the position captured in Start, before any
        /// move.
        /// </summary>
        private Vector3 tmpWorldPos;
        private Vector3 originPos;
        private Vector3 edge;

        private IEnumerator Start() {
            if (camera == null) {
                camera = Camera.main;
            }

            trans = transform;
            originPos = trans.position;
            baseCollider = GetComponent<Collider>();
            // Defers ToEdge to the next frame; originPos is already taken, so the blend starts
            // from the position the object had at Start.
            yield return null;
            ToEdge();
        }

        /// <summary>
        /// Moves an object to screen edge
        /// </summary>
        private void ToEdge() {
            // In screen space (0, 0) is the bottom-left corner and (Screen.width, Screen.height)
            // the top-right. With a screen z of 0 and an orthographic camera, the x and y of the
            // converted point are that corner in world units.
            switch (destinationEdge) {
                case ScreenEdge.Right:
                    edge = new Vector3(Screen.width, 0, 0);
                    tmpWorldPos = camera.ScreenToWorldPoint(edge);
                    // Half the collider width keeps the object's side, not its pivot, on the edge.
                    // The edge point already includes the camera's position. Example: camera at x 3
                    // with the right edge at 11.89 and a collider 2 wide gives 11.89 - 1 = 10.89.
                    tmpWorldPos.x -= baseCollider.bounds.size.x * .5f;
                    tmpWorldPos.y = originPos.y;
                    tmpWorldPos.z = originPos.z;

                    ///Линейно интерполируем позицию
                    tmpWorldPos.x = Mathf.Lerp(originPos.x, tmpWorldPos.x,
                                               percentToMove_0_1);

                    break;
                case ScreenEdge.Top:
                    edge = new Vector3(0, Screen.height, 0);
                    tmpWorldPos = camera.ScreenToWorldPoint(edge);
                    // Top and Bottom keep the start x and move along y only, just as Right and
                    // Left keep the start y.
                    tmpWorldPos.x = originPos.x;
                    // collider.bounds is a world-space box, so its size already includes the
                    // object's scale and rotation.
                    tmpWorldPos.y -= baseCollider.bounds.size.y * .5f;
                    tmpWorldPos.z = originPos.z;

                    ///Линейно интерполируем позицию
                    tmpWorldPos.y = Mathf.Lerp(originPos.y, tmpWorldPos.y,
                                               percentToMove_0_1);
                    break;
                case ScreenEdge.Left:
                    // Left and Bottom both start from the bottom-left corner (0, 0); only the axis
                    // that is moved differs.
                    edge = new Vector3(0, 0, 0);
                    tmpWorldPos = camera.ScreenToWorldPoint(edge);
                    tmpWorldPos.x += baseCollider.bounds.size.x * .5f;
                    tmpWorldPos.y = originPos.y;
                    tmpWorldPos.z = originPos.z;

                    ///Линейно интерполируем позицию
                    tmpWorldPos.x = Mathf.Lerp(originPos.x, tmpWorldPos.x,
                                               percentToMove_0_1);
                    break;
                case ScreenEdge.Bottom:
                    edge = new Vector3(0, 0, 0);
                    tmpWorldPos = camera.ScreenToWorldPoint(edge);
                    tmpWorldPos.x = originPos.x;
                    // Adding half the height lifts the object so that its bottom, not its pivot,
                    // rests on the screen's lower edge.
                    tmpWorldPos.y += baseCollider.bounds.size.y * .5f;
                    tmpWorldPos.z = originPos.z;

                    ///Линейно интерполируем позицию
                    tmpWorldPos.y = Mathf.Lerp(originPos.y, tmpWorldPos.y,
                                               percentToMove_0_1);
                    break;
                case ScreenEdge.RightBottom:
                    edge = new Vector3(Screen.width, 0, 0);
                    tmpWorldPos = camera.ScreenToWorldPoint(edge);
                    // Corners move both axes. Example: a bottom-right corner at world (5, -8), a
                    // collider 2 by 1, a start of (0, 0) and a percent of 0.5 give (4, -7.5)
                    // before the blend and (2, -3.75) after it.
                    tmpWorldPos.x -= baseCollider.bounds.size.x * .5f;
                    tmpWorldPos.y += baseCollider.bounds.size.y * .5f;
                    tmpWorldPos.z = originPos.z;

                    ///Линейно интерполируем позицию
                    tmpWorldPos.x = Mathf.Lerp(originPos.x, tmpWorldPos.x,
                                               percentToMove_0_1);
                    tmpWorldPos.y = Mathf.Lerp(originPos.y, tmpWorldPos.y,
                                               percentToMove_0_1);
                    break;
                case ScreenEdge.LeftBottom:
                    edge = new Vector3(0, 0, 0);
                    tmpWorldPos = camera.ScreenToWorldPoint(edge);
                    tmpWorldPos.x += baseCollider.bounds.size.x * .5f;
                    tmpWorldPos.y += baseCollider.bounds.size.y * .5f;
                    tmpWorldPos.z = originPos.z;

                    ///Линейно интерполируем позицию
                    tmpWorldPos.x = Mathf.Lerp(originPos.x, tmpWorldPos.x,
                                               percentToMove_0_1);
                    tmpWorldPos.y = Mathf.Lerp(originPos.y, tmpWorldPos.y,
                                               percentToMove_0_1);
                    break;
                // TopLeft uses screen (0, Screen.height) and moves right by half the width and
                // down by half the height.
                case ScreenEdge.TopLeft:
                    edge = new Vector3(0, Screen.height, 0);
                    tmpWorldPos = camera.ScreenToWorldPoint(edge);
                    tmpWorldPos.x += baseCollider.bounds.size.x * .5f;
                    tmpWorldPos.y -= baseCollider.bounds.size.y * .5f;
                    tmpWorldPos.z = originPos.z;

                    ///Линейно интерполируем позицию
                    tmpWorldPos.x = Mathf.Lerp(originPos.x, tmpWorldPos.x,
                                               percentToMove_0_1);
                    tmpWorldPos.y = Mathf.Lerp(originPos.y, tmpWorldPos.y,
                                               percentToMove_0_1);

                    break;
                // TopRight starts from the full screen size and moves inward on both axes.
                case ScreenEdge.TopRight:
                    edge = new Vector3(Screen.width, Screen.height, 0);
                    tmpWorldPos = camera.ScreenToWorldPoint(edge);
                    tmpWorldPos.x -= baseCollider.bounds.size.x * .5f;
                    tmpWorldPos.y -= baseCollider.bounds.size.y * .5f;
                    tmpWorldPos.z = originPos.z;

                    ///Линейно интерполируем позицию
                    tmpWorldPos.x = Mathf.Lerp(originPos.x, tmpWorldPos.x,
                                               percentToMove_0_1);
                    tmpWorldPos.y = Mathf.Lerp(originPos.y, tmpWorldPos.y,
                                               percentToMove_0_1);
                    break;
            }

            // All eight cases set all three coordinates before this single assignment.
            trans.position = tmpWorldPos;
        }
    }
}
