/*
 * Merges application pause and focus loss into one static paused flag and raises
 * ApplicationPausedEvent only when that flag flips, so losing focus and then pausing fires the
 * event once.
 */
using UnityEngine;


namespace Utils {
    public class ApplicationPauseHelper : MonoBehaviour {
        public delegate void ApplicationPausedDelegate(bool paused);

        public static event ApplicationPausedDelegate ApplicationPausedEvent;

        public static bool IsApplicationPaused { get; private set; }

        private void OnApplicationPause(bool paused) {
            SetPauseState(paused);
        }

        private void OnApplicationFocus(bool hasFocus) {
            // Losing focus counts as paused.
            SetPauseState(!hasFocus);
        }

        private void SetPauseState(bool paused) {
            if (IsApplicationPaused != paused) {
                IsApplicationPaused = paused;
                if (ApplicationPausedEvent != null) {
                    ApplicationPausedEvent(paused);
                }
            }
        }
    }
}
