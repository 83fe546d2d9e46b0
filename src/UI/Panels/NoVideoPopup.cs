/*
 * Animated panel that plays the ShowIn4 sound each time it starts showing. Other panels reach it
 * through a lazily resolved static Instance: the getter searches the scene only while nothing is
 * cached, and Awake caches this component so later lookups skip the search.
 */
using Sound;
using UnityEngine;

namespace UI.Panels
{
    public class NoVideoPopup:UiPanelAnim
    {
        protected static NoVideoPopup instance;
        public static NoVideoPopup Instance
        {
            get {
                if (instance == null)
                {
                    instance = (NoVideoPopup)FindObjectOfType(typeof(NoVideoPopup));
                }
                return instance;
            }
        }
        private const string SingletonIsNull = "An instance of {0} is needed in the scene, but there is none.";

        protected override void OnDestroy()
        {
            ShowEvent.RemoveListener(ShowListener);
            base.OnDestroy();
        }

        private void Awake()
        {
            // If several popups wake, the last one to wake is the one cached.
            instance = this;
            ShowEvent.AddListener(ShowListener);
        }

        private void ShowListener()
        {
            GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.ShowIn4);
        }
    }
}
