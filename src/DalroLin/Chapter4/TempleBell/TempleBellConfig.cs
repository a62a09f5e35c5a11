/*
 * Sizes a small bell cap and tunes its pendulum, tap, fall and ring thresholds.
 */
using UnityEngine;

namespace DalroLin.Chapter4.TempleBell
{
    /// <summary>
    /// Chapter 4 · Game #10: Temple Bell
    /// Pendulum dynamics:
    ///   Bell mass m = 2 g = 0.002 kg, f₀ = 4.1 Hz, ζ = 0.14 underdamped.
    /// Spirit-Loss condition:
    /// Prop contact BallZ ≤ 30 mm with Amplitude &lt; 1.5 mm → IMMEDIATE TRIGGER.
    /// </summary>
    public static class TempleBellConfig
    {
        public const float OuterRadiusMm     = 15f;
        public const float WallThicknessMm   = 0.5f;
        public const float CapMassG          = 2f;

        /// <summary>
        /// 4.1 Hz gives a period of about 0.244 s and ω₀ = 2π × 4.1 ≈ 25.8 rad/s.
        /// </summary>
        public const float PendulumFreqHz      = 4.1f;
        /// <summary>
        /// At ζ 0.14 the damped frequency is 4.1 × √(1 − 0.14²) ≈ 4.06 Hz, barely below f₀.
        /// </summary>
        public const float PendulumDampingZeta = 0.14f;
        public const float TapImpulseBetaDotRadS = 0.4f;
        public const float FallThresholdDeg    = 20f;
        public const float FallTimeoutSec      = 0.12f;
        public const float RingSpeedMmS        = 220f;     // chromatic calibration reference

        public const float ResonantGainThreshold = 0.85f; // Trust zone only
        public const float SpiritLossRadiusMm    = 30f;   // BallZ ≤ 30 mm with amp < 1.5 mm
        public const float DebounceSec           = 0.15f;
        public const float MinTapForceN          = 0.08f;
    }
}
