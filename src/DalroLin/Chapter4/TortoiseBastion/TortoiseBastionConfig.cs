/*
 * Sets the dome shell's size and ring-and-sector grid, the ricochet angle, the defense timings and
 * the starting integrity, and names the impact results. Each of the 12 sectors spans 360 / 12 =
 * 30°. The 0.8 s cannon charge is shorter than the 1.2 s brace, and scorch lasts 3 s.
 */
using UnityEngine;

namespace DalroLin.Chapter4.TortoiseBastion
{
    /// <summary>
    /// Chapter 4 · Game #9: Tortoise Bastion Invader-Defense
    ///
    /// Onboarding: bottom hatch opens ~1.8 mm/s when shell full, contour gauge (6 contours),
    /// micro figurine (11.2mm tall), peek into bunker ~15 s.
    ///
    /// Active round (5 min): 0.4 s curve refresh batches.
    /// Scorpion 4 mm inward randomized at 0.32 mm/s average; toad 3.5 mm at 0.28 mm/s; centipede 2 mm at 0.22 mm/s.
    /// Hitting structure = immediate game over.
    ///
    /// Impact signal: sub-50 ms curve refresh, untextured return (diffuse floor = 0; interior bounces allowed).
    /// Per-contour indicators: a shell-shaped meter panel displays Current and Next Integrity per contour,
    ///   plus Countdown. Static gauge (no pop-up): shell 42% full, normal blink.
    ///
    /// Strike probabilities (red/green band — impact outcome):
    ///   Ricochet (impact angle θ ≥ 65°): 55%.
    ///   Absorb (θ &lt; 65°): 25%.
    ///   Penetration (θ &lt; 65° with deeper hit): 20%.
    ///
    /// Defense modes (player-sync-indifferent, 5 s countdown):
    ///   RECOIL (slap top): 1.2 s brace, 50% damage reduction.
    ///   REFLECT (tap side): scorched border 3 s, next visible attacker re-rays 2× damage.
    ///   COUNTERSTRIKE (above-center, release): 0.8 s charge, piercing cone in 700 mm near field and 6 deg.
    ///     CounterStrike targets only attackers currently inside the cone and range; never the player.
    ///   The bottom hatch stays SEALED during COUNTERSTRIKE charge.
    ///     Countdown runs; strike events continue during charge.
    /// </summary>
    public static class TortoiseBastionConfig
    {
        // Shell geometry — r = mm scale.
        public const float OuterRadiusMm      = 80f;
        /// <summary>
        /// Height is below the 80 mm radius, so the dome is flatter than a hemisphere.
        /// </summary>
        public const float DomeHeightMm       = 75f;
        public const float WallThicknessMm    = 4f;
        /// <summary>
        /// Six rings by twelve sectors gives 72 regions.
        /// </summary>
        public const int   RingCount          = 6;
        public const int   SectorCount        = 12;
        public const float SeamWidthMm        = 1.2f; // Tracking flicker = physical seam gap

        // Shell tracking telemetry
        public const float RicochetAngleDeg  = 65f; // Impact angle ≥ 65° from contour normal = clean Ricochet

        // Defense modes
        public const float BraceDurationSec    = 1.2f; // RECOIL 50% damage reduction
        public const float ScorchDurationSec   = 3f;
        public const float CannonChargeTimeSec = 0.8f;
        public const float CannonRangeMm       = 700f;
        public const float CannonConeDeg       = 6f;
        public const int   InitialIntegrity    = 6;
    }

    /// <summary>
    /// Ricochet is first and the default value; RicochetAngleDeg 65 separates Ricochet from the
    /// other two results.
    /// </summary>
    public enum ImpactResult        { Ricochet, Absorb, Penetrate }
}
