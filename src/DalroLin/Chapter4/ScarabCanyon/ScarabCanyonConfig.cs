/*
 * Sets gravity, lateral scale, groove width, spill dwell, deadzone, stiction and scroll speeds for
 * a groove-track game. GrooveHalfMm 24 is about 86% of a 28 mm hull radius, since 24 / 28 ≈ 0.857.
 */
namespace DalroLin.Chapter4.ScarabCanyon
{
    public static class ScarabCanyonConfig
    {
        /// <summary>Surface gravity of fixed Moon-Scarab: 9.8 m/s² → mm/s².</summary>
        public const float GravityMmS2 = 9800f;

        /// <summary>Lateral scale factor: 4.1.</summary>
        public const float LateralScale = 4.1f;

        /// <summary>Groove half-volume: 24 mm (86% of hull R=28 mm, includes pip/lens wall clearance).</summary>
        public const float GrooveHalfMm = 24f;

        /// <summary>Sustained lip-cross dwell before shear fractures the sphere-fit.</summary>
        public const float SpillHoldTimeSec = 0.06f;

        /// <summary>Sub-1° dead zone so perpendicular pip / lens residual-noise cannot nudge headings.</summary>
        public const float DeadzoneDeg = 1f;

        /// <summary>Stiction breakaway: below this speed, integrate (S − 0.8μmg).</summary>
        public const float StictionThresholdSpeed = 8f;

        /// <summary>Track scroll speed: 100 px/s; reduced scroll runs at 0.7× (70 px/s).</summary>
        public const float BaseScrollSpeed = 100f;
        /// <summary>
        /// Reduced scroll equals 100 × 0.7 = 70 px/s.
        /// </summary>
        public const float ReducedScrollMultiplier = 0.7f;
        /// <summary>
        /// Particle cap, the only integer in the class.
        /// </summary>
        public const int   MaxParticleBudget       = 380;
    }
}
