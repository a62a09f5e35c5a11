/*
 * Builds seven short mono sound-effect clips in memory at startup from three generators: a single
 * tone, a decaying chime and a frequency sweep. It plays them as one-shots through a single
 * non-spatial source. Each public cue method plays one of these clips. Volume doubles as the
 * enabled state and persists in PlayerPrefs. Only one instance is kept; later copies destroy
 * themselves.
 */
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Procedural sound feedback. All cues are synthesised at runtime (no audio assets).
    /// </summary>
    public sealed class AudioDirector : MonoBehaviour
    {
        public static AudioDirector Instance { get; private set; }

        AudioSource _source;
        AudioClip _click, _hover, _chime, _whoosh, _error, _success, _hum;

        /// <summary>
        /// Zero volume means disabled; SetEnabled only ever stores 0.65 or 0.
        /// </summary>
        [Range(0f, 1f)] public float Volume = 0.65f;
        public bool Enabled => Volume > 0.0001f;

        enum Wave { Sine, Square, Noise }

        void Awake()
        {
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
            Volume = PlayerPrefs.GetFloat("ShapeForge.SfxVolume", 0.65f);
            // One source plays every cue, so overlapping one-shots mix on it.
            _source = gameObject.AddComponent<AudioSource>();
            _source.playOnAwake = false;
            _source.spatialBlend = 0f;

            // The arguments are name, frequency in Hz, length in seconds, peak amplitude and
            // waveform.
            _click   = MakeTone("click", 880f, 0.055f, 0.35f, Wave.Sine);
            _hover   = MakeTone("hover", 1320f, 0.025f, 0.10f, Wave.Sine);
            _chime   = MakeChime("chime", new[] { 880f, 1320f, 1760f }, 0.22f);
            _whoosh  = MakeSweep("whoosh", 90f, 900f, 0.55f, 0.25f);
            _error   = MakeTone("error", 150f, 0.18f, 0.5f, Wave.Square);
            _success = MakeChime("success", new[] { 523f, 659f, 784f, 1046f }, 0.38f);
            _hum     = MakeSweep("hum", 60f, 180f, 1.4f, 0.14f);
        }

        /// <summary>
        /// Samples at 44.1 kHz. The envelope ramps up over 10 ms (441 samples), then falls with the
        /// square of the fraction left. For the 0.055 s click, n = 2426, and at sample 441 the
        /// envelope is (1 - 0.18)² ≈ 0.67.
        /// </summary>
        static AudioClip MakeTone(string name, float freq, float seconds, float amp, Wave wave)
        {
            const int rate = 44100;
            // Forces at least one sample, so a zero length still yields a valid clip.
            int n = Mathf.Max(1, Mathf.RoundToInt(seconds * rate));
            var d = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)rate;
                float env = Mathf.Min(1f, i / (rate * 0.01f)) * Mathf.Pow(1f - i / (float)n, 2f);
                float s;
                switch (wave)
                {
                    // The square wave is the sign of the sine, so it jumps between -1 and 1.
                    case Wave.Square: s = Mathf.Sign(Mathf.Sin(2f * Mathf.PI * freq * t)); break;
                    case Wave.Noise: s = Random.Range(-1f, 1f); break;
                    default: s = Mathf.Sin(2f * Mathf.PI * freq * t); break;
                }
                d[i] = s * env * amp;
            }
            var clip = AudioClip.Create(name, n, 1, rate, false);
            clip.SetData(d, 0);
            return clip;
        }

        /// <summary>
        /// Adds the partials with weights 1, 1/2, 1/3 and so on. The envelope rises over about 8 ms
        /// and decays as e^(-7t), about 0.5 at 0.1 s. With four partials the peak sum is 2.08, so
        /// the 0.16 gain holds output near 0.33.
        /// </summary>
        static AudioClip MakeChime(string name, float[] freqs, float seconds)
        {
            const int rate = 44100;
            int n = Mathf.Max(1, Mathf.RoundToInt(seconds * rate));
            var d = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)rate;
                float env = Mathf.Exp(-t * 7f) * Mathf.Min(1f, t * 120f);
                float s = 0f;
                for (int k = 0; k < freqs.Length; k++)
                    s += Mathf.Sin(2f * Mathf.PI * freqs[k] * t) / (k + 1);
                d[i] = s * env * 0.16f;
            }
            var clip = AudioClip.Create(name, n, 1, rate, false);
            clip.SetData(d, 0);
            return clip;
        }

        /// <summary>
        /// The frequency rises linearly from f0 to f1. Phase is summed sample by sample so the
        /// pitch glides without jumps, and the half-sine envelope is silent at both ends.
        /// </summary>
        static AudioClip MakeSweep(string name, float f0, float f1, float seconds, float amp)
        {
            const int rate = 44100;
            int n = Mathf.Max(1, Mathf.RoundToInt(seconds * rate));
            var d = new float[n];
            float phase = 0f;
            for (int i = 0; i < n; i++)
            {
                float k = i / (float)n;
                float f = Mathf.Lerp(f0, f1, k);
                phase += 2f * Mathf.PI * f / rate;
                float env = Mathf.Sin(k * Mathf.PI);
                d[i] = Mathf.Sin(phase) * env * amp;
            }
            var clip = AudioClip.Create(name, n, 1, rate, false);
            clip.SetData(d, 0);
            return clip;
        }

        void Play(AudioClip clip)
        {
            // Does nothing while disabled or when a clip is null; the volume is clamped to 0–1 as
            // the one-shot scale.
            if (_source != null && clip != null && Enabled) _source.PlayOneShot(clip, Mathf.Clamp01(Volume));
        }

        public void SetEnabled(bool enabled)
        {
            // Replaces any saved value with 0.65 or 0.
            Volume = enabled ? 0.65f : 0f;
            PlayerPrefs.SetFloat("ShapeForge.SfxVolume", Volume);
            PlayerPrefs.Save();
        }

        public void Toggle() => SetEnabled(!Enabled);

        public void Click() => Play(_click);
        public void Hover() => Play(_hover);
        public void Chime() => Play(_chime);
        public void Whoosh() => Play(_whoosh);
        public void Error() => Play(_error);
        public void Success() => Play(_success);
        public void Hum() => Play(_hum);
    }
}
