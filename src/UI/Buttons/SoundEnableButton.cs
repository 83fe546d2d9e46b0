/*
 * Switches the global GUI sound state when its Button is clicked, and swaps two content objects to
 * show whether sound is on. The swap reacts to GuiSoundManager's static state-change event rather
 * than to the click itself.
 */
using Sound;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Buttons
{
    [RequireComponent(typeof(Button))]
    public class SoundEnableButton : MonoBehaviour
    {
        public GameObject enabledContent;
        public GameObject disabledContent;

        void OnDestroy()
        {
            // The event is static, so without this it would keep a reference to this destroyed
            // component.
            GuiSoundManager.SoundStateChangedEvent -= RefreshState;
        }

        void Awake()
        {
            GuiSoundManager.SoundStateChangedEvent += RefreshState;
            GetComponent<Button>().onClick.AddListener(Clicked);
        }

        /// <summary>
        /// Awake sets no content, so the objects change only when the event fires.
        /// </summary>
        private void RefreshState(bool state)
        {
            enabledContent.SetActive(state);
            disabledContent.SetActive(!state);
        }

        private void Clicked()
        {
            GuiSoundManager.Instance.SwitchSoundState();
        }
    }
}
