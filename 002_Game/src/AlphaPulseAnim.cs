using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pulse duration and ease are configurable in the inspector, but StartPulse and StopPulse are
/// empty.
/// </summary>
public class AlphaPulseAnim : MonoBehaviour
{
    [SerializeField] private float pulseDuration = 1;
    [SerializeField] private Ease ease = Ease.InOutSine;

    public void StartPulse()
    {
    }

    public void StopPulse(bool now)
    {

    }
}
