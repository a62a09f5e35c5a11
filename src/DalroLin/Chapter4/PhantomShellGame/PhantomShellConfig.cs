/*
 * Tunes a shell prop that slides on a surface and dodges strikes: shell size, sliding friction and
 * speed response, lift and reseat gates, and strike distance bands. Stopping from the 220 mm/s
 * ceiling at 2747 mm/s² takes about 0.08 s and covers 220² / (2 × 2747) ≈ 8.8 mm. With a gain of
 * 0.9, the target speed reaches that ceiling at about 244 mm of deflection.
 */
namespace DalroLin.Chapter4.PhantomShellGame
{
    public static class PhantomShellConfig
    {
        /// <summary>Shell outer radius: 22 mm.</summary>
        public const float OuterRadiusMm     = 22f;
        public const float WallThicknessMm   = 1.8f;
        /// <summary>
        /// The 22 mm outer radius less the 1.8 mm wall gives 20.2 mm.
        /// </summary>
        public const float InnerRadiusMm     = 20.2f;
        public const float ShellMassG        = 4f;

        // ── Surface Traverse Friction ────────────────────
        /// <summary>Deceleration when released from slide state.
        /// Static friction threshold: shell holds on planar surface.
        /// Exceeding this initiates continuous sliding. 2.747 m/s² expressed
        /// as 2747 mm/s² for clean millimeter-scale resolution.</summary>
        public const float FrictionDecelMmS2   = 2747f;

        /// <summary>Reified boundary radius: 95 mm.
        /// Shell does not have an event horizon — it does not vanish at boundary.
        /// The hologram is spawned as a separate rigid body and steps across
        /// this line independently of the shell body.</summary>
        public const float PatchBoundaryMm     = 95f;

        /// <summary>Maximum intentional slide speed.
        /// Three-channel saturate&#40;&#41; applies upstream. Excludes rigid-body impulse.
        /// Dynamic friction limits intentional speed to this ceiling.</summary>
        public const float MaxSlideSpeedMmS      = 220f;

        /// <summary>Proportional gain: stick deflection → target speed.
        /// v_slip_target = SteadySlideGain × r_vector mm/s per mm deflection.</summary>
        public const float SteadySlideGain       = 0.9f;

        /// <summary>Response time-constant for first-order center-seek trajectory.
        /// τ_slip prevents sudden stops — continuous smooth slide instead.</summary>
        public const float SlideResponseTauSec   = 0.09f;

        /// <summary>
        /// Lift above 12 mm and reseat below 4 mm leave an 8 mm gap between the two gates.
        /// </summary>
        public const float LiftThresholdMm       = 12f;
        public const float ReseatThresholdMm     = 4f;
        public const float ExposureThresholdSec  = 1.2f;

        // ── Dodgeball Combat ───────────────────────────────
        public const float BlockThresholdMm      = 36f;     // Below this = BLOCK
        public const float NearMissThresholdMm   = 48f;     // Above this = CLEAN EVADE
        public const float FairySnatchRadiusMm   = 16f;
        /// <summary>
        /// Twice SlideResponseTauSec.
        /// </summary>
        public const float HologramLagTauSec     = 0.18f;
    }

    public enum StrikeOutcome { CleanEvade, NearMiss, Block, Snatch }
}
