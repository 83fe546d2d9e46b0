using System;

using DG.Tweening;

using UnityEngine;

/// <summary>
/// Slow motion for the Star powerup. The time scale eases down on unscaled time, SlowMotionDoneEvent
/// fires, and after a hold of real seconds SlowMotionStartBackEvent fires and the scale eases back to 1.
/// </summary>
public class TimeController : MonoBehaviour {
    public static event Action SlowMotionDoneEvent;
    public static event Action SlowMotionStartBackEvent;

    private static TimeController instance;

    [SerializeField]
    private float slowTimeScale = 0.2f;

    [SerializeField]
    private float slowDownDuration = 0.3f;

    [SerializeField]
    private float slowHoldTime = 3f;

    [SerializeField]
    private float speedUpDuration = 0.5f;

    private Tweener timeTween;

    private void Awake() {
        instance = this;
    }

    public static void SlowMotionTime() {
        if (instance != null) {
            instance.SlowDown();
        }
    }

    private void SlowDown() {
        if (timeTween != null) {
            timeTween.OnComplete(null);
            timeTween.Kill();
        }

        timeTween = DOTween.To(() => Time.timeScale, x => Time.timeScale = x, slowTimeScale, slowDownDuration).SetUpdate(true).OnComplete(SpeedUp);
    }

    private void SpeedUp() {
        SlowMotionDoneEvent?.Invoke();

        // The delay runs on unscaled time, so the hold lasts slowHoldTime real seconds.
        timeTween = DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 1f, speedUpDuration).SetDelay(slowHoldTime).SetUpdate(true)
            .OnStart(() => SlowMotionStartBackEvent?.Invoke());
    }
}
