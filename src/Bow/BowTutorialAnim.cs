/*
 * Plays a looping hand demo of press, drag and release. It drives BowController through the same
 * ShowBow, SetTensionEndPos and Shot calls that real input uses. The static IsTutorialAnim flag is
 * shared with BowController, which ends the demo on the first real press. The coroutine is started
 * by name so EndTutorialAnim can stop it by the same name.
 */
using System.Collections;
using UnityEngine;

namespace Bow {
    public class BowTutorialAnim : MonoBehaviour {
        private const string TutorialAnimCorName = "TutorialAnim";
        /// <summary>
        /// Static, so every instance and BowController see one shared flag.
        /// </summary>
        public static bool IsTutorialAnim;
        [SerializeField]
        private Transform handContent;
        [SerializeField]
        private Vector2 startHandPos;
        [SerializeField]
        private Vector2 endHandPos;
        [SerializeField]
        private float handPressedAlpha = 0.7f;
        [SerializeField]
        private float handPressedScale = 0.85f;
        /// <summary>
        /// Drag end points, used one after another on each loop.
        /// </summary>
        [SerializeField]
        private Vector2[] handPositions;
        /// <summary>
        /// Overwritten when the demo starts: the tension path is skipped whenever swipe-to-shot is
        /// off.
        /// </summary>
        [SerializeField]
        private bool skipTensionAnimPos;
        [SerializeField]
        private bool splitShotPos = true;
        [SerializeField]
        private float tensionAnimSpeed = 8;
        [SerializeField]
        private float handAlphaAnimSpeed = 5, handScaleAnimSpeed = 5;
        [SerializeField]
        private float waitBeforeShoot = 0.5f;
        [SerializeField]
        private float delayBetweenSequence = 1.5f;


        private BowController bowController;
        private SpriteRenderer handImg;

        /// <summary>
        /// Setting the flag true first lets EndTutorialAnim pass its guard, so the hand starts
        /// hidden and the bow at full alpha.
        /// </summary>
        void Start() {
            handImg = handContent.GetComponentInChildren<SpriteRenderer>();
            bowController = BowController.Instance;
            IsTutorialAnim = true;
            EndTutorialAnim();
        }

        public void StartTutorialAnim() {
            if (IsTutorialAnim)
                return;
            IsTutorialAnim = true;
            StartCoroutine(TutorialAnimCorName);
        }

        /// <summary>
        /// Dims the bow to half alpha, waits half a second, then repeats fade in, press, aim,
        /// shoot, release and fade out until the coroutine is stopped.
        /// </summary>
        IEnumerator TutorialAnim() {
            bowController.SetAlpha(.5f);
            int handPosID = 0;
            float time = 0;
            skipTensionAnimPos = !bowController.swipeToShotState;
            yield return new WaitForSeconds(0.5f);
            while (true) {
                Vector3 handPos = handPositions[handPosID];
                // Cycles the index; with three positions it goes 0, 1, 2, 0.
                handPosID = (handPosID + 1) % handPositions.Length;
                Color col = handImg.color;
                col.a = 0;
                handImg.color = col;
                Vector3 targetHandPos;
                // Without the tension path the hand appears directly at its aim point; otherwise
                // it starts at startHandPos.
                if (skipTensionAnimPos)
                    targetHandPos = handPos;
                else
                    targetHandPos = startHandPos;
                targetHandPos.z = handContent.position.z;
                handContent.position = targetHandPos;
                handContent.localScale = Vector3.one;
                time = 0;
                // alpha up
                do {
                    // time climbs from 0 until it passes 1; at speed 5 this takes about 0.2
                    // seconds, and Lerp clamps the overshoot.
                    time += Time.smoothDeltaTime * handAlphaAnimSpeed;
                    col.a = Mathf.Lerp(0, handPressedAlpha, time);
                    handImg.color = col;
                    yield return null;
                } while (time <= 1);
                // move down
                time = 0;
                do {
                    time += Time.smoothDeltaTime * handScaleAnimSpeed;
                    // Reuses the vector as a uniform scale shrinking from 1 to handPressedScale.
                    targetHandPos.z = targetHandPos.y = targetHandPos.x = Mathf.Lerp(1, handPressedScale, time);
                    handContent.localScale = targetHandPos;
                    yield return null;
                } while (time <= 1);
                // start pressed animation
                bowController.ShowBow();
                if (skipTensionAnimPos) {
                    targetHandPos = handPos;
                    // Without the tension path the aim jumps to the target in a single call.
                    SetTensionPos(targetHandPos);
                } else {
                    if (splitShotPos) {
                        targetHandPos = startHandPos;
                        do {
                            // Each frame moves a fraction of the remaining distance, so the hand
                            // eases out; the loop ends within 0.005 of the target.
                            targetHandPos = Vector2.Lerp(targetHandPos, endHandPos, Time.smoothDeltaTime * tensionAnimSpeed);
                            SetTensionPos(targetHandPos);
                            yield return null;
                        } while (Vector2.Distance(targetHandPos, endHandPos) > .005f);
                    }
                    // second anim
                    targetHandPos = endHandPos;
                    do {
                        targetHandPos = Vector2.Lerp(targetHandPos, handPos, Time.smoothDeltaTime * tensionAnimSpeed);
                        SetTensionPos(targetHandPos);
                        yield return null;
                    } while (Vector2.Distance(targetHandPos, handPos) > .005f);
                }

                // shoot
                yield return new WaitForSeconds(waitBeforeShoot);
                // This fires only if the demo drag reached 0.2 tension; otherwise the arrows are
                // reset.
                bowController.Shot();

                // start pressed end animation
                // up scale
                time = 1;
                // Plays the press animations in reverse, running time from 1 down past 0.
                do {
                    time -= Time.smoothDeltaTime * handScaleAnimSpeed;
                    targetHandPos.z = targetHandPos.y = targetHandPos.x = Mathf.Lerp(1, handPressedScale, time);
                    handContent.localScale = targetHandPos;
                    yield return null;
                } while (time >= 0);
                // alpha down
                time = 1;
                do {
                    time -= Time.smoothDeltaTime * handAlphaAnimSpeed;
                    col.a = Mathf.Lerp(0, handPressedAlpha, time);
                    handImg.color = col;
                    yield return null;
                } while (time >= 0);
                // pressed end animation
                yield return new WaitForSeconds(delayBetweenSequence);
            }
        }

        /// <summary>
        /// Aims the bow at pos and moves the hand there while keeping the hand's own depth.
        /// </summary>
        private void SetTensionPos(Vector3 pos) {
            bowController.SetTensionEndPos(pos);
            pos.z = handContent.position.z;
            handContent.position = pos;
        }

        /// <summary>
        /// Repeat calls do nothing while the flag is false; it restores full bow alpha and hides
        /// the hand.
        /// </summary>
        public void EndTutorialAnim() {
            if (!IsTutorialAnim)
                return;
            IsTutorialAnim = false;

            StopCoroutine(TutorialAnimCorName);
            bowController.SetAlpha(1);
            Color col = handImg.color;
            col.a = 0;
            handImg.color = col;
        }
    }
}
