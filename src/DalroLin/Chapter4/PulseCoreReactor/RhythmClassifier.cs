/*
 * Counts squeeze cycles whose phase timings fall inside a fixed window. Four valid cycles give
 * resonance.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace DalroLin.Chapter4.PulseCoreReactor
{
    /// <summary>
    /// RhythmClassifier records valid grab→hold→release heartbeat cycles.
    /// Heartbeat cycle valid: total cycle duration is 0.85s ± 0.1s, press and release ≥ 0.20s, hold ≥ 0.15s.
    /// </summary>
    public class RhythmClassifier
    {
        public int ValidCycleCount { get; private set; } = 0;
        public bool HasResonance => ValidCycleCount >= 4;

        /// <summary>
        /// Records a completed cycle and checks validity.
        /// </summary>
        public bool RecordCycle(float pressTimeSec, float holdTimeSec, float releaseTimeSec)
        {
            float totalDuration = pressTimeSec + holdTimeSec + releaseTimeSec;
            // The window is strict, so the total must lie between 0.75 and 0.95 s. For example,
            // 0.3 + 0.2 + 0.3 = 0.8 passes, while the phase minimums alone sum to 0.55 and fail.
            bool durationValid = Math.Abs(totalDuration - 0.85f) < 0.1f;
            bool phasesValid = pressTimeSec >= 0.2f && holdTimeSec >= 0.15f && releaseTimeSec >= 0.2f;

            if (durationValid && phasesValid)
            {
                ValidCycleCount++;
                return true;
            }
            // Invalid cycles leave the count untouched; only Reset lowers it.
            return false;
        }

        public void Reset()
        {
            ValidCycleCount = 0;
        }
    }
}
