/*
 * Shows the current quality level on a UI text and forwards button presses to the
 * QualitySettingsController singleton. It subscribes to the controller's static change event in
 * Start and unsubscribes in OnDestroy, so the label follows level changes made from anywhere.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quality {
	public class QualityButton : MonoBehaviour {
		#region VARIABLES
		public Text title;
		#endregion

		#region UNIY METHODS
		private void OnDestroy() {
			QualitySettingsController.OnQualityLevelTypeChanged -= RefreshContent;
		}

		private void Start() {
			QualitySettingsController.OnQualityLevelTypeChanged += RefreshContent;
			// Subscribing alone would leave the label empty until the next change, so the current
			// level is drawn once here.
			this.RefreshContent(QualitySettingsController.Instance.QualityLevelType);
		}
		#endregion

		#region PUBLIC METHODS
		public void SwitchQuality() {
			QualitySettingsController.Instance.SwitchQualityLevel();
		}

		public void SetQuality(QualitySettingsController.QualityType quality) {
			QualitySettingsController.Instance.SetQualityLevel(quality);
		}
		#endregion

		#region PRIVATE METHODS
		private void RefreshContent(QualitySettingsController.QualityType value) {
			title.text = value.ToString();
			switch (value) {
				case QualitySettingsController.QualityType.LOW:
					break;
				case QualitySettingsController.QualityType.MEDIUM:
					break;
				case QualitySettingsController.QualityType.HIGH:
					break;
				case QualitySettingsController.QualityType.ULTRA:
					break;
			}
		}
		#endregion
	}
}
