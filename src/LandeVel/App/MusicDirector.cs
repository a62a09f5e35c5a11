/*
 * Plays one looping soundtrack at a time from Resources, chosen by game family, and switches by
 * crossfading between two sources. PlayHub, PlayFamily and PlayGame all go through Request.
 * Request ignores repeats and missing clips, then starts the Crossfade coroutine, which flips
 * which source is active. The on/off state persists in PlayerPrefs through the saved volume.
 * Muting remembers the last request so that re-enabling resumes it.
 */
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Game soundtrack. Looping tracks are loaded from Resources, one per game family:
    ///
    ///   • Hub        – the lobby track
    ///   • Sphere     – SpherePinch and HemisphereHand games
    ///   • Spheroid   – Spheroid games
    ///   • Dome       – every other family
    ///
    /// Switching tracks crossfades between two sources.
    /// </summary>
    public sealed class MusicDirector : MonoBehaviour
    {
        public static MusicDirector Instance { get; private set; }

        /// <summary>
        /// The saved volume; Enabled is derived from whether it is above 0.001.
        /// </summary>
        float _baseVolume;

        public bool Enabled { get; private set; } = true;
        public float Volume { get; private set; } = 0.32f;
        public string CurrentTrack { get; private set; }

        AudioSource _sourceA, _sourceB;
        /// <summary>
        /// Crossfade makes _active point at the other source before the fade begins, so _active is
        /// always the incoming track.
        /// </summary>
        AudioSource _from, _to;      // cross-fade pair (flips each crossfade)
        AudioSource _active;
        /// <summary>
        /// The running fade; it is stopped before a new one starts.
        /// </summary>
        Coroutine _fade;
        /// <summary>
        /// Recorded even while muted, so SetEnabled(true) can resume the last requested track.
        /// </summary>
        string _lastRequested;
        /// <summary>
        /// Only the first missing clip in a session is logged; later missing paths fail silently.
        /// </summary>
        bool _missingLogged;

        public const string HubTrack = "ShapeForgeMusic/hub_observing_the_star";
        public const string SphereArcadeTrack = "ShapeForgeMusic/arcade_fight_loop";
        public const string SpheroidTrack = "ShapeForgeMusic/curious_i_swear";
        public const string DomeTrack = "ShapeForgeMusic/mystic_enigmatic";

        void Awake()
        {
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
            // Defaults to 0.32 when nothing is saved, and a saved 0 keeps music disabled on the
            // next launch.
            _baseVolume = PlayerPrefs.GetFloat("ShapeForge.MusicVolume", 0.32f);
            Enabled = _baseVolume > 0.001f;
            Volume = _baseVolume;
            _sourceA = CreateSource("MusicA");
            _sourceB = CreateSource("MusicB");
            // Starts on A, so the first crossfade fades B in.
            _active = _sourceA;
        }

        AudioSource CreateSource(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var src = go.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.loop = true;
            src.spatialBlend = 0f;          // flat UI-style music follows the player, never spatialised
            src.volume = 0f;
            src.priority = 64;              // lower number = higher priority; keep behind SFX
            src.ignoreListenerPause = true;
            return src;
        }

        void Start()
        {
            // Begins the hub track with a 0.8 s fade as soon as the director starts.
            PlayHub(0.8f);
        }

        public void PlayHub(float fade = 1.0f)
        {
            Request(HubTrack, fade);
        }

        /// <summary>Switch music to match a game family. No-op if already on that track.</summary>
        public void PlayFamily(GameFamily family, float fade = 0.8f)
        {
            // SpherePinch and HemisphereHand share one track; any family not listed falls to the
            // dome track.
            switch (family)
            {
                case GameFamily.SpherePinch:
                case GameFamily.HemisphereHand:
                    Request(SphereArcadeTrack, fade); break;
                case GameFamily.Spheroid:
                    Request(SpheroidTrack, fade); break;
                default:
                    Request(DomeTrack, fade); break;
            }
        }

        public void PlayGame(GameDefinition game, float fade = 0.8f)
        {
            if (game == null) return;
            PlayFamily(game.Family, fade);
        }

        void Request(string resourcePath, float fade)
        {
            // While muted, nothing is loaded; only the path is remembered.
            if (!Enabled) { _lastRequested = resourcePath; return; }
            if (string.IsNullOrEmpty(resourcePath)) return;
            // A request for the track already playing does nothing; the same path restarts only if
            // its source has stopped.
            if (CurrentTrack == resourcePath && _active != null && _active.isPlaying) return;
            _lastRequested = resourcePath;

            // The clip is loaded on every request that passes the checks above.
            var clip = Resources.Load<AudioClip>(resourcePath);
            if (clip == null)
            {
                if (!_missingLogged)
                {
                    _missingLogged = true;
                    Debug.LogWarning("[MusicDirector] Missing audio clip at Resources/" + resourcePath);
                }
                return;
            }

            // If a fade is cut short, the source that was fading out becomes the new target and is
            // stopped at once instead of fading.
            if (_fade != null) StopCoroutine(_fade);
            // Fades shorter than 0.05 s, including zero or negative ones, are raised to 0.05 s so
            // the division by duration stays valid.
            _fade = StartCoroutine(Crossfade(clip, resourcePath, Mathf.Max(0.05f, fade)));
        }

        /// <summary>
        /// Uses unscaled time, so pausing or changing timeScale does not freeze a fade. k runs from
        /// 0 to 1 over the duration, for example k = 0.5 at 0.4 s of a 0.8 s fade. One eased value
        /// drives both volumes so they move in opposite directions.
        /// </summary>
        System.Collections.IEnumerator Crossfade(AudioClip clip, string resourcePath, float duration)
        {
            _from = _active;
            _to = _active == _sourceA ? _sourceB : _sourceA;
            _to.Stop();
            _to.clip = clip;
            _to.volume = 0f;
            _to.loop = true;
            _to.Play();
            _active = _to;
            // CurrentTrack changes at the start of the fade, so repeat requests during the fade
            // are ignored.
            CurrentTrack = resourcePath;

            // The fade starts from the outgoing source's current volume, which may be partial
            // after an interrupted fade.
            float startFrom = _from != null ? _from.volume : 0f;
            float t = 0f;
            while (t < duration)
            {
                t += Time.unscaledDeltaTime;
                float k = Mathf.Clamp01(t / duration);
                float e = Ease.Evaluate(EaseType.InOutSine, k);
                if (_from != null) _from.volume = Mathf.Lerp(startFrom, 0f, e);
                _to.volume = Mathf.Lerp(0f, Volume, e);
                yield return null;
            }
            // The outgoing source ends stopped, with no clip and zero volume, ready to be reused.
            if (_from != null) { _from.Stop(); _from.clip = null; _from.volume = 0f; }
            _to.volume = Volume;
            _fade = null;
        }

        /// <summary>Mute/unmute music without losing track.</summary>
        public void SetEnabled(bool enabled)
        {
            Enabled = enabled;
            // Always writes 0.32 or 0, replacing any other saved volume.
            _baseVolume = enabled ? 0.32f : 0f;
            Volume = _baseVolume;
            PlayerPrefs.SetFloat("ShapeForge.MusicVolume", _baseVolume);
            PlayerPrefs.Save();
            if (!enabled)
            {
                if (_fade != null) StopCoroutine(_fade);
                _fade = null;
                // Stops both sources but keeps _lastRequested for a later resume.
                if (_active != null) _active.Stop();
                if (_from != null && _from != _active) _from.Stop();
                CurrentTrack = null;
            }
            else
            {
                // Falls back to the hub track when nothing was ever requested.
                string resume = string.IsNullOrEmpty(_lastRequested) ? HubTrack : _lastRequested;
                // Clearing this also forces a crossfade restart when music is enabled again while
                // already playing.
                CurrentTrack = null; // force restart cleanly
                Request(resume, 0.6f);
            }
        }

        public void Toggle() { SetEnabled(!Enabled); }

        void OnDestroy()
        {
            // Clears Instance only if this object owns it, so a new director can register later.
            if (Instance == this) Instance = null;
        }
    }
}
