/*
 * Holds the marble, moon, lock and tripod tuning for a marble rolled over a small moon, plus the
 * session and tripod state sets. Several values are derived: MarbleRadiusMeters is 8 mm divided by
 * 1000, the caliper limits are 8 ± 0.12 mm, and MoonScaleFactor is 30 / 8. The tripod gates use
 * hysteresis: distance enters at 9 mm and releases above 11 mm, angle enters above 60° and
 * releases below 55°. A reading that wobbles inside the 2 mm or 5° gap crosses neither gate.
 */
using UnityEngine;

namespace DalroLin.Chapter4.MicroPlanetScanner
{
    /// <summary>
    /// Chapter 4 · Game #11: Micro-Planet Scanner
    ///
    /// A marble rolls freely over a goldfish-bowl-mounted micro-moon (R_m = 30 mm).
    /// The player investigates anomaly markers and forms a triangle tripod; once the
    /// tripod is held for ≥ 0.4 s and keeps within the lock gate (marble within 8 mm
    /// of the moon surface), the Purge drain rate multiplies by 1.5.
    /// The session runs 5 Survey Waves.
    /// </summary>
    public static class MicroPlanetScannerConfig
    {
        /// <summary>Marble physical radius: 8 mm.</summary>
        public const float MarbleRadiusMm  = 8f;
        /// <summary>Marble physical radius in meters for UnitySphereCap3D.</summary>
        public const float MarbleRadiusMeters = 0.008f;

        /// <summary>Marble radius min after caliper exclusion (7.88 mm).</summary>
        public const float MarbleRadiusMinMm = 7.88f;
        /// <summary>Marble radius max after caliper exclusion (8.12 mm).</summary>
        public const float MarbleRadiusMaxMm = 8.12f;

        /// <summary>Sphere-fit RMS tolerance: ≤ 0.35 mm.</summary>
        public const float SphereFitRmsMaxMm = 0.35f;

        /// <summary>Micro-moon surface radius: 30 mm.</summary>
        public const float MoonRadiusMm      = 30f;

        /// <summary>Moon scale factor = R_moon / 8 = 3.75 (derived).</summary>
        public const float MoonScaleFactor   = 3.75f;

        /// <summary>Lock distance gate: 8 mm from moon surface.</summary>
        public const float LockDistanceGateMm = 8f;

        /// <summary>Lock duration: 0.4 s.</summary>
        public const float LockDurationSec    = 0.4f;

        /// <summary>Lock drain demand multiplier: 1.5×.</summary>
        public const float LockDrainMultiplier = 1.5f;

        /// <summary>Triangle tripod entry: 3 pairwise distances ≤ 9 mm.</summary>
        public const float TripodDistEnterMm     = 9f;
        /// <summary>Triangle tripod release: distance &gt; 11 mm.</summary>
        public const float TripodDistReleaseMm   = 11f;
        /// <summary>Triangle tripod entry: 3 pairwise angles &gt; 60°.</summary>
        public const float TripodAngleEnterDeg    = 60f;
        /// <summary>Triangle tripod release: angle &lt; 55°.</summary>
        public const float TripodAngleReleaseDeg  = 55f;

        /// <summary>Slip (sphere-brain) angular velocity limit: 540 °/s.</summary>
        public const float SlipLimitDegS          = 540f;

        // Particle control
        public const int   MaxParticleBudget     = 800;
        /// <summary>
        /// Five waves per session; together with MaxParticleBudget these are the only integer
        /// values in the class.
        /// </summary>
        public const int   TotalSurveyWaves       = 5;
    }

    /// <summary>
    /// Calibration is first and so the default; Completed and Failed are declared as separate final
    /// phases.
    /// </summary>
    public enum SessionPhase
    {
        Calibration, Survey, Purging, Intermission, Completed, Failed
    }

    /// <summary>
    /// Broken comes first and is the default, so an unset tripod reads as broken rather than held
    /// or locked.
    /// </summary>
    public enum TripodState
    {
        Broken, Hold, Locked
    }
}
