/*
 * Hides the gameplay panel when the game controller signals that the game is about to end. The
 * show and hide listeners are registered but do nothing.
 */
using UnityEngine;
using UI;

public class GameplayPanel : UiPanelAnim
{
    //---------------------------------------------------------------
    // ENGINE
    //---------------------------------------------------------------
    protected override void OnDestroy()
    {
        ShowEvent.RemoveListener (ShowListener);
        HideEvent.RemoveListener (HideListener);
        // The null check covers teardown after the controller is gone. Awake has no such check, so
        // the controller must exist when the panel wakes.
        if (GameController.Instance != null)
            GameController.Instance.OnPreGameEndEvent -= PreGameEnd;
        base.OnDestroy();
    }

    void Awake()
    {
        ShowEvent.AddListener (ShowListener);
        HideEvent.AddListener (HideListener);

        GameController.Instance.OnPreGameEndEvent += PreGameEnd;
    }

    //---------------------------------------------------------------
    // LISTENER
    //---------------------------------------------------------------
    void ShowListener()
    {

    }
    void HideListener()
    {
    }
    void PreGameEnd()
    {
        Hide (false);
    }
}
