// Stand-in for the Unity engine: UI controls Selectable, Button, Toggle, InputField.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Selectable : UIBehaviour {
        [SerializeField] private bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        /// <summary>Its own flag, and no CanvasGroup on it or above it turns interaction off.</summary>
        public bool IsInteractable() {
            if (!m_Interactable) return false;
            // Every group up to the root is checked here, while Unity stops climbing at a
            // CanvasGroup that has ignoreParentGroups set.
            for (Transform t = transform; t != null; t = t.parent) {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick ??= new ButtonClickedEvent(); set => m_OnClick = value; }

        /// <summary>A click counts only on an active, interactable button.</summary>
        public virtual void OnPointerClick(PointerEventData eventData) {
            // eventData is ignored, so any pointer button clicks in this stub, unlike Unity's
            // Button, which reacts only to the left button.
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>A change sends onValueChanged with the new value.</summary>
        public bool isOn {
            get => m_IsOn;
            set {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged?.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData) {
            // Here too eventData is ignored, whereas Unity's Toggle changes only on a left-button
            // click.
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class InputField : Selectable {
        [SerializeField] private string m_Text = "";
        [SerializeField] private TouchScreenKeyboardType m_KeyboardType;

        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public TouchScreenKeyboardType keyboardType { get => m_KeyboardType; set => m_KeyboardType = value; }
    }
}
