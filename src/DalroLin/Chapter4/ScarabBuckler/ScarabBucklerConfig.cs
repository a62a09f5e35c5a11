/*
 * Sizes a flat disc buckler, sets wrist gain, deadzone, target cone and heat limits, and names the
 * wave states and feedback events. Semi-axes are in metres, giving 45 × 45 × 18 mm. The 1.5°
 * deadzone is exactly half the 3° target cone.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ScarabBuckler
{
    /// <summary>Chapter 4 · Game #6: Scarab Buckler runtime configuration constants.
    ///
    ///   - R_p = 60 mm (sphere radius, reified, periapsis checkpoint)
    ///   - Wrist Gain = 2.8 mrad per µm
    ///   - Center deadzone = 1.5 deg (typical 1–2 deg)
    ///   - Target cone = 3 deg</summary>
    public static class ScarabBucklerConfig
    {
        public const float SemiAxisA = 0.045f;
        public const float SemiAxisB = 0.045f;
        public const float SemiAxisC = 0.018f;

        public const float RpCurvatureMm = 60f;
        public const float WristGain = 2.8f;

        // Deadzone 1.5 deg (audible but not punishing)
        public const float DeadzoneDeg = 1.5f;
        // Full cone angle = 3 deg
        public const float TargetConeDeg = 3f;

        /// <summary>
        /// At HeatCoolingRate 10 per second, 2.5 s of cooling removes 25 units.
        /// </summary>
        public const float OverheatLockoutSec = 2.5f;
        public const float HeatCoolingRate = 10f;
    }

    /// <summary>
    /// BOOT is first and so the default value of an unset WaveState.
    /// </summary>
    public enum WaveState
    {
        BOOT,
        PRESENT,
        CALIBRATE,
        WAVE_INTRO,
        INBOUND,
        WAVE_END,
        RESULTS,
        GAME_OVER
    }

    /// <summary>
    /// None is first, so a default BucklerEvent carries no event.
    /// </summary>
    public enum BucklerEvent
    {
        None,
        PropRegistered,
        BeamTelegraph,
        BeamDeflected,
        FanTargetHit,
        RimScatter,
        OverheatLockout,
        HeatVented,
        NovaFired,
        TorsoDamage,
        WaveCleared,
        GameOver
    }
}
