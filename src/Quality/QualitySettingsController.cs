/*
 * Keeps one persistent controller that chooses, saves and applies the quality level and notifies
 * listeners when it changes. Awake keeps the first instance and restores this device's saved
 * level, or derives one from system memory. It applies the level through the QualityLevel setter,
 * which clamps the value, sets Unity's quality level, frame rate and shadows, saves it, and raises
 * both events.
 */
using UnityEngine;

namespace Quality
{
	public class QualitySettingsController : MonoBehaviourSingleton<QualitySettingsController>
	{

		private const string PrefabPath = "Quality/QualitySettingsController";
		protected static QualitySettingsController instance;

		public static bool IsReady;

		[SerializeField]
		private int DebugMemSize = -1;

		public static QualitySettingsController Instance
		{
			get
			{
				if (instance == null)
				{
					// Uses a controller already in the scene, otherwise creates one from the
					// prefab under Resources.
					instance = (QualitySettingsController)FindObjectOfType(typeof(QualitySettingsController));
					if (instance == null)
					{
						instance = Instantiate(Resources.Load<QualitySettingsController>(PrefabPath));
					}
				}
				return instance;
			}
		}


		public delegate void QualityLevelChanged(int quality);
		public static event QualityLevelChanged OnQualityLevelChanged;
		public delegate void QualityLevelTypeChanged(QualityType quality);
		public static event QualityLevelTypeChanged OnQualityLevelTypeChanged;


		public enum QualityType
		{
			LOW,
			MEDIUM,
			HIGH,
			ULTRA,
			LENGTH
		}


		public int DefaultQualityLevel
		{
			get
			{
				int quality = (int)QualityType.ULTRA;
				// Memory is in MB: 1536 gives MEDIUM and 3000 gives ULTRA.
				if (SystemInfo.systemMemorySize <= 1024)
				{
					quality = (int)QualityType.LOW;
				}
				else if (SystemInfo.systemMemorySize <= 1536)
				{
					quality = (int)QualityType.MEDIUM;
				}
				else if (SystemInfo.systemMemorySize <= 2048)
				{
					quality = (int)QualityType.HIGH;
				}
				else
				{
					quality = (int)QualityType.ULTRA;
				}
				return quality;
			}
		}

		private string QualityDataName
		{
			get
			{
				// One saved key per device name.
				return string.Format("{0}_{1}", QualityDataNamePostfix, SystemInfo.deviceName);
			}
		}

		private const string QualityDataNamePostfix = "QualityDataName";

		public QualityType QualityLevelType { get; private set; }

		public int QualityLevel
		{
			get
			{
				return PlayerPrefs.GetInt(QualityDataName, (int)QualityType.ULTRA);
			}
			private set
			{
				// Clamped to 0..3, so 7 becomes ULTRA and -2 becomes LOW. The same number selects
				// Unity's quality level, so the project's quality list must follow this order.
				value = Mathf.Clamp(value, 0, (int)QualityType.LENGTH - 1);
				QualityLevelType = (QualityType)value;
				QualitySettings.SetQualityLevel(value);
				// Set after SetQualityLevel, which applies that level's own shadow setting.
				QualitySettings.shadows = ShadowQuality.Disable;

				switch (QualityLevelType)
				{
					case QualityType.LOW:
						Application.targetFrameRate = 30;
					break;

					case QualityType.MEDIUM:
					case QualityType.HIGH:
					case QualityType.ULTRA:
						Application.targetFrameRate = 60;
					break;
				}
					
				PlayerPrefs.SetInt(QualityDataName, value);

				if(OnQualityLevelChanged != null)
				{
					OnQualityLevelChanged.Invoke(value);
				}

				if (OnQualityLevelTypeChanged != null)
				{
					OnQualityLevelTypeChanged.Invoke(QualityLevelType);
				}
			}
		}

		private void Awake()
		{

			// A later copy removes itself, taking the whole GameObject if it has no children.
			// Destroy is deferred, so the level restore below still runs.
			if (IsReady)
			{
				if (transform.childCount == 0)
				{
					Destroy(gameObject);
				}
				else
				{
					Destroy(this);
				}
			}
			else
			{
				IsReady = true;

				// DontDestroyOnLoad works only on root objects, so the object is detached first.
				transform.parent = null;

				DontDestroyOnLoad(this);
			}


			if (PlayerPrefs.HasKey(QualityDataName))
			{
				SetQualityLevel(QualityLevel);
			}
			else
			{
				SetQualityLevel(DefaultQualityLevel);
			}

		}

		public void SwitchQualityLevel()
		{
			int level = QualitySettings.GetQualityLevel();
			// Steps down and wraps around, so LOW goes to ULTRA.
			level--;
			if (level < 0)
			{
				level = (int)QualityType.LENGTH - 1;
			}
			SetQualityLevel(level);
		}

		public void SetQualityLevel(QualityType level)
		{
			SetQualityLevel((int)level);
		}

		public void SetQualityLevel(int level)
		{
			QualityLevel = level;
		}

	}
}
