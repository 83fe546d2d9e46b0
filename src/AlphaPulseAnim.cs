/*
 * Fades the alpha of the object's UI graphic from its Awake-time value to zero and back in an
 * endless yoyo loop. Stopping either snaps the alpha back at once or fades it back over one pulse
 * duration.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pulses the alpha of the UI graphic on its object down to 0 and back, pulseDuration each way.
/// </summary>
public class AlphaPulseAnim : MonoBehaviour
{
    [SerializeField] private float pulseDuration = 1;
    [SerializeField] private Ease ease = Ease.InOutSine;

    private Graphic graphic;
    private float defaultAlpha;
    private Tweener pulseTween;

    private void Awake()
    {
        graphic = GetComponent<Graphic>();
        defaultAlpha = graphic.color.a;
    }

    public void StartPulse()
    {
        // StopPulse(true) kills any running loop and restores the rest alpha first, so every new
        // loop starts from it.
        StopPulse(true);
        pulseTween = graphic.DOFade(0, pulseDuration).SetEase(ease).SetLoops(-1, LoopType.Yoyo);
    }

    public void StopPulse(bool now)
    {
        pulseTween?.Kill();
        pulseTween = null;
        if (now)
        {
            Color color = graphic.color;
            color.a = defaultAlpha;
            graphic.color = color;
        }
        else
        {
            pulseTween = graphic.DOFade(defaultAlpha, pulseDuration);
        }
    }
}
