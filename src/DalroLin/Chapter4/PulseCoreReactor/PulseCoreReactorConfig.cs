/*
 * Sets pinch aperture, shield radius range and ramp, bomb density and heat timing for a reactor
 * game, and names the threat types.
 */
using UnityEngine;

namespace DalroLin.Chapter4.PulseCoreReactor
{
    public static class PulseCoreReactorConfig
    {
        /// <summary>Undeformed pinch aperture: 64 mm. Pass-through frill = 80/2 = 40 mm.</summary>
        public const float UndeformedApertureMm = 64f;
        public const float MaxPenetrationMm     = 6f;
        public const float ShieldMinRadiusMm    = 40f; // 80/2 pass-through frill
        public const float ShieldMaxRadiusMm    = 160f; // 144 inward + 8 marble + 8 margin
        /// <summary>
        /// Ramping across the full 40–160 mm shield range at 600 mm/s takes 120 / 600 = 0.2 s.
        /// </summary>
        public const float ShieldRampSpeedMmS   = 600f;
        public const float BombDensityThreshold = 0.7f;
        public const float OverheatLockoutSec   = 2f;
        public const float VentCooldownSec      = 20f;
        public const float VentHeatReduction    = 35f;
    }

    public enum ThreatType { Beam, Bomb }
}
