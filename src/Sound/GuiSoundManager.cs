/*
 * Plays GUI sound effects and looping music through a pool of AudioSource components on one
 * GameObject, with clips loaded by enum name from Resources. Awake builds the clip table, the
 * music source and the pool, and must run before anything plays; Start then restores the music and
 * sound switches from PlayerPrefs. Each pool slot pairs a source with an optional DOTween fade at
 * the same index in two parallel lists, and CleanTween clears a slot's fade before the slot is
 * reused or stopped.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Sound {
	public class GuiSoundManager : MonoBehaviour {
		#region Variables

		private const string MusicDataName = "GuiMusicState";
		private const string SoundDataName = "GuiSoundState";

		public delegate void SoundChangeEventHandler(bool state);

		public static event SoundChangeEventHandler MusicStateChangedEvent;
		public static event SoundChangeEventHandler SoundStateChangedEvent;

		/// <summary>
		/// Found lazily on first access with FindObjectOfType and cached; stays null if no
		/// GuiSoundManager exists in the loaded scenes.
		/// </summary>
		private static GuiSoundManager instance;
		public static GuiSoundManager Instance {
			get {
				if (instance == null) {
					instance = FindObjectOfType(typeof(GuiSoundManager)) as GuiSoundManager;
				}
				return instance;
			}
		}

		/// <summary>
		/// When true, PlaySound adds one source whenever every slot is busy; when false, the sound
		/// is dropped.
		/// </summary>
		[SerializeField]
		private bool canCreateNewAudiosources;
		[SerializeField]
		private bool defaultSoundIs = true;
		[SerializeField]
		private bool defaultMusicIs = true;
		[SerializeField]
		private bool useTimeScaleToPitch;
		/// <summary>
		/// Initial pool size; PlaySound raises it to the list's length when the pool grows, and the
		/// pool loops use it as their bound.
		/// </summary>
		[SerializeField]
		private int audioSourcesCount = 20;

		private AudioSource musicAudioSource;

		private List<AudioSource> audioSources = new List<AudioSource>();
		/// <summary>
		/// Parallel to audioSources: entry i is the fade tween running on source i, or null.
		/// </summary>
		private List<Tweener> audioSourceTweeners = new List<Tweener>();

		private AudioClip[] audioClips;

		private bool musicOn;
		private bool soundOn;
		#endregion

		#region Methods

		#region Unity methods
		private void Awake() {
			// The enum's LENGTH member serves as the clip count, so each other member maps to the
			// clip at Sounds/GUI/<member name>, stored at its own numeric index.
			audioClips = new AudioClip[(int)GuiSoundTypeEnum.LENGTH];
			for (int i = 0; i < audioClips.Length; i++) {
				audioClips[i] = Resources.Load("Sounds/GUI/" + ((GuiSoundTypeEnum)i).ToString()) as AudioClip;
			}

			musicAudioSource = gameObject.AddComponent<AudioSource>();
			musicAudioSource.loop = true;
			musicAudioSource.clip = audioClips[(int)GuiSoundTypeEnum.Music];

			audioSources = new List<AudioSource>(audioSourcesCount);
			audioSourceTweeners = new List<Tweener>(audioSourcesCount);
			for (int i = 0; i < audioSourcesCount; i++) {
				AudioSource source = gameObject.AddComponent<AudioSource>();
				audioSources.Add(source);
				audioSourceTweeners.Add(null);
			}
		}

		private void Start() {
			// Stored as 1 or 0; a missing key falls back to the inspector default, and SetMusic
			// writes the value back and starts or pauses the music.
			SetMusic(PlayerPrefs.GetInt(MusicDataName, defaultMusicIs ? 1 : 0) == 1);
			SetSound(PlayerPrefs.GetInt(SoundDataName, defaultSoundIs ? 1 : 0) == 1);
		}
		#endregion

		public void SetMusic(bool state) {
			musicOn = state;
			PlayerPrefs.SetInt(MusicDataName, state ? 1 : 0);
			if (state)
				this.PlayMusic();
			else
				this.StopMusic();

			if (MusicStateChangedEvent != null)
				MusicStateChangedEvent(state);
		}

		public void SetSound(bool state) {
			soundOn = state;
			// Only gates later PlaySound calls; sources already playing keep playing.
			PlayerPrefs.SetInt(SoundDataName, state ? 1 : 0);
			if (SoundStateChangedEvent != null)
				SoundStateChangedEvent(state);
		}

		public void SwitchMusicState() {
			SetMusic(!musicOn);
		}

		public void SwitchSoundState() {
			SetSound(!soundOn);
		}

		public void PlayMusic() {
			if (musicOn)
				musicAudioSource.Play();
		}

		public void StopMusic() {
			musicAudioSource.Pause();
		}

		public bool IsPlaying(GuiSoundTypeEnum sound) {

			if (sound == GuiSoundTypeEnum.Music)
				return musicAudioSource.isPlaying;

			for (int i = 0; i < audioSourcesCount; i++) {
				if (audioSources[i].isPlaying && audioSources[i].clip == audioClips[(int)sound]) {
					return true;
				}
			}
			return false;
		}

		public void PlaySound(GuiSoundTypeEnum sound) {
			PlaySound(sound, 1, 1, false, 0, 0);
		}

		public void PlaySound(GuiSoundTypeEnum sound, int volume_0_100) {
			PlaySound(sound, volume_0_100 * 0.01f, 1, false, 0, 0);
		}

		public void PlaySound(GuiSoundTypeEnum sound, float pitch) {
			PlaySound(sound, 1, pitch, false, 0, 0);
		}

		public void PlaySound(GuiSoundTypeEnum sound, bool loop, float fadeIn) {
			PlaySound(sound, 1, 1, loop, fadeIn, 0);
		}

		public void PlaySound(GuiSoundTypeEnum sound, float volume, float pitch, bool loop, float fadeInDuration = 0, float delay = 0) {
			// LENGTH is the count marker, not a clip, so it is ignored.
			if (soundOn && sound != GuiSoundTypeEnum.LENGTH) {
				int ind = -1;
				// The first idle source wins; with all busy and growth off, ind stays -1 and the
				// call does nothing.
				for (int i = 0; i < audioSourcesCount; i++) {
					if (!audioSources[i].isPlaying) {
						ind = i;
						break;
					}
				}
				if (ind == -1 && canCreateNewAudiosources) {
					Debug.Log("CREATE NEW AUDIOSOURCE!");
					ind = audioSources.Count;
					AudioSource source = gameObject.AddComponent<AudioSource>();
					audioSources.Add(source);
					audioSourcesCount = audioSources.Count;
					audioSourceTweeners.Add(null);
				}
				if (ind != -1) {
					// A fade left from the channel's last sound must not drive this one.
					CleanTween(ind);
					audioSources[ind].clip = audioClips[(int)sound];
					audioSources[ind].volume = volume;
					// Example: pitch 1.2 with Time.timeScale 0.5 gives 0.6, so GUI sounds slow
					// down with the game.
					audioSources[ind].pitch = this.useTimeScaleToPitch ? pitch * Time.timeScale : pitch;
					audioSources[ind].loop = loop;

					// With a fade, the source starts silent and DOFade raises it to the target
					// volume after the same delay; SetUpdate(true) runs the tween on unscaled time
					// so it progresses even at timeScale 0, and the finished tween clears its own
					// slot.
					if (fadeInDuration > 0) {
						audioSources[ind].volume = 0;
						audioSources[ind].PlayDelayed(delay);
						audioSourceTweeners[ind] = audioSources[ind].DOFade(volume, fadeInDuration).SetUpdate(true).SetDelay(delay).OnComplete(() => { CleanTween(ind); });
					} else {
						audioSources[ind].PlayDelayed(delay);
					}
				}
			}
		}

		public void PlayRandomSound(params GuiSoundTypeEnum[] sounds) {
			PlayRandomSound(1, 1, false, 0, sounds);
		}

		public void PlayRandomSound(int volume_0_100, params GuiSoundTypeEnum[] sounds) {
			PlayRandomSound(volume_0_100 * 0.01f, 1, false, 0, sounds);
		}

		public void PlayRandomSound(float pitch, params GuiSoundTypeEnum[] sounds) {
			PlayRandomSound(1, pitch, false, 0, sounds);
		}

		public void PlayRandomSound(bool loop, float fadeInDuration, params GuiSoundTypeEnum[] sounds) {
			PlayRandomSound(1, 1, loop, fadeInDuration, sounds);
		}

		public void PlayRandomSound(float volume, float pitch, bool loop, float fadeInDur, params GuiSoundTypeEnum[] sounds) {
			if (sounds != null && sounds.Length > 0) {
				// Random.Range with int arguments excludes the upper bound, so any index from 0 to
				// Length-1 can be chosen.
				PlaySound(sounds[Random.Range(0, sounds.Length)], volume, pitch, loop, fadeInDur, 0);
			}
		}

		/// <summary>
		/// Stop all given sounds. Optional: fade out
		/// </summary>
		public void StopSounds(float fadeOutDuration = 0, params GuiSoundTypeEnum[] sounds) {
			if (sounds != null && sounds.Length > 0) {
				for (int i = 0; i < sounds.Length; i++) {
					StopSound(sounds[i], fadeOutDuration);
				}
			}
		}

		/// <summary>
		/// Stop a given sound. Optional: fade out
		/// </summary>
		public void StopSound(GuiSoundTypeEnum sound, float fadeOutDuration = 0.0f) {
			if (sound != GuiSoundTypeEnum.LENGTH) {
				for (int i = 0; i < audioSourcesCount; i++) {
					if (audioSources[i].isPlaying && audioSources[i].clip == audioClips[(int)sound]) {
						// Cancels any fade-in still running on this source before fading out or
						// stopping.
						CleanTween(i);
						if (fadeOutDuration > 0) {
							// Copy of the loop variable so each fade's callback stops its own slot
							// rather than the loop's final index.
							int ind = i;
							audioSourceTweeners[ind] = audioSources[ind].DOFade(0, fadeOutDuration).SetUpdate(true).OnComplete(() => {
								StopClip(ind);
							});
						} else {
							StopClip(i);
						}
					}
				}
			}
		}

		public void RefreshSoundPitch(GuiSoundTypeEnum sound, float pitch) {
			if (sound != GuiSoundTypeEnum.LENGTH) {
				// Pitch is applied only to sources currently playing the clip, with the same
				// timeScale scaling as PlaySound.
				for (int i = 0; i < audioSourcesCount; i++) {
					if (audioSources[i].isPlaying && audioSources[i].clip == audioClips[(int)sound]) {
						audioSources[i].pitch = this.useTimeScaleToPitch ? pitch * Time.timeScale : pitch;
					}
				}
			}
		}

		private void StopClip(int i) {
			CleanTween(i);
			audioSources[i].Stop();
			audioSources[i].clip = null;
		}

		private void CleanTween(int i) {
			if (audioSourceTweeners[i] != null) {
				// Detaching the completion callback before Kill leaves the killed tween with no
				// callback that could stop or clean this slot, which may already hold a new sound.
				audioSourceTweeners[i].OnComplete(null);
				audioSourceTweeners[i].Kill();
				audioSourceTweeners[i] = null;
			}
		}

		#endregion
	}
}
