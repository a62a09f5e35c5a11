// Stand-in for the Unity engine's audio, not the real engine: there is no sound device. Clips keep
// their samples, sources keep their settings and "play" for the clip's length in Time.time.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal float[] data;
        internal int samples, channels, frequency;
        internal float length => frequency > 0 ? (float)samples / frequency : 0f;

        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] data, int offsetSamples)
        {
            int at = offsetSamples * channels, n = Mathf.Min(data.Length, this.data.Length - at);
            if (at < 0 || n <= 0) return false;
            System.Array.Copy(data, 0, this.data, at, n);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        float _start, _oneShotsEnd, _volume = 1f;
        bool _playing;

        public AudioClip clip { get; set; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public bool ignoreListenerPause { get; set; }

        /// <summary>True while the clip runs (for ever when looping) or a one-shot has not ended.</summary>
        public bool isPlaying =>
            (_playing && clip != null && (loop || Time.time - _start < clip.length)) || Time.time < _oneShotsEnd;

        public void Play() { _playing = clip != null; _start = Time.time; }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            // The volumeScale argument is ignored here, and no sound is made. The call only
            // extends the time during which isPlaying reads true.
            if (clip != null) _oneShotsEnd = Mathf.Max(_oneShotsEnd, Time.time + clip.length);
        }

        public void Stop() { _playing = false; _oneShotsEnd = 0f; }

        internal override void CollectAssetsInternal(List<Object> into) { if (clip != null) into.Add(clip); }
    }

    public class AudioListener : Behaviour { }

    /// <summary>Reads a PCM WAV file (8 or 16 bits) into an AudioClip.</summary>
    internal static class WavLoader
    {
        internal static AudioClip Load(string file, string name)
        {
            if (!File.Exists(file)) return null;
            byte[] b = File.ReadAllBytes(file);
            if (b.Length < 12 || Tag(b, 0) != "RIFF" || Tag(b, 8) != "WAVE") return null;
            int channels = 0, rate = 0, bits = 0;
            for (int p = 12; p + 8 <= b.Length;)
            {
                string id = Tag(b, p);
                int size = System.BitConverter.ToInt32(b, p + 4), body = p + 8;
                if (size < 0) return null;
                if (id == "fmt " && size >= 16)
                {
                    short format = System.BitConverter.ToInt16(b, body);
                    if (format != 1 && format != -2) return null; // PCM or extensible PCM
                    channels = System.BitConverter.ToInt16(b, body + 2);
                    rate = System.BitConverter.ToInt32(b, body + 4);
                    bits = System.BitConverter.ToInt16(b, body + 14);
                }
                else if (id == "data")
                {
                    if (channels <= 0 || (bits != 8 && bits != 16)) return null;
                    int frames = Mathf.Min(size, b.Length - body) / (bits / 8) / channels;
                    var samples = new float[frames * channels];
                    for (int i = 0; i < samples.Length; i++)
                        samples[i] = bits == 8 ? (b[body + i] - 128) / 128f : System.BitConverter.ToInt16(b, body + 2 * i) / 32768f;
                    var clip = AudioClip.Create(name, frames, channels, rate, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                p = body + size + (size & 1);
            }
            return null;
        }

        static string Tag(byte[] b, int at) => System.Text.Encoding.ASCII.GetString(b, at, 4);
    }
}
