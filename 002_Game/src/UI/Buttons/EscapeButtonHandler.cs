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
            // GetKey is true every frame the key is held, so holding Escape invokes onClick
            // repeatedly.
            if (Input.GetKey(KeyCode.Escape))
            {
                button.onClick.Invoke();
            }
        }
    }
}
