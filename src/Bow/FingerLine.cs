/*
 * Draws a straight four-point line from the press point to the current drag point at the fixed
 * depth customZ. HideLine makes Update pull the end back to the start, then everything disables.
 * The component is enabled only from ShowLine until that retract finishes.
 */
using UnityEngine;

namespace Bow {
    public class FingerLine : MonoBehaviour {
        [SerializeField]
        private float hideSpeed = 5;
        [SerializeField]
        private float customZ = -5;
        private bool isShowed, isHideAnimating;
        private LineRenderer line;
        private Vector3 startPos, endPos;

        void Awake() {
            line = GetComponentInChildren<LineRenderer>();
            // Four points along the line, at 0, 0.33, 0.66 and 1 of the way.
            line.positionCount = 4;
            line.enabled = false;
            this.enabled = false;
        }

        private void RefreshLinePositions() {
            line.SetPosition(0, startPos);
            line.SetPosition(1, Vector3.Lerp(startPos, endPos, 0.33f));
            line.SetPosition(2, Vector3.Lerp(startPos, endPos, 0.66f));
            line.SetPosition(3, endPos);
        }

        /// <summary>
        /// Ignored while already shown. It collapses both ends onto the start and cancels a running
        /// retract.
        /// </summary>
        public void ShowLine(Vector3 startWorldPos) {
            if (isShowed)
                return;
            this.enabled = isShowed = true;
            isHideAnimating = false;
            startWorldPos.z = customZ;
            startPos = endPos = startWorldPos;
            line.enabled = true;
        }

        public void UpdateEndPos(Vector3 endWorldPos) {
            endWorldPos.z = customZ;
            endPos = endWorldPos;
            RefreshLinePositions();
        }

        /// <summary>
        /// Only flags the retract; Update moves the end and turns the line off.
        /// </summary>
        public void HideLine() {
            if (isShowed) {
                isShowed = false;
                isHideAnimating = true;
            }
        }

        void Update() {
            if (isHideAnimating) {
                // Moves hideSpeed × delta of the remaining distance each frame, e.g. 5 × 0.016 =
                // 8%. It stops once the XY gap is below 0.01.
                endPos = Vector3.Lerp(endPos, startPos, hideSpeed * Time.smoothDeltaTime);
                RefreshLinePositions();
                if (Vector2.Distance(endPos, startPos) < 0.01f) {
                    this.enabled = line.enabled = isHideAnimating = false;
                }
            }
        }
    }
}
