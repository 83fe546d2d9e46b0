/*
 * Counts consecutive obstacle kills in static state and turns the count into a sound pitch. Awake
 * copies the inspector values into static fields, resets the count and subscribes to events.
 * Destroying an obstacle that is neither a powerup nor big adds one. A game start, or a normal
 * arrow hitting a LENGTH obstacle, resets the count to zero. Every change raises
 * ComboChangedEvent, and reaching zero also raises ComboLostEvent.
 */
using System;

using Game.Arrows;

using Obstacles;

using UnityEngine;

public class ComboCounter : MonoBehaviour {
    [SerializeField]
    private float startPitch = 1f;

    [SerializeField]
    private float maxPitch = 3f;

    [SerializeField]
    private float pitchSteep = 0.5f;

    public static event Action<int> ComboChangedEvent;
    public static event Action ComboLostEvent;

    private static int combo;

    public static int Combo {
        get => combo;
        private set {
            combo = value;

            ComboChangedEvent?.Invoke(combo);

            // Setting zero when the count is already zero still raises both events.
            if (combo == 0) {
                ComboLostEvent?.Invoke();
            }
        }
    }

    private static float StartPitch = 1f;
    private static float MaxPitch = 3f;
    private static float PitchSteep = 0.5f;

    public static float Pitch {
        get {
            // With the defaults 1, 0.5 and 3, a combo of 3 gives 2.5, and any combo of 4 or more
            // is capped at 3.
            return Mathf.Min(StartPitch + PitchSteep * Combo, MaxPitch);
        }
    }

    private void OnDestroy() {
        if (GameController.Instance != null) {
            GameController.Instance.OnGameStartEvent -= GameStart;
        }

        ArrowScript.OnHittedEvent -= ArrowHitListener;
        ObstacleScript.DestroyedObstacleEvent -= DestroyedObstacleListener;
    }

    private void Awake() {
        StartPitch = startPitch;
        MaxPitch = maxPitch;
        PitchSteep = pitchSteep;

        // Writes the backing field directly so no change or lost event fires during setup.
        combo = 0;

        GameController.Instance.OnGameStartEvent += GameStart;

        ArrowScript.OnHittedEvent += ArrowHitListener;
        ObstacleScript.DestroyedObstacleEvent += DestroyedObstacleListener;
    }

    private void DestroyedObstacleListener(ObstacleScript o) {
        if (!o.IsPowerup && !o.ItsBigObstacle) {
            Combo++;
        }
    }

    private void GameStart(int level) {
        Combo = 0;
    }

    private void ArrowHitListener(ArrowScript a, ObstacleTypeEnum obstacleType) {
        if (obstacleType == ObstacleTypeEnum.LENGTH && a.ArrowType == ArrowTypeEnum.Normal) {
            Combo = 0;
        }
    }
}
