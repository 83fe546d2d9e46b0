using DG.Tweening;
using UnityEngine;

/// <summary>
/// Demo that moves two cubes with the same relative yoyo tween, once through the DOMove shortcut
/// and once through the generic getter/setter form.
/// </summary>
public class Basics : MonoBehaviour {
    
    public Transform cubeA;
    public Transform cubeB;

    void Start() {
        // Start DOTween with custom options
        // This is a pretty heavy call, but if you call this before
        // creating any tweens it will also pre-instantiate some classes used by
        // DOTween and improve your first tween's performances
        // (details: http://dotween.demigiant.com/documentation.php#initCapacity)
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
        
        // Tween cubeA's position 2 units up and down forever using DOMove
        cubeA.DOMove(new Vector3(-2, 2, 0), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);
        // Tween cubeB's position 2 units up and down forever using opposite method
        DOTween.To(() => cubeB.position, x => cubeB.position = x, new Vector3(-2, 2, 0), 1)
            .SetRelative()
            .SetLoops(-1, LoopType.Yoyo);
    }
}
