/*
 * Plays a GUI sound through GuiSoundManager whenever the Button on this object is clicked or the
 * Toggle on it changes value, for whichever of the two is present.
 */
using Sound;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Buttons
{
	[RequireComponent(typeof(Selectable))]
	public class ButtonPlaySound : MonoBehaviour
	{
		/// <summary>
		/// LENGTH counts as unset, and PlaySound then falls back to ButtonDown3.
		/// </summary>
		[SerializeField] private GuiSoundTypeEnum soundType=GuiSoundTypeEnum.LENGTH;
		private Button btn;
		private Toggle tgl;
		
		void OnDestroy()
		{
			// Each listener that Awake added is removed here, and only if its component was found
			// there.
			if (btn)
			{
				btn.onClick.RemoveListener(Clicked);
			}
			if (tgl)
			{
				tgl.onValueChanged.RemoveListener(Toggled);
			}
		}

		void Awake()
		{
			btn = GetComponent<Button>();
			if (btn)
			{
				btn.onClick.AddListener(Clicked);
			}
			tgl = GetComponent<Toggle>();
			if (tgl)
			{
				tgl.onValueChanged.AddListener(Toggled);
			}
		}

		private void Clicked()
		{
			PlaySound();
		}

		private void Toggled(bool state)
		{
			PlaySound();
		}

		private void PlaySound()
		{
			if (soundType == GuiSoundTypeEnum.LENGTH)
			{
				GuiSoundManager.Instance.PlaySound(GuiSoundTypeEnum.ButtonDown3);
				return;
			}
			GuiSoundManager.Instance.PlaySound(soundType);
		}
	}
}
