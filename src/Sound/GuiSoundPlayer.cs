/*
 * Inspector-configured component that lets UI events play or stop one GUI sound through the
 * GuiSoundManager singleton, each PlaySound variant overriding a single stored setting. Every play
 * passes a fade-in of 0; only StopSpound uses a fade, stopFadeDuration.
 */
using UnityEngine;

namespace Sound {
	public class GuiSoundPlayer : MonoBehaviour {
		#region Variables
		public GuiSoundTypeEnum soundType;
		public bool loop;
		public float delay;
		public float stopFadeDuration;
		public float volume = 100;
		public float pitch = 1;
		#endregion

		#region Methods
		public void PlaySoundWithDelay(float _delay) {
			PlaySound(volume, pitch, loop, _delay);
		}

		public void PlaySoundWithPitch(float _pitch) {
			PlaySound(volume, _pitch, loop, delay);
		}

		public void PlaySoundWithVolume(float _volume) {
			PlaySound(_volume, pitch, loop, delay);
		}

		public void PlaySound() {
			PlaySound(volume, pitch, loop, delay);
		}

		public void PlaySound(float _volume, float _pitch, bool _loop, float _delay) {
			GuiSoundManager.Instance.PlaySound(soundType, _volume, _pitch, _loop, 0, _delay);
		}

		public void StopSpound() {
			GuiSoundManager.Instance.StopSound(soundType, stopFadeDuration);
		}
		#endregion
	}
}
