/*
 * Plays a DOTween shake on the transform's position, rotation or scale, and can start it on
 * enable. StartShake picks the completion callback: StopShake for a single run, or DoLoop, which
 * starts again after a random delay between loopDelayFrom and loopDelayTo. A running shake is
 * stopped before a new one starts. StopShake clears the callback, then completes and kills the
 * tween.
 */
using DG.Tweening;
using UnityEngine;

public class ShakeAnim : MonoBehaviour {
    public enum ShakeType {
        POSITION,
        ROTATION,
        SCALE
    }

    public ShakeType shakeType = ShakeType.SCALE;

    public bool TEST;

    public float duration = 1f;
    public Vector3 strength = new Vector3(1f, 1f, 0f);
    public int vibrato = 10;
    public float randomness = 90f;

    public bool startOnEnable;
    public Ease easeType;

    public float delayAtStart;

    public bool loop;
    public float loopDelayFrom;
    public float loopDelayTo;

    private bool isInit;
    private Transform trans;

    public bool isAnim {
        get;
        private set;
    }

    private Tweener tween;
    private Quaternion defRot;


    private void OnEnable() {
        if (startOnEnable) {
            StartShake();
        }
    }

    private void OnDisable() {
        if (startOnEnable) {
            StopShake();
        }
    }

    /// <summary>
    /// Caches the transform on first use, so StartShake also works when it is called before
    /// OnEnable.
    /// </summary>
    private void Init() {
        if (isInit) {
            return;
        }

        isInit = true;

        trans = transform;
    }

    public void StartShake() {

        if (loop) {
            StartShake(DoLoop, delayAtStart);
        }
        else {
            StartShake(StopShake, delayAtStart);
        }
    }

    private void StartShake(TweenCallback callback, float delay) {
        Init();

        if (isAnim) {
            StopShake();
        }

        isAnim = true;

        switch (shakeType) {
            case ShakeType.POSITION:
                // The false turns off snapping and the true fades the shake out towards its end.
                tween = trans.DOShakePosition(duration, strength, vibrato, randomness, false,true).SetDelay(delay).SetEase(easeType).OnComplete(callback);
                break;
            case ShakeType.ROTATION:
                tween = trans.DOShakeRotation(duration, strength, vibrato, randomness,true).SetDelay(delay).SetEase(easeType).OnComplete(callback);
                break;
            case ShakeType.SCALE:
                tween = trans.DOShakeScale(duration, strength, vibrato, randomness,true).SetDelay(delay).SetEase(easeType).OnComplete(callback);
                break;
        }

        // Plays the tween explicitly when DOTween's auto-play setting would not start a new tween
        // by itself.
        if (DOTween.defaultAutoPlay == AutoPlay.None || DOTween.defaultAutoPlay == AutoPlay.AutoPlaySequences) {
            tween.Play();
        }
    }

    public void StopShake() {
        if (isAnim) {
            isAnim = false;
            // Kill(true) completes the tween, which would otherwise run StopShake or DoLoop;
            // clearing the callback first stops a new loop from starting.
            tween.OnComplete(null);
            tween.Kill(true);
            tween = null;
        }
    }

    private void DoLoop() {
        // Each loop draws a fresh delay; with 1 and 3, the next shake starts after a wait between
        // one and three seconds.
        StartShake(DoLoop, Random.Range(loopDelayFrom, loopDelayTo));
    }
}
