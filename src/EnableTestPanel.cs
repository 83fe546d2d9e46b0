/*
 * Opens a hidden test panel once a pointer has been held on this UI element for touchTimeToShow
 * seconds, and only while the remote GAME_DEBUG_MODE parameter is true. Pressing starts the
 * countdown, releasing cancels it, and Update counts down and shows the panel. HideDebugPanel
 * closes the panel and allows a new hold.
 */
using Bindings;
using UnityEngine;
using UnityEngine.EventSystems;

public class EnableTestPanel : MonoBehaviour,
                               IPointerDownHandler,
                               IPointerUpHandler {
    public static bool TestPanelIsEnabled = false;

    [SerializeField]
    private float touchTimeToShow = 5f;

    [SerializeField]
    private GameObject testPanel;

    /// <summary>
    /// -1 means no countdown is running; Update acts only on positive values.
    /// </summary>
    private float timeCounter = -1;

    private void Awake() {
        TestPanelIsEnabled = false;

        testPanel.SetActive(false);
    }

    public void OnPointerDown(PointerEventData eventData) {
        // Ignores presses while the panel is open, so the countdown cannot restart.
        if (TestPanelIsEnabled) {
            return;
        }

        if (RemoteParameterBinding.GetRemoteParameter(RemoteKeyName.GAME_DEBUG_MODE, false)) {
            timeCounter = touchTimeToShow;
        }
    }

    public void OnPointerUp(PointerEventData eventData) => timeCounter = -1;

    private void Update() {
        if (timeCounter > 0) {
            timeCounter -= Time.deltaTime;

            if (timeCounter <= 0) {
                timeCounter = -1;

                TestPanelIsEnabled = true;
                testPanel.SetActive(true);
            }
        }
    }

    public void HideDebugPanel() {
        TestPanelIsEnabled = false;
        testPanel.SetActive(false);
    }
}
