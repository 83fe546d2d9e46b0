// Stand-in for the Unity engine: AudioSource (plays by the clock, no sound), AudioClip read from WAV headers, Resources.Load.
using System;
using System.IO;
using System.Text;

namespace UnityEngine {
    /// <summary>A clip plays for length / |pitch| seconds of Time.unscaledTime (audio ignores timeScale), forever when looping.</summary>
    public class AudioSource : Behaviour {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_Mute;

        private bool playing, paused;
        private float position;   // clip seconds played at refTime
        private float refTime;    // unscaled time from which position grows (later than now during a delay)

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public float pitch {
            get => m_Pitch;
            set { Rebase(); m_Pitch = value; }
        }

        public bool isPlaying => playing && !paused && m_Clip != null && (m_Loop || Position() < m_Clip.length);

        /// <summary>Starts the clip from the beginning, or resumes it after Pause.</summary>
        public void Play() {
            if (m_Clip == null || !enabled || !gameObject.activeInHierarchy) return;
            if (!paused) position = 0;
            playing = true;
            paused = false;
            refTime = Time.unscaledTime;
        }

        public void PlayDelayed(float delay) {
            Play();
            if (playing) refTime += Mathf.Max(0, delay);
        }

        public void Pause() {
            if (!isPlaying) return;
            Rebase();
            paused = true;
        }

        public void Stop() {
            playing = paused = false;
            position = 0;
        }

        private float Position() {
            return position + Mathf.Max(0, Time.unscaledTime - refTime) * Mathf.Abs(m_Pitch);
        }

        private void Rebase() {
            if (!playing || paused) return;
            float now = Time.unscaledTime;
            if (now < refTime) return;
            position = Position();
            refTime = now;
        }
    }

    public class AudioClip : Object {
        public float length { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }

        /// <summary>Reads a RIFF/WAVE header: length = data size / (sample rate * channels * bytes per sample).
        /// Anything that is not such a file gives null.</summary>
        internal static AudioClip FromWav(string file) {
            byte[] b;
            try { b = File.ReadAllBytes(file); } catch (IOException) { return null; }
            if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE") return null;
            int channels = 0, rate = 0, bits = 0;
            for (int p = 12; p + 8 <= b.Length;) {
                string id = Encoding.ASCII.GetString(b, p, 4);
                int size = BitConverter.ToInt32(b, p + 4);
                if (id == "fmt " && p + 24 <= b.Length) {
                    channels = BitConverter.ToInt16(b, p + 10);
                    rate = BitConverter.ToInt32(b, p + 12);
                    bits = BitConverter.ToInt16(b, p + 22);
                }
                else if (id == "data") {
                    int bytesPerSecond = rate * channels * bits / 8;
                    if (bytesPerSecond <= 0) return null;
                    return new AudioClip {
                        name = Path.GetFileNameWithoutExtension(file), frequency = rate, channels = channels,
                        length = (float)size / bytesPerSecond
                    };
                }
                if (size < 0) return null;
                p += 8 + size + (size & 1);
            }
            return null;
        }
    }

    /// <summary>Files under "Resources" beside the binaries; "path.wav" loads as an AudioClip, nothing else loads.</summary>
    public static class Resources {
        public static Object Load(string path) {
            return AudioClip.FromWav(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav"));
        }

        public static T Load<T>(string path) where T : Object {
            return Load(path) as T;
        }
    }
}
