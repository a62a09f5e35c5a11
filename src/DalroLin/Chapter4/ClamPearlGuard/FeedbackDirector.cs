/*
 * Holds one ducking level for audio and visual cues, always clamped to 0–1, so SetDucking(1.5)
 * stores 1 and a negative level stores 0.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ClamPearlGuard
{
    // Manages feedback cues and ducking levels for audio and visual systems.
    public class FeedbackDirector
    {
        private float _duckingLevel = 1.0f;

        public float DuckingLevel => _duckingLevel;

        public void PlayCue(string cueName)
        {
        }

        public void SetDucking(float level)
        {
            _duckingLevel = Mathf.Clamp01(level);
        }
    }
}
