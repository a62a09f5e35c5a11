/*
 * Looks up the audio clip name to play for each terraforming feedback event. The table is built
 * once in the constructor and is never changed afterward.
 */
using System.Collections.Generic;
using UnityEngine;
namespace DalroLin.Chapter4.BioSphereTerraformer
{
    public class FeedbackRouter
    {
        private readonly Dictionary<FeedbackEvent, string> _audioMap;

        public FeedbackRouter()
        {
            // Each event may appear only once. A repeated key in this initializer throws
            // ArgumentException when the router is constructed. Fifteen events are mapped, and
            // TotalMappedEvents reports that count.
            _audioMap = new Dictionary<FeedbackEvent, string>
            {
                { FeedbackEvent.StemPinch, "audio_woody_click" },
                { FeedbackEvent.Spin, "audio_globe_whir" },
                { FeedbackEvent.DayTick, "audio_clock_tick" },
                { FeedbackEvent.Plant, "audio_seed_press" },
                { FeedbackEvent.Germination, "audio_sprout_pop" },
                { FeedbackEvent.TreeMature, "audio_wooden_chime" },
                { FeedbackEvent.Harvest, "audio_fruit_pluck" },
                { FeedbackEvent.WeedSeed, "audio_wet_blip" },
                { FeedbackEvent.WeedSpread, "audio_creeping_rustle" },
                { FeedbackEvent.WeedBurned, "audio_crisp_sizzle" },
                { FeedbackEvent.SunRichWarning, "audio_dry_crackle" },
                { FeedbackEvent.RainRichWarning, "audio_drip_loop" },
                { FeedbackEvent.Coverage25, "audio_blight_tone" },
                { FeedbackEvent.Coverage35, "audio_blight_bloom" },
                { FeedbackEvent.SeasonWin, "audio_four_note_theme" }
            };
        }

        public bool HasMapping(FeedbackEvent evt) => _audioMap.ContainsKey(evt);
        /// <summary>
        /// An event with no entry returns null instead of throwing. Callers must check for null or
        /// call HasMapping first.
        /// </summary>
        public string GetClipName(FeedbackEvent evt) => _audioMap.TryGetValue(evt, out var clip) ? clip : null;
        public int TotalMappedEvents => _audioMap.Count;
    }
}
