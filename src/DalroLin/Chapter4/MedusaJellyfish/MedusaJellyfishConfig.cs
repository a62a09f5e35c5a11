/*
 * Tunes a steering game played inside a bowl: bowl size, press and jet speeds, oxygen costs and
 * mine damage, plus the occlusion and game states. Oxygen is charged per jet (2) and drained per
 * second while drifting (0.6), so the 18 lost to a mine equals nine jets or 30 s of drift.
 */
using UnityEngine;

namespace DalroLin.Chapter4.MedusaJellyfish
{
    public static class MedusaJellyfishConfig
    {
        // ── Bowl Geometry ─────────────────────────────────────
        /// <summary>Opening aperture radius 79 mm (down from 96 mm).</summary>
        public const float OuterRadiusMm   = 79f;
        public const float InnerRadiusMm   = 75f; // 79 − 4 mm wall
        public const float BowlDepthMm     = 55f;
        public const float WallThicknessMm = 4f;   // hard boundary — sphere never enters

        // ── Steering ──────────────────────────────────────────
        public const float FullPressForceN        = 8f;
        public const float MaxCompressionMm       = 6f;
        public const float FullJetSpeedMS         = 0.46f;   // m/s from 20° fixture
        public const float DriftSinkSpeedMmS      = 8f;      // settling baseline
        public const float SteerSpeedAt20DegMmS   = 41f;     // anchor: 41 mm/s at normalized 20° fixture
        public const float JetOxygenCost          = 2f;
        public const float DriftOxygenRate        = 0.6f;

        // ── Mines ─────────────────────────────────────────────
        public const float MineDamageOxygen    = 18f;
        public const float MineDetonationDistMm = 6f;
        public const float StunDurationSec     = 1.0f;
    }

    /// <summary>
    /// DirectVisible is first, so it is the default value of an unset OcclusionState.
    /// </summary>
    public enum OcclusionState { DirectVisible, DimmedVisible, Occluded }
    /// <summary>
    /// Boot is the first member and therefore the enum's default value.
    /// </summary>
    public enum GameState
    {
        Boot, Calibrate, Drift, Contract, Jet, Stun,
        Surface, DiveClear, Victory, Score, Pause
    }
}
