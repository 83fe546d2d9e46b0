/*
 * Scales the bow in and out with DOTween tweens. It also bends the bow and moves its arrow holders
 * according to a tension value between 0 and 1. Show and Hide both go through DoAnim, which first
 * kills any running scale tween, so only one tween is ever active. When that tween completes, it
 * raises OnShowEndEvent or OnHideEndEvent. TensionAnimPercent only sets a target, and Update eases
 * the current tension toward it each frame. Awake starts the bow hidden and unbent.
 */
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.Events;

namespace Bow
{
    public class BowAnim : MonoBehaviour
    {
        private const int CustomRenderQueue = 3000;

        public UnityEvent OnShowEndEvent;
        public UnityEvent OnHideEndEvent;

        [SerializeField]
        float showDuration = .3f;
        [SerializeField]
        float hideDuration = .15f;
        [SerializeField]
        float hideDelay = .2f;

        [SerializeField]
        float showDelay;
        [SerializeField]
        bool showAlwaysFromStart;

        [SerializeField]
        Ease showEase = Ease.OutBack;
        [SerializeField]
        Ease hideEase = Ease.InSine;

        [SerializeField]
        SkinnedMeshRenderer bowMeshRend;

        [SerializeField]
        float[] arrowRots = new float[] { 0f, 10, -10 };
        [SerializeField]
        Vector2 arrowParentStartPos;
        [SerializeField]
        Vector2 arrowParentEndPos;

        [SerializeField]
        Transform[] arrowParents;

        Transform trans;
        Vector3 tmpVec3;
        float bowOffsetInZ;

        Vector3 showScale = new Vector3(1f, 1f, 1f);
        Vector3 hideScale = new Vector3(0f, 0f, 0f);

        Tweener animMatTween;
        Material bowMat;

        void Awake() {
            trans = transform;
            bowOffsetInZ = trans.position.z;
            // Reading renderer.material gives this renderer its own material instance, so the
            // render queue and SetAlpha affect this bow only.
            bowMat = bowMeshRend.material;
            bowMat.renderQueue = CustomRenderQueue;

            // With current and target both zero, Update does nothing until TensionAnimPercent sets
            // a new target.
            tensionPercent = tensionTargetPercent = 0f;

            // Snaps the scale to zero with no tween, so OnHideEnd and OnHideEndEvent do not fire
            // at startup.
            Hide(true);
        }

        void OnDestroy() {
            // The material copy made in Awake belongs to this bow alone.
            Destroy(bowMat);
        }

        internal void SetAlpha(float a) {
            Color c = bowMat.color;
            c.a = a;
            bowMat.color = c;
        }

        [SerializeField]
        float tensionAnimSpeed = 1f;

        float tensionPercent;
        float tensionTargetPercent;

        [Range(0f, 1f)]
        public float editorAnimPercent;

        /// <summary>
        /// With now false, only the target changes and Update animates toward it. With now true,
        /// the jump makes current equal target, so Update stays idle.
        /// </summary>
        internal void TensionAnimPercent(float percent, bool now) {
            tensionTargetPercent = percent;
            if (now) {
                SetTension(percent);
            }
        }

        void SetTension(float percent) {
            tensionPercent = percent;
            // Blend shape weights run from 0 to 100, so a percent of 0.5 gives a weight of 50.
            bowMeshRend.SetBlendShapeWeight(0, percent * 100f);
            tmpVec3 = Vector2.Lerp(arrowParentStartPos, arrowParentEndPos, percent);
            // The Vector2 lerp arrives with z of 0, so z is replaced with the bow's starting z
            // minus 0.1.
            tmpVec3.z = bowOffsetInZ - .1f;

            for (int i = 0; i < arrowParents.Length; i++) {
                arrowParents[i].localPosition = tmpVec3;
                // Each holder tilts from arrowRots[i] at rest to half of it at full tension. For
                // example, 10 degrees becomes 7.5 at 0.5 and 5 at 1. arrowRots needs at least as
                // many entries as arrowParents.
                arrowParents[i].localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(arrowRots[i], arrowRots[i] * .5f, percent));
            }
        }

        void Update() {
            if (Mathf.Abs(tensionPercent - tensionTargetPercent) > Mathf.Epsilon) {
                // Each frame covers the fraction unscaledDeltaTime times tensionAnimSpeed of the
                // remaining gap, so the motion slows as it nears the target. Unscaled time keeps
                // it moving when Time.timeScale changes.
                SetTension(Mathf.Lerp(tensionPercent, tensionTargetPercent, Time.unscaledDeltaTime * tensionAnimSpeed));
            }
        }

        internal void Show() {
            DoAnim(true, false, OnShowEnd);
        }

        internal void Show(bool now) {
            DoAnim(true, now, OnShowEnd);
        }

        internal void Hide() {
            DoAnim(false, false, OnHideEnd);
        }

        internal void Hide(bool now) {
            DoAnim(false, now, OnHideEnd);
        }

        private void DoAnim(bool state, bool now, UnityAction actionOnEnd) {
            Clean();
            if (now) {
                trans.localScale = state ? showScale : hideScale;
            }
            else {
                // Forces a show to start from zero scale even if a hide was interrupted partway.
                if (state && showAlwaysFromStart)
                    trans.localScale = hideScale;
                animMatTween = trans.DOScale(state ? showScale : hideScale, state ? showDuration : hideDuration).SetEase(state ? showEase : hideEase).OnComplete(actionOnEnd.Invoke).SetDelay(state ? showDelay : hideDelay);
            }
        }

        void OnShowEnd() {
            Clean();
            if (OnShowEndEvent != null)
                OnShowEndEvent.Invoke();
        }
        void OnHideEnd() {
            Clean();
            if (OnHideEndEvent != null)
                OnHideEndEvent.Invoke();
        }

        /// <summary>
        /// Detaches the completion callback before killing, so a superseded show or hide never
        /// raises its end event.
        /// </summary>
        void Clean() {
            if (animMatTween != null) {
                animMatTween.OnComplete(null);
                animMatTween.Kill();
                animMatTween = null;
            }
        }
    }
}
