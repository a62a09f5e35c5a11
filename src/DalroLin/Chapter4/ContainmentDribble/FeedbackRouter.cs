/*
 * Looks up the audio clip name to play for each dribble game feedback event. The table is built
 * once in the constructor and is never changed afterward.
 */
using System.Collections.Generic;
using UnityEngine;
namespace DalroLin.Chapter4.ContainmentDribble
{
    public class FeedbackRouter
    {
        private readonly Dictionary<FeedbackEvent, string> _audioMap;

        public FeedbackRouter()
        {
            // Each event may appear only once. A repeated key here throws ArgumentException when
            // the router is constructed. Fifteen events are mapped, which is the count that
            // TotalMappedEvents returns.
            _audioMap = new Dictionary<FeedbackEvent, string>
            {
                { FeedbackEvent.SeatValid, "audio_foam_settle" },
                { FeedbackEvent.Tap, "audio_pock" },
                { FeedbackEvent.DoubleTap, "audio_double_pock" },
                { FeedbackEvent.PerfectRhythm, "audio_glassy_chime" },
                { FeedbackEvent.Launch, "audio_rising_whoosh" },
                { FeedbackEvent.Apex, "audio_float_tone" },
                { FeedbackEvent.FireflyCollect, "audio_bright_bell" },
                { FeedbackEvent.LaneShift, "audio_wing_flap" },
                { FeedbackEvent.SpikeWarning, "audio_low_creak" },
                { FeedbackEvent.SpikeHit, "audio_clang_roar" },
                { FeedbackEvent.NoTapBounce, "audio_dull_thud" },
                { FeedbackEvent.AirTap, "audio_hollow_knock" },
                { FeedbackEvent.ShieldLost, "audio_heart_lost" },
                { FeedbackEvent.Win, "audio_rising_fanfare" },
                { FeedbackEvent.Fail, "audio_falling_twonote" }
            };
        }

        public bool HasMapping(FeedbackEvent evt) => _audioMap.ContainsKey(evt);
        /// <summary>
        /// An event with no entry gives null instead of an exception. Check for null or call
        /// HasMapping before using the name.
        /// </summary>
        public string GetClipName(FeedbackEvent evt) => _audioMap.TryGetValue(evt, out var l) ? l : null;
        public int TotalMappedEvents => _audioMap.Count;
    }
}
