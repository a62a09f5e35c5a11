/*
 * Looks up the audio clip name to play for each ring game feedback event. The table is built once
 * in the constructor and is never changed afterward.
 */
using System.Collections.Generic;
using UnityEngine;
namespace DalroLin.Chapter4.EquatorialParticleRing
{
    public class FeedbackRouter
    {
        private readonly Dictionary<FeedbackEvent, string> _audioMap;

        public FeedbackRouter()
        {
            // Each event may appear only once. A repeated key in this initializer throws
            // ArgumentException when the router is constructed. Fourteen events are mapped, which
            // is the count that TotalMappedEvents reports.
            _audioMap = new Dictionary<FeedbackEvent, string>
            {
                { FeedbackEvent.CradleLocked, "audio_cradle_hum_220hz" },
                { FeedbackEvent.TraceStart, "audio_trace_friction" },
                { FeedbackEvent.ChargeRise, "audio_charge_hum_120_680hz" },
                { FeedbackEvent.AimSteady, "audio_aim_tone_880hz" },
                { FeedbackEvent.Fire, "audio_fire_chirp_1100hz" },
                { FeedbackEvent.Hit, "audio_hit_boom_90hz" },
                { FeedbackEvent.Graze, "audio_graze_scrape" },
                { FeedbackEvent.Bounce, "audio_bounce_thud_300hz" },
                { FeedbackEvent.Miss, "audio_miss_fizzle_180hz" },
                { FeedbackEvent.HeatWarning, "audio_heat_double_beep" },
                { FeedbackEvent.Overheat, "audio_overheat_alarm_100hz" },
                { FeedbackEvent.Vent, "audio_vent_hiss_5khz" },
                { FeedbackEvent.GripSlip, "audio_grip_buzz_60hz" },
                { FeedbackEvent.RunClear, "audio_arpeggio_5note" }
            };
        }

        public bool HasMapping(FeedbackEvent evt) => _audioMap.ContainsKey(evt);
        /// <summary>
        /// An event with no entry returns null rather than throwing. Callers must check for null or
        /// call HasMapping first.
        /// </summary>
        public string GetClipName(FeedbackEvent evt) => _audioMap.TryGetValue(evt, out var l) ? l : null;
        public int TotalMappedEvents => _audioMap.Count;
    }
}
