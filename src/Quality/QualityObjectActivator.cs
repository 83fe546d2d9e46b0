/*
 * Shows or hides its GameObject by the current quality level and rechecks it on every level
 * change. Start records the object's active state as the fallback, subscribes, and then applies
 * the current level; OnDestroy unsubscribes.
 */
using UnityEngine;

namespace Quality
{
	public class QualityObjectActivator : MonoBehaviour
	{
		/*
		 * vars
		 */
		private ObjectSettings defaultSettings;

		/// <summary>
		/// Indexed by the quality level number, so the entries must follow the QualityType order.
		/// </summary>
		public ObjectSettings[] objectSettings = new ObjectSettings[] { 
			new ObjectSettings() { 
				name = QualitySettingsController.QualityType.LOW.ToString(), 
				enableStatus = true, 
				enableStatusOnAndroid = true 
			},
			new ObjectSettings() {
				name = QualitySettingsController.QualityType.MEDIUM.ToString(),
				enableStatus = true, 
				enableStatusOnAndroid = true 
			},
			new ObjectSettings() {
				name = QualitySettingsController.QualityType.HIGH.ToString(),
				enableStatus = true, 
				enableStatusOnAndroid = true 
			},
			new ObjectSettings() {
				name = QualitySettingsController.QualityType.ULTRA.ToString(),
				enableStatus = true, 
				enableStatusOnAndroid = true 
			},
		};


		/*
		 * mono functions
		 */
		private void OnDestroy()
		{
			QualitySettingsController.OnQualityLevelChanged -= OnQualityLevelChanged;
		}

		private void Start()
		{
			defaultSettings = new ObjectSettings()
			{
				enableStatus = gameObject.activeSelf,
				enableStatusOnAndroid = gameObject.activeSelf
			};

			// The subscription stays while the object is inactive, so a later level change can
			// turn it back on.
			QualitySettingsController.OnQualityLevelChanged += OnQualityLevelChanged;
			OnQualityLevelChanged(QualitySettingsController.Instance.QualityLevel);
		}


		/*
		 * private
		 */
		private void OnQualityLevelChanged(int level)
		{
			// A level past the array, such as 4 with four entries, falls back to the state
			// captured in Start.
			if (objectSettings.Length > level)
			{
				gameObject.SetActive(objectSettings[level].CanEnable);
			}
			else
			{
				gameObject.SetActive(defaultSettings.CanEnable);
			}
		}


		#region subclasses...........................................................................

		[System.Serializable]
		public struct ObjectSettings
		{
			public string name;
			public bool enableStatus;
			public bool enableStatusOnAndroid;

			public bool CanEnable
			{
				get
				{
					// Only enableStatusOnAndroid decides the result.
					return enableStatusOnAndroid;
				}
			}
		}
		#endregion//subclasses.......................................................................

	}
}
