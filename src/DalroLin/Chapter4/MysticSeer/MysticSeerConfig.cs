/*
 * Sets orb size, fog and aura rates, reveal gating, tap limits and round timing for an orb game.
 * It also declares the round and thief states, the feedback events and two data-only structs with
 * no methods. A 75 s round spans seven and a half 10 s escape periods, and up to three escapes are
 * allowed.
 */
using UnityEngine;

namespace DalroLin.Chapter4.MysticSeer
{
    /// <summary>
    /// Chapter 4 · Game #12: Mystic Seer
    /// </summary>
    public static class MysticSeerConfig
    {
        public const float OrbRadiusMm                = 36f;      // 72 mm body

        public const float FogEquilibriumRateR       = 0.05f;

        /// <summary>how fast the orb drains per second during a sustained CageTap.
        /// 
        /// Equation: AuraRegenR = 2.0 × SustainK
        /// SustainK = 0.1 (intent audit: chaos score)
        /// AuraRegenR = 0.2
        /// Rationale: Orb cleanse is dramatically slower than sweep hydration.
        /// </summary>
        public const float AuraRegenR             = 0.2f;

        /// <summary>Fill level at which a hidden thief starts to be revealed.</summary>
        public const float RevealThreshold           = 0.3f;

        /// <summary>whether revealed (first ≥ 0.3 fill-level crossing)
        /// must hold for this duration before Hidden → Revealed transition.
        /// 100 ms hold is necessary to dampen momentary touches.
        /// </summary>
        public const float RevealHoldTimeSec         = 0.1f;

        /// <summary>Maximum tapDistanceMm accepted for a valid tap.
        /// Used to compute LateralErrorMm [0, 1] which feeds into trust-factor metrics.</summary>
        public const float MaxTapDistanceMm          = 10f;
        /// <summary>
        /// Height limit for a valid tap, half of MaxTapDistanceMm.
        /// </summary>
        public const float MaxTapHeightMm            = 5f;

        public const float EscapeDurationSec         = 10f;   // Thief hides
        /// <summary>
        /// Round length; it equals 7.5 times EscapeDurationSec.
        /// </summary>
        public const float RoundDurationSec          = 75f;
        public const int   MaxEscapesAllowed         = 3;
    }

    /// <summary>
    /// Onboarding is first and so the default value of an unset RoundState.
    /// </summary>
    public enum RoundState { Onboarding, Active, RoundClear, GameOver }
    /// <summary>
    /// Hidden is first, so a new ThiefState reads as hidden until set.
    /// </summary>
    public enum ThiefState { Hidden, Revealed, Banished, Escaped }

    /// <summary>
    /// HandEntersShell is first, so it is also the enum's default value.
    /// </summary>
    public enum FeedbackEvent
    {
        HandEntersShell,
        Sweep,
        CurvingPassBonus,
        ThiefReveal,
        ThiefBreathing,
        Banish,
        WrongTap,
        Smother,
        EscapeWarning,
        ThiefEscapes,
        RoundClear,
        RelicLost,
        OrbMoved,
    }

    /// <summary>
    /// SurfaceDir is relative to the 36 mm sphere basis.
    /// </summary>
    public struct SensorPoint
    {
        /// <summary>
        /// A default SensorPoint holds a zero vector here, which carries no direction until one is
        /// assigned.
        /// </summary>
        public Vector3 SurfaceDir;        // Direction vector relative to 36 mm sphere basis
        public float RadiusMm;
        public float StandoffMm;          // Bowl hovering height above planar detector
        public float CurveGain;          // Sensitivity modifier [0, 2]
    }

    /// <summary>Discrete tap event recorded on a tap gesture + curve height detection.</summary>
    public struct TapEvent
    {
        /// <summary>
        /// A default TapEvent has every field zero, including a zero Direction.
        /// </summary>
        public Vector3 Direction;        // Normalized tap direction (sphere frame)
        public float LateralErrorMm;     // Distance between tap center and sweep path center
        public float HeightMm;           // Farthest edge of sweep path above tap center in mm
    }
}
