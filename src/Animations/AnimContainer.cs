/*
 * Grows the transform from the scale captured in Awake toward that scale times endScaleMultiplier
 * with a tween, and raises OnEnd when the tween completes. StartAnim first stops the running tween
 * and resets the scale, so repeated calls restart from the Awake scale.
 */
namespace Animations
{
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>
    /// Pickup animation: scales its transform by endScaleMultiplier over duration, then invokes OnEnd.
    /// </summary>
    public class AnimContainer : MonoBehaviour
    {
        public UnityEvent OnEnd = new UnityEvent();

        [SerializeField]
        private float duration = 0.3f;

        [SerializeField]
        private float endScaleMultiplier = 1.5f;

        private Vector3 defaultScale;
        private Tweener anim;

        private void Awake()
        {
            defaultScale = transform.localScale;
        }

        public void StartAnim()
        {
            StopAnim(true);
            // With the defaults, an Awake scale of 1 reaches 1.5 after 0.3 seconds.
            anim = transform.DOScale(defaultScale * endScaleMultiplier, duration).OnComplete(OnEnd.Invoke);
        }

        public void StopAnim(bool reset)
        {
            if (anim != null)
            {
                anim.OnComplete(null);
                anim.Kill();
                anim = null;
            }

            if (reset)
            {
                transform.localScale = defaultScale;
            }
        }
    }
}
