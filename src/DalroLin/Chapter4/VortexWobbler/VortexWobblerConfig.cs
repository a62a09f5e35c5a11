/*
 * Sizes a flat wobbler prop in metres, sets decay, amplitude bands and radii, and names the vortex
 * states and entity types.
 */
using UnityEngine;

namespace DalroLin.Chapter4.VortexWobbler
{
    /// <summary>
    /// Chapter 4 · Off-Arena Defense #17: Vortex Wobbler
    ///
    /// Spherical-Joint Closed Chain:
    ///   θ = A·e^(−τt).
    ///   τ = 1.4 s.
    ///   Each fresh pluck resets t=0.
    ///
    /// Θ settings:
    ///   NOMINAL: 12° to 20°.
    ///   OVERDRIVE: A = 22°, returns to NOMINAL.
    ///   Amplitude never exceeds 26°; below 8° the vortex collapses.
    /// </summary>
    public static class VortexWobblerConfig
    {
        public const float SemiAxisA        = 0.030f; // 30 mm semi-axis
        public const float SemiAxisB        = 0.030f;
        public const float SemiAxisC        = 0.012f;
        public const float TauDecay         = 1.4f; // τ = 1.4 s
        public const float MaxAmplitudeDeg  = 26f; // ≤ 26°
        public const float NominalMinAmp    = 12f; // 12° to 20°
        public const float NominalMaxAmp    = 20f;
        public const float OverdriveAmp     = 22f;
        /// <summary>
        /// With θ = A·e^(−1.4t), a 20° swing reaches 8° after ln(2.5) / 1.4 ≈ 0.65 s, and a 22°
        /// overdrive after ln(2.75) / 1.4 ≈ 0.72 s.
        /// </summary>
        public const float CollapseAmp      = 8f;
        /// <summary>
        /// The airlock radius is 2 mm larger than BreachRadiusMm.
        /// </summary>
        public const float AirlockRadiusMm  = 14f; // 14 mm Airlock radius (OFF Collapse R)
        public const float BreachRadiusMm   = 12f;
    }

    /// <summary>
    /// OFF is first and so the default value.
    /// </summary>
    public enum VortexState { OFF, COLLAPSED, NOMINAL, OVERDRIVE }
    public enum EntityType  { Pod, Debris }
}
