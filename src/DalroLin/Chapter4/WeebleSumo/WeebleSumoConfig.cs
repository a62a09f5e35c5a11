/*
 * Sets body size, mass, spring and friction values and the bout states and events for a tilting
 * sumo figure. Semi-axes are in metres, so the body is 25 × 25 × 38 mm.
 */
using UnityEngine;

namespace DalroLin.Chapter4.WeebleSumo
{
    /// <summary>
    /// Chapter 4 · Game #15: Weeble Sumo
    /// SDOF torsional oscillator:
    /// I₀ = m·r². Damping ζ = 0.055, ω_n = ω_nominal/√(1−ζ²).
    /// Physical constants:
    /// m = 0.15 kg, I = 0.6987e-3 kg·m², damping = 0.055, ring R = 0.13 m, μ = 0.38.
    /// k_f = 250 N/m.
    /// PRESS: tiny pad acts as wobbler center pad — rotation immediate, translation damped.
    /// LUNGE: shearing trigger, chamber charge suspended during LUNGE, suction regained on RESEAT.
    /// Weeble must reseat within stability band.
    /// </summary>
    public static class WeebleSumoConfig
    {
        public const float SemiAxisA          = 0.025f; // 25 mm longitudinal semi-axis
        public const float SemiAxisB          = 0.025f;
        public const float SemiAxisC          = 0.038f; // 38 mm spherical weeble center of mass
        public const float MassKg             = 0.15f;
        public const float InertiaIo          = 0.0006987f;       // I₀ = m·r²
        public const float DampingZeta        = 0.055f;            // 5.5% payload-ID settling
        public const float OmegaN             = 11.76f;            // 11.76 rad/s
        /// <summary>
        /// The 3 N press limit on a 250 N/m spring gives 3 / 250 = 0.012 m, or 12 mm of deflection.
        /// </summary>
        public const float SpringKf           = 250f;              // 250 N/m
        // Force limits
        public const float MaxPressForce      = 3f;
        // Charge
        public const float MaxChargeJ         = 0.3f;
        public const float RingRadiusM        = 0.13f;
        /// <summary>
        /// With 0.15 kg, sliding friction is 0.38 × 0.15 × 9.81 ≈ 0.56 N.
        /// </summary>
        public const float FrictionMu         = 0.38f;
    }

    /// <summary>
    /// BOOT is the default; LUNGE and RESEAT are declared after FIGHT.
    /// </summary>
    public enum BoutState
    {
        BOOT, PRESENT, CALIBRATE, BOUT_INTRO, FIGHT, LUNGE, RESEAT, BOUT_END, RESULTS, GAME_OVER
    }

    /// <summary>
    /// None is first, so a default WeebleEvent carries no event.
    /// </summary>
    public enum WeebleEvent
    {
        None,
        PropRegistered, PressInitiated, ChargeUpdated, LungeExecuted,
        ImpBumped, ImpRingOut, ImpPushedSumo,
        SumoToppled, Reseated, StabilityZero,
        BoutWon, GameOver
    }
}
