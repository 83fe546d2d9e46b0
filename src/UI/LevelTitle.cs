/*
 * Shows the current level in a Text by converting the zero-based id from LevelController's
 * level-up event, so id 0 shows "1".
 */
using Game.LevelController;

using UnityEngine;
using UnityEngine.UI;


namespace UI {
    public class LevelTitle : MonoBehaviour {
        [SerializeField] private Text levelText;

        private void Awake() {
            LevelController.Instance.OnLevelUpEvent += LevelUp;
        }

        private void LevelUp(int levelID) {
            levelText.text = (levelID + 1).ToString();
        }
    }
}
