/*
 * Holds bowl geometry and the gesture-shutter and escape timing for a scrying dome game. The bowl
 * numbers match MedusaJellyfishConfig exactly. A lock needs 1.2 s of dwell inside a 12 s escape
 * window, so ten full dwells fit before escape.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ObservatoryDome
{
    public static class ObservatoryDomeConfig
    {
        // ── Bowl Geometry ────────────────────────────────────
        /// <summary>Opening aperture radius 79 mm.</summary>
        public const float OuterRadiusMm = 79f;
        /// <summary>
        /// The 79 mm aperture less the 4 mm wall gives 75 mm.
        /// </summary>
        public const float InnerRadiusMm = 75f;
        public const float BowlDepthMm   = 55f;
        public const float WallThicknessMm = 4f;

        // ── Gesture Index Shutter ────────────────────────────
        /// <summary>Minimum trigger ring circumference (8 degrees).</summary>
        public const float MinShutterDeg = 8f;

        /// <summary>Maximum trigger ring circumference (60 degrees).</summary>
        public const float MaxShutterDeg = 60f;

        /// <summary>Time to dwell within shutter to lock (1.2s).</summary>
        public const float LockTimeSec = 1.2f;

        /// <summary>Cooldown timer after shutter break (0.4s).</summary>
        public const float BreakResetSec = 0.4f;

        /// <summary>Angular slew speed limit guard during shutter dwell (90 deg/s).</summary>
        public const float SlewGuardLimitDegS = 90f;

        // ── Scry Timer & Escape ──────────────────────────────
        /// <summary>Time to lock target before escape (12s).</summary>
        public const float EscapeTimeSec = 12f;

        /// <summary>Duration reduction multiplier per chain success (1.3x).</summary>
        public const float ChainMultiplier = 1.3f;
    }
}
