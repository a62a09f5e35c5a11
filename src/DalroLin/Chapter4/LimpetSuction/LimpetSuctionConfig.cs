/*
 * Sets shell size, seal gates, friction levels and timing for a suction shell prop; the inner
 * radius follows from 22 − 1.8 = 20.2 mm.
 */
using UnityEngine;

namespace DalroLin.Chapter4.LimpetSuction
{
    public static class LimpetSuctionConfig
    {
        public const float OuterRadiusMm = 22f;
        public const float WallThicknessMm = 1.8f;
        public const float InnerRadiusMm = 20.2f;
        public const float ShellMassG = 4f;
        public const float MaxSealTiltDeg = 4f;
        public const float MaxSealGapMm = 1.5f;
        /// <summary>
        /// Seal force must reach 6 N but stay under OverpressLimitN 12 N, a window whose top is
        /// twice its bottom.
        /// </summary>
        public const float MinSealForceN = 6f;
        public const float SealDwellSec = 0.25f;
        public const float UnsealedMu = 0.3f;
        public const float SealedMu = 3f; // Calibration gate validates the sealed-contact tangential force (sealed μ = 3.0).
        public const float DislodgeThresholdMm = 18f;
        public const float OverpressLimitN = 12f;
        public const float RegrowthTimeSec = 125f;
    }
}
