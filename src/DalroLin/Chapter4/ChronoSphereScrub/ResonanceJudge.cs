/*
 * Grades how closely playback time lands on a target time within a tolerance window, and maps a
 * time offset to a falling pitch.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ChronoSphereScrub
{
    /// <summary>
    /// Evaluates timeline lock / resonance and computes pitch gradients.
    /// </summary>
    public class ResonanceJudge
    {
        /// <summary>
        /// Target resonance time in ms.
        /// </summary>
        public float TargetTMs { get; private set; } = 2500.0f;

        /// <summary>
        /// Tolerance window in ms.
        /// </summary>
        public float WindowMs { get; private set; } = 100.0f;

        /// <summary>
        /// Configures target time and window tolerance.
        /// </summary>
        public void Configure(float targetTMs, float windowMs)
        {
            TargetTMs = targetTMs;
            WindowMs = windowMs;
        }

        /// <summary>
        /// Determines if current playback time hits the target within the window.
        /// </summary>
        public bool TryLock(float currentTMs, out float precision, out bool isPerfect)
        {
            float delta = Mathf.Abs(currentTMs - TargetTMs);
            precision = 0f;
            isPerfect = false;

            if (delta <= WindowMs)
            {
                // Precision falls linearly from 1 at the target to 0 at the window edge. With
                // target 2500 and window 100, t = 2560 gives 0.4 and t = 2508 gives 0.92.
                precision = 1.0f - delta / WindowMs;
                // A perfect lock is one within about a tenth of the window, so 2508 counts as
                // perfect and 2560 does not.
                if (delta <= 0.1001f * WindowMs)
                {
                    isPerfect = true;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Computes resonance pitch gradient: f0 + k * exp(-deltaSec / tau).
        /// </summary>
        public float ComputePitchHz(float deltaSec)
        {
            // The pitch starts at 1100 Hz at zero offset, is about 544 Hz at 0.5 s and tends
            // toward 220 Hz.
            return 220.0f + 880.0f * Mathf.Exp(-deltaSec / 0.5f);
        }
    }
}
