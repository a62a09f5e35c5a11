/*
 * Sizes a singing bowl and the rim lap a sphere orbits, and sets the ripple ring spacing and the
 * resonance delay.
 */
using UnityEngine;

namespace DalroLin.Chapter4.SingingBowlSanctuary
{
    /// <summary>
    /// RIM-DOME LotusRipple Singing-Bowl Sanctuary.
    /// 85 mm inner radius is the permanent lotus-ripple particle dome.
    /// 35 mm rim-flow slots keep the air flow transparent without hollowing the
    /// working surface. Rim orbit follows a 510.48 mm circumference lap —
    /// sphere orbits the rim as a "playing a singing bowl" circle, not climbing the wall.
    /// </summary>
    public static class SingingBowlConfig
    {
        public const float InnerRadiusMm        = 85f;    // Permanent lotus-ripple dome
        public const float WallThicknessMm      = 6f;
        /// <summary>
        /// Inner radius plus wall: 85 + 6 = 91 mm.
        /// </summary>
        public const float OuterRadiusMm        = 91f;
        public const float BowlDepthMm          = 60f;
        /// <summary>
        /// The stated formula implies a ball radius of 85 − 81.24 − 1 = 2.76 mm.
        /// </summary>
        public const float InnerRimRadiusMm     = 81.24f; // R_inner - (R_ball + 1.0)
        public const float RimCircumferenceMm   = 510.48f;
        public const float ResonantSpeedMmS     = 260f;   // RPM ~30.4
        /// <summary>
        /// Lap time is rim circumference over resonant speed: 510.48 / 260 ≈ 1.963 s.
        /// </summary>
        public const float LapTimeSec           = 1.963f;
        public const float ResonanceTauSec      = 0.45f;  // SEARCH→RESONANCE delay
        public const float RingSpacingMm        = 35f;
        public const float LotusRadiusMm        = 18f;    // Continuous dome-origin lotus
    }
}
