/*
 * Shows a popup about the powerup unlocked by a level-up, but only after the first game has
 * reached its pre-game-end and while the state is GAMEPLAY. Start wires it to the LevelController
 * level-up event and the GameController pre-game-end event. LevelUp takes the first powerup whose
 * params report an unlock at the new level, then the first popup entry for that powerup. It fills
 * the title and message, enables that entry's 3D object and shows the panel. On hide, every
 * entry's 3D object is turned off.
 */
using System.Collections.Generic;
using Bindings;
using Game.LevelController;
using Powerups;
using Sound;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Panels
{
    public class PowerupInfoPopup:UiPanelAnim
    {
        [SerializeField] private List<PopupInfo> popups;
        [SerializeField] private Text title;
        [SerializeField] private Text message;

        private LevelController levelController;
        private bool firstGameDone;

        protected override void OnDestroy()
        {
            HideEvent.RemoveListener(OnHide);
            if (levelController != null)
            {
                levelController.OnLevelUpEvent -= LevelUp;
            }

            // GameController may already be destroyed during teardown, so it is checked before
            // unsubscribing.
            if (GameController.Instance)
                GameController.Instance.OnPreGameEndEvent -= PreGameEnd;
            base.OnDestroy();
        }

        void Awake()
        {
            HideEvent.AddListener(OnHide);
        }

        protected override void Start()
        {
            base.Start();
            GameController.Instance.OnPreGameEndEvent += PreGameEnd;
            levelController = LevelController.Instance;
            levelController.OnLevelUpEvent += LevelUp;
        }

        private void PreGameEnd()
        {
            // The handler removes itself, so only the first pre-game-end sets the flag.
            GameController.Instance.OnPreGameEndEvent -= PreGameEnd;
            firstGameDone = true;
        }

        private void OnHide()
        {
            foreach (var popup in popups)
            {
                popup.obj3D.SetActive(false);
            }
        }

        private void LevelUp(int lvl)
        {
            // Level-ups during the first game never show a popup.
            if (!firstGameDone || GameController.Instance.CurrentGameState != GameState.GAMEPLAY)
                return;
            PowerupContainer container = LevelController.Instance.PowerupContainerData;
            // If nothing unlocks at this level, powerup stays None, and a popup shows only when an
            // entry is configured for None.
            PowerupEnumType powerup = PowerupEnumType.None;
            foreach (var powerUpParams in container.PowerupParams)
            {
                if (powerUpParams.IsUnlockedNow(lvl))
                {
                    powerup = powerUpParams.powerupType;
                    break;
                }
            }
            
            foreach (var popup in popups)
            {
                if (popup.powerup == powerup)
                {
                    // Each {N} in the stored text becomes a line break, so "Fire{N}Bomb" shows on
                    // two lines.
                    title.text = popup.titleID.Replace("{N}", "\n");
                    message.text = popup.messageID.Replace("{N}", "\n");
                    popup.obj3D.SetActive(true);
                    GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.PowerUp2);
                    Show();
                    return;
                }
            }
        }
    }
}
