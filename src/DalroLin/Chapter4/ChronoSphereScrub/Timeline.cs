/*
 * Keeps playback time in milliseconds. It changes only through pinch-gated scrubbing or SetT, and
 * each Step pulls time outside 0–5000 back toward the nearer edge.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ChronoSphereScrub
{
    /// <summary>
    /// Time ledger managing playback time, pinch scrubbing, and edge resistance.
    /// </summary>
    public class Timeline
    {
        /// <summary>
        /// Current time in milliseconds [0, 5000].
        /// </summary>
        public float T { get; private set; }

        /// <summary>
        /// Adjusts time by degrees of dial rotation while pinch is held.
        /// </summary>
        public void ScrubDegrees(float degrees, bool isPinchHeld)
        {
            // Scrubbing is not clamped, so T can pass either edge until Step pulls it back.
            if (!isPinchHeld)
            {
                return;
            }
            
            // Each degree = 1000 ms / 360 degrees = 2.777778 ms/degree
            T += degrees * (ChronoSphereScrubConfig.MsPerFullTurn / 360.0f);
        }

        /// <summary>
        /// Step function for continuous simulation steps (like edge resistance decay).
        /// </summary>
        public void Step(float dt, bool isPinchHeld)
        {
            // Edge resistance
            if (T > ChronoSphereScrubConfig.TimelineMaxMs)
            {
                float overshoot = T - ChronoSphereScrubConfig.TimelineMaxMs;
                float pull = overshoot * 10.0f;
                // The pull is ten times the overshoot per second. T = 5100 with dt 0.016 drops to
                // 5084, and a dt of 0.1 s or more lands exactly on 5000, which Max keeps from
                // being crossed.
                T = Mathf.Max(ChronoSphereScrubConfig.TimelineMaxMs, T - pull * dt);
            }
            else if (T < ChronoSphereScrubConfig.TimelineMinMs)
            {
                float overshoot = ChronoSphereScrubConfig.TimelineMinMs - T;
                float pull = overshoot * 10.0f;
                T = Mathf.Min(ChronoSphereScrubConfig.TimelineMinMs, T + pull * dt);
            }
        }

        /// <summary>
        /// Sets the time directly (used in tests and commands).
        /// </summary>
        public void SetT(float tMs)
        {
            T = tMs;
        }
    }
}
