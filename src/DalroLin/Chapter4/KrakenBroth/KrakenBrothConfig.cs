/*
 * Fixes the bowl prop's rim, cavity and wall sizes, the belly band heights and the arm timing, and
 * names its four quadrants.
 */
using UnityEngine;

namespace DalroLin.Chapter4.KrakenBroth
{
    public static class KrakenBrothConfig
    {
        public const float RimRadiusMm = 80f;
        public const float CavityDepthMm = 60f;
        public const float WallThicknessMm = 4f;
        public const float InnerSphereRadiusRs = 83.33f;
        public const float FootRingRadiusMm = 36f;
        /// <summary>
        /// The band runs from −49 to −18 mm, a span of 31 mm.
        /// </summary>
        public const float BellyBandZMinMm = -49f;
        public const float BellyBandZMaxMm = -18f;
        public const float ArmTelegraphSec = 0.45f;
        public const float CooldownSec = 1.8f;
        public const float PassiveSurgeRatePerSecLvl3 = 2.2f;
    }

    public enum QuadrantId { QF, QL, QB, QR }
}
