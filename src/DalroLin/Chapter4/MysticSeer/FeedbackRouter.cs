/*
 * Looks up the audio clip name for each seance feedback event in a fixed table built in the
 * constructor. It also turns fog density into a reveal gain. Lookups never throw: an unmapped
 * event gives false from HasMapping and null from GetClipName.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.MysticSeer
{
    /// <summary>
    /// FeedbackRouter maps all 13 MysticSeer FeedbackEvents to SFX clip identifiers.
    /// </summary>
    public class FeedbackRouter
    {
        private readonly Dictionary<FeedbackEvent, string> _audioMap;

        public FeedbackRouter()
        {
            // Each event may appear only once as a key, because a repeated key makes this
            // initializer throw when the router is built. TotalMappedEvents reports the number of
            // rows here.
            _audioMap = new Dictionary<FeedbackEvent, string>
            {
                { FeedbackEvent.HandEntersShell,   "audio_airy_whoosh" },
                { FeedbackEvent.Sweep,             "audio_filtered_noise" },
                { FeedbackEvent.CurvingPassBonus,  "audio_chime_semitones" },
                { FeedbackEvent.ThiefReveal,       "audio_whisper_sting" },
                { FeedbackEvent.ThiefBreathing,    "audio_filtered_breath" },
                { FeedbackEvent.Banish,            "audio_bell_reverb" },
                { FeedbackEvent.WrongTap,          "audio_muffled_thud" },
                { FeedbackEvent.Smother,           "audio_lowpass_swell" },
                { FeedbackEvent.EscapeWarning,     "audio_ring_accelerating" },
                { FeedbackEvent.ThiefEscapes,      "audio_gliss_crack" },
                { FeedbackEvent.RoundClear,        "audio_4note_arpeggio" },
                { FeedbackEvent.RelicLost,         "audio_glass_crack" },
                { FeedbackEvent.OrbMoved,          "audio_wooden_slide" }
            };
        }

        public bool HasMapping(FeedbackEvent evt)
        {
            return _audioMap.ContainsKey(evt);
        }

        public string GetClipName(FeedbackEvent evt)
        {
            return _audioMap.TryGetValue(evt, out string clip) ? clip : null;
        }

        public int TotalMappedEvents => _audioMap.Count;

        public float ComputeRevealGain(float fogDensity)
        {
            // Fog 0.9 gives 0.1 and fog 0 gives 1. There is no clamp, so an input outside 0..1
            // gives a gain outside it.
            return 1.0f - fogDensity;
        }
    }
}
