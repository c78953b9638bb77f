// Stand-in for the Unity engine, written from this game's calls: audio clips, sources and the listener; every sound started is recorded by the host.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear
    }

    public sealed class AudioClip : Object
    {
        private float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels <= 0 || frequency <= 0)
            {
                throw new ArgumentException("AudioClip.Create needs a non-negative length, and positive channels and frequency");
            }

            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            clip.data = new float[lengthSamples * channels];
            return clip;
        }

        // Samples are interleaved by channel; what does not fit in the clip is dropped.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples > samples)
            {
                return false;
            }

            int start = offsetSamples * channels;
            Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        // What is playing is not copied by Instantiate.
        [NonSerialized] private bool playing;
        [NonSerialized] private float playStarted;
        [NonSerialized] private float oneShotsEnd = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool ignoreListenerPause { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;

        public bool isPlaying
        {
            get
            {
                float now = Time.unscaledTime;
                bool main = playing && clip != null && (loop || now - playStarted < clip.length);
                return main || now < oneShotsEnd;
            }
        }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }

            playing = true;
            playStarted = Time.unscaledTime;
            Host.RecordSound(clip, volume);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null)
            {
                return;
            }

            oneShotsEnd = Math.Max(oneShotsEnd, Time.unscaledTime + clip.length);
            Host.RecordSound(clip, volume * volumeScale);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip != null)
            {
                Host.RecordSound(clip, volume);
            }
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }

        internal static void HostReset()
        {
            volume = 1f;
            pause = false;
        }
    }
}
