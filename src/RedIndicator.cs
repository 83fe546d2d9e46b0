/*
 * Fades a red warning sprite in when any non-powerup obstacle passed to CheckStatus is at or below
 * showUnderPos.y, and fades it out otherwise. Showing fades the alpha to pulseFrom and then loops
 * a yoyo fade between pulseFrom and pulseTo; hiding fades to zero. IsShowed makes repeated show or
 * hide calls do nothing, so calling CheckStatus every frame does not restart tweens. Clean kills
 * the running tweens before each new one starts. The indicator also hides on pre-game-end and on
 * reset.
 */
using System.Collections.Generic;

using DG.Tweening;

using Obstacles;

using UnityEngine;

public class RedIndicator : MonoBehaviourSingleton<RedIndicator> {
    [SerializeField]
    private float showDur = 0.5f;

    [SerializeField]
    private float hideDur = 0.75f;

    [SerializeField]
    private float pulseDur = 1f;

    [SerializeField]
    private Vector3 showUnderPos;

    [SerializeField]
    private float pulseFrom;

    [SerializeField]
    private float pulseTo;

    public bool IsShowed { get; private set; }
    private SpriteRenderer image;
    private Tweener fadeTween;
    private Tweener pulseTween;

    private bool status;

    private void OnDestroy() {
        if (GameController.Instance != null) {
            GameController.Instance.OnPreGameEndEvent -= PreGameEnd;
            GameController.Instance.OnGameResetEvent -= ResetGame;
        }
    }

    private void Awake() {
        image = GetComponent<SpriteRenderer>();

        // Starts fully transparent and keeps the sprite's own colour.
        image.color = new Color(image.color.r, image.color.g, image.color.b, 0);

        GameController.Instance.OnPreGameEndEvent += PreGameEnd;
        GameController.Instance.OnGameResetEvent += ResetGame;
    }

    private void PreGameEnd() {
        HideIndicator();
    }

    private void ResetGame() {
        HideIndicator();
    }

    public void CheckStatus(List<ObstacleScript> items) {
        status = false;

        foreach (ObstacleScript obstacle in items) {
            // Only the y of showUnderPos is compared, and one matching obstacle is enough.
            if (!obstacle.IsPowerup && obstacle.Trans.position.y <= showUnderPos.y) {
                status = true;
                break;
            }
        }

        if (status) {
            ShowIndicator();
        }
        else {
            HideIndicator();
        }
    }

    public void ShowIndicator() {
        if (IsShowed) {
            return;
        }

        Clean();
        IsShowed = true;

        fadeTween = image.DOFade(pulseFrom, showDur);
        // Pulse starts only if this fade finishes; a hide before then kills the fade, so the pulse
        // never starts.
        fadeTween.OnComplete(Pulse);
    }

    public void HideIndicator() {
        if (!IsShowed) {
            return;
        }

        Clean();
        IsShowed = false;

        fadeTween = image.DOFade(0, hideDur);
        fadeTween.OnComplete(Clean);
    }

    private void Pulse() {
        // Pulse runs as the fade-in's completion callback; Clean here drops the finished fade
        // tween.
        Clean();

        pulseTween = image.DOFade(pulseTo, pulseDur);

        pulseTween.SetEase(Ease.InOutSine);
        // -1 loops forever until Clean kills it.
        pulseTween.SetLoops(-1, LoopType.Yoyo);
    }

    /// <summary>
    /// Kill does not complete a tween, so a killed fade-in never reaches Pulse; the references are
    /// then cleared.
    /// </summary>
    private void Clean() {
        if (fadeTween != null) {
            fadeTween.Kill();
            fadeTween.OnComplete(null);

            fadeTween = null;
        }

        if (pulseTween != null) {
            pulseTween.Kill();
            pulseTween.OnComplete(null);

            pulseTween = null;
        }
    }
}
