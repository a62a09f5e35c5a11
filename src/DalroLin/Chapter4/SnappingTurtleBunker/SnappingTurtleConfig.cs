/*
 * Sets shell geometry, tilt limits, apex seal gates and frenzy timing for a turtle bunker game.
 * The shell sizes match those of the limpet and phantom shell props.
 */
using UnityEngine;

namespace DalroLin.Chapter4.SnappingTurtleBunker
{
    /// <summary>
    /// Chapter 4 · Game #8: Snapping Turtle Bunker
    ///
    /// Flow and lifecycle:
    ///   KLAAAL / STEADY (outside dwell) ←→ KLAAAL / STIFFEN (inside dwell)
    ///       │                       ↑ apex hold ≥ 150 ms
    ///       └─> apex seal (contact ≥ 0.35 N) → STEADY / QUIET BUNKER
    ///                                           + tilt I/O lock + enhanced resilience
    ///                                           + Snap Frenzy released on pinch release
    ///
    /// Safety limits:
    ///   Max tilt = ±8 deg (prevents dizziness)
    ///   Cockpit bite radius = 26 mm (external drive)
    ///   Snap Frenzy duration = 2 s (preserves safety threshold)
    ///   Frenzy speed = ×0.75 (clean speed density)
    /// </summary>
    public static class SnappingTurtleConfig
    {
        // Shell geometry
        public const float OuterRadiusMm      = 22f;
        public const float WallThicknessMm    = 1.8f;
        /// <summary>
        /// The 22 mm outer radius less the 1.8 mm wall gives 20.2 mm.
        /// </summary>
        public const float InnerRadiusMm      = 20.2f;
        public const float ShellMassG         = 4f;

        // KLAAAL / STEADY
        public const float MaxTiltDeg          = 8f; // Prevents dizziness (Safety Limit)
        /// <summary>
        /// The stated formula gives 22 × sin 10.25° ≈ 22 × 0.178 ≈ 3.91, below MaxTiltDeg 8.
        /// </summary>
        public const float Calibrated08NTiltDeg = 3.91f; // 22*sin(10.25deg)
        public const float TiltTauSec          = 0.18f;

        // KLAAAL / STIFFEN
        public const float ApexSealMinForceN   = 0.35f;
        public const float ApexSealMinDwellSec = 0.15f;

        // Player cockpit restoration
        public const float BiteReachMm         = 26f; // External drive (Cockpit Restoration)
        /// <summary>
        /// SnapFrenzyDurationSec is half this window.
        /// </summary>
        public const float SnapFrenzyWindowSec = 4f;  // After QUIET BUNKER releases
        public const float SnapFrenzyDurationSec = 2f; // Safety constraint
        public const float SnapFrenzySpeedMultiplier = 0.75f; // Clean speed density
    }
}
