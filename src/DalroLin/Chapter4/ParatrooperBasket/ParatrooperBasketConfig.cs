/*
 * Sets basket cap and net sizes and the catch tilt, speed and timing limits for a drop-catch game.
 * The speeds are negative because they are downward z velocities, matching v_z = −h/t.
 */
namespace DalroLin.Chapter4.ParatrooperBasket
{
    /// <summary>
    /// Chapter 4 · Game #16: Paratrooper Catch
    ///
    /// Kinematics (SI, milli-prefixed):
    ///   r_outer = 15 mm, r_inner = 14.5 mm, thickness = 0.5 mm,
    ///   net radius = 13 mm (transparent mesh chamber),
    ///   mass = 2g, v_z = -h/t, v_impact = -sqrt(2gh) [mm/s], drop timer = 300 s.
    /// </summary>
    public static class ParatrooperBasketConfig
    {
        public const float OuterRadiusMm      = 15f;
        public const float WallThicknessMm    = 0.5f;
        public const float InnerRadiusMm      = 14.5f;
        public const float NetRadiusMm        = 13f;
        public const float CapMassG           = 2f;

        public const float MaxCatchTiltDeg    = 20f;
        /// <summary>
        /// Accepted catch speeds run from −260 to −120 mm/s, and SoftCatchThresholdMmS −160 sits
        /// inside that range; for example, −140 lies in range and above −160.
        /// </summary>
        public const float MinCatchSpeedMmS   = -260f; // Too fast = crack/miss
        public const float MaxCatchSpeedMmS   = -120f; // Too slow = no state register
        public const float SoftCatchThresholdMmS = -160f;

        public const float NetRestitution     = 0.45f; // Net absorbs impact
        public const float GroundMissZMm      = 40f;   // ZOffset below which = MISS LAND
        public const float DropTimerSec       = 300f;  // 5 minutes
    }
}
