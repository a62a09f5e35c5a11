/*
 * Names the port results and feedback events, and sets ball size, lap lengths and the dive and hit
 * limits for a globe trench game.
 */
namespace DalroLin.Chapter4.TrenchRunGlobe
{
    public enum PortResult
    {
        /// <summary>
        /// None is first and so the default.
        /// </summary>
        None, Dive, Overshoot
    }

    public enum FeedbackEvent
    {
        ReadHeadContact,
        SpinUp,
        ForwardScroll,
        Steer,
        TowerCharge,
        BoltFire,
        BoltHit,
        NearMiss,
        WallScrape,
        OffTrench,
        PortArmed,
        PortAligned,
        Dive,
        Overshoot,
        SectorClear
    }

    public static class TrenchRunGlobeConfig
    {
        public const float BallRadiusMm       = 33.5f;
        public const float LapLengthMm        = 210.487f;  // 2π × 33.5
        public const float TwoLapsLengthMm    = 420.974f;  // 2 × 210.487

        public const float TelegraphTimeSec     = 0.55f;
        public const float MaxHitCrossTrackMm   = 3.2f;
        
        /// <summary>
        /// Dive speed must fall within 40–170 mm/s; decaying at 30 mm/s² from 170, speed reaches 40
        /// after 130 / 30 ≈ 4.3 s.
        /// </summary>
        public const float MaxDiveSpeedMmS      = 170f;
        public const float MinDiveSpeedMmS      = 40f;
        public const float MaxDiveCrossTrackMm  = 1.9f;
        public const float AirspeedDecayRate    = 30f; // mm/s²
    }
}
