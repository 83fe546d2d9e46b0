/*
 * Serializable tween settings: a start delay, a target position and a target scale each with its
 * own DOTween ease, a 0.5-second default duration, and an alwaysFromBeginning flag; the fields are
 * internal to the assembly.
 */
using DG.Tweening;

using UnityEngine;


namespace UI {
    [System.Serializable]
    public class AnimParams {
        [SerializeField] internal bool alwaysFromBeginning;

        [SerializeField] internal float   delay;
        [SerializeField] internal Vector2 pos = Vector2.zero;
        [SerializeField] internal Ease    posEase = Ease.InOutSine;
        [SerializeField] internal Vector3 scale = Vector3.one;
        [SerializeField] internal Ease    scaleEase = Ease.InOutSine;
        [SerializeField] internal float   duration = 0.5f;
    }
}
