/*
 * Decides from fingertip separation whether a pinch is held. The release limits are wider than the
 * entry limits, so the hold does not flicker near a boundary.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ChronoSphereScrub
{
    /// <summary>
    /// Determines pinch-hold validity based on tip separation thresholds.
    /// </summary>
    public class PinchModel
    {
        /// <summary>
        /// Current hold state.
        /// </summary>
        public bool IsHoldValid { get; private set; }

        /// <summary>
        /// Evaluates hold validity based on tip separation distance in millimeters.
        /// </summary>
        public bool EvaluateHold(float separationMm)
        {
            // Entry needs 15–23 mm, but once held only 26 mm or more, or under 13 mm, releases. So
            // 24 mm keeps an existing hold but would not start one.
            if (!IsHoldValid)
            {
                // Enter thresholds
                if (separationMm >= ChronoSphereScrubConfig.PinchMinSeparationMm && separationMm <= ChronoSphereScrubConfig.PinchMaxSeparationMm)
                {
                    IsHoldValid = true;
                }
            }
            else
            {
                // Release thresholds
                if (separationMm >= ChronoSphereScrubConfig.PinchReleaseMm || separationMm < 13.0f)
                {
                    IsHoldValid = false;
                }
            }

            return IsHoldValid;
        }
    }
}
