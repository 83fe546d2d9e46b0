using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Buttons
{
    [RequireComponent(typeof(Button))]
    public class EscapeButtonHandler : MonoBehaviour
    {
        private Button button;

        void Awake()
        {
            button = GetComponent<Button>();
        }
        void Update()
        {
            // Skips buttons that are disabled or non-interactable, such as those on a panel that
            // is hiding.
            if (!button.enabled || !button.interactable)
                return;
            // GetKeyDown is true only on the frame the key goes down, so holding Escape invokes
            // onClick once.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                button.onClick.Invoke();
            }
        }
    }
}
