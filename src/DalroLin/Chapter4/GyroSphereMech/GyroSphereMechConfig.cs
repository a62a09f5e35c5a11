/*
 * Holds fixed tuning for a sphere driven inside a dome, covering drive, laser and bug contact,
 * plus the feedback events the game raises. Every value is a compile-time constant, so all readers
 * share the same numbers and a change needs a rebuild. At full range, the 3.9° half-angle widens
 * the laser corridor to about 170 × tan 3.9° ≈ 11.6 mm either side of the beam axis.
 */
using UnityEngine;

namespace DalroLin.Chapter4.GyroSphereMech
{
    public static class GyroSphereMechConfig
    {
        // ── Geometry ──────────────────────────────────────────
        /// <summary>Fixed sphere ball radius, 38 mm (down from 42 mm).</summary>
        public const float BallRadiusMm = 38f;

        /// <summary>Transparent dome inner radius, 500 mm (down from 600 mm).</summary>
        public const float DomeRadiusMm = 500f;

        // ── Drive ─────────────────────────────────────────────
        /// <summary>Forward/backward translation speed cap at max squeeze.</summary>
        public const float MaxDriveSpeedMmS = 220f;
        /// <summary>
        /// Squeeze depth counted as maximum squeeze, so 22 mm of squeeze pairs with the 220 mm/s
        /// drive cap.
        /// </summary>
        public const float ThrottleMaxSqueezeMm = 22f;

        // ── Laser ─────────────────────────────────────────────
        /// <summary>Max laser range within dome, 170 mm.</summary>
        public const float MaxLaserRangeMm = 170f;
        /// <summary>Laser corridor half-angle: 3.9°.</summary>
        public const float LaserCorridorHalfAngleDeg = 3.9f;
        /// <summary>Minimum delay between intervening laser shots.</summary>
        public const float LaserCooldownSec = 0.28f;

        // ── Bug ───────────────────────────────────────────────
        /// <summary>Sphere vs bug contact distance tested by center-to-path distance (rebalanced from +17.5mm to 36mm).</summary>
        public const float BugContactDistanceMm = 36f;

        /// <summary>
        /// Armor ceiling as a whole number; unlike the neighbouring values it carries no unit.
        /// </summary>
        public const int MaxArmor = 6;
        public const float MaxYawAngleDeg = 150f;
    }

    /// <summary>
    /// CupValid is the first member, so it is also this enum's default value and an unset
    /// FeedbackEvent reads as CupValid.
    /// </summary>
    public enum FeedbackEvent
    {
        CupValid,
        YawTurn,
        Drive,
        Squeeze,
        ChinTap,
        LaserFire,
        BugHit,
        MultiKill,
        BugContact,
        Armor2,
        WaveClear,
        ClutchRegrip,
        Rim,
        Win,
        Fail
    }
}
