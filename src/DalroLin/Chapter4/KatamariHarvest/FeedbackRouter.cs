/*
 * Looks up the audio clip name for each harvest feedback event in a fixed table built in the
 * constructor. An unmapped event gives false from HasMapping and null from GetClipName rather than
 * throwing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.KatamariHarvest
{
    /// <summary>
    /// FeedbackRouter routes feedback events to SFX identifiers.
    /// </summary>
    public class FeedbackRouter
    {
        private readonly Dictionary<FeedbackEvent, string> _audioMap;

        public FeedbackRouter()
        {
            // HarvestResolver's OnFeedback raises SheepCapture, FenceCapture, BarnCapture,
            // ChainStep, ChainBreak and MineTrigger, and all of them are keyed here. Keys must be
            // unique, because a repeated key makes the initializer throw when the router is built.
            _audioMap = new Dictionary<FeedbackEvent, string>
            {
                { FeedbackEvent.RollStart,               "audio_roll_rumble" },
                { FeedbackEvent.CircularStrokeQuality,   "audio_hum_180hz" },
                { FeedbackEvent.SheepCapture,            "audio_sheep_bleat" },
                { FeedbackEvent.FenceCapture,            "audio_fence_clank" },
                { FeedbackEvent.BarnCapture,             "audio_barn_crack" },
                { FeedbackEvent.ChainStep,               "audio_chain_chime" },
                { FeedbackEvent.ChainBreak,              "audio_chain_click" },
                { FeedbackEvent.MineGuard,               "audio_mine_guard_440hz" },
                { FeedbackEvent.MineTrigger,             "audio_mine_boom" },
                { FeedbackEvent.TierUp,                  "audio_tier_up_third" },
                { FeedbackEvent.QuotaMet,                "audio_fanfare_3note" },
                { FeedbackEvent.SeasonEnd,               "audio_wind_down" },
                { FeedbackEvent.OffTray,                 "audio_squeak_offtray" }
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

        /// <summary>
        /// Counts the table's rows, so it changes only when entries here are added or removed.
        /// </summary>
        public int TotalMappedEvents => _audioMap.Count;
    }
}
