using DG.Tweening;
using UnityEngine;

/// <summary>
/// Demo of a DOTween sequence mixing appended, joined and inserted tweens.
/// </summary>
public class Sequences : MonoBehaviour {

    public Transform target;
    
    void Start() {
        //tweening 2 loop from UP into DOWN with rolling and squashing animation effects
        var sequence = DOTween.Sequence();
        sequence.Append(target.DOMoveY(2, 1))
            .Join(target.DORotate(new Vector3(0, 135, 0), 1))
            .Append(target.DOScaleY(0.2f, 1))
            .Insert(0, target.DOMoveX(4, sequence.Duration()).SetRelative())
            .SetLoops(4, LoopType.Yoyo);
    }
}
