using UnityEngine;

namespace DalroLin.Chapter4.OcularTurret
{
    /// <summary>
    /// Geometry constants.
    /// All distances are in millimeters. Marbles are 8 mm radius spheres.
    /// </summary>
    public static class OcularTurretConfig
    {
        /// <summary>Marble physical radius: 8 mm.</summary>
        public const float MarbleRadiusMm         = 8f;

        /// <summary>Marble surface circumference (2πR) = 50.26548 mm.</summary>
        public const float MarbleCircumferenceMm  = 50.26548f;

        /// <summary>Chi quanta mapping ratio: 7.161973 deg per mm of marble travel.</summary>
        public const float DegPerMmTravel         = 7.161973f;

        /// <summary>
        /// Slip detection speed threshold: 300 mm/s.
        /// </summary>
        public const float SlipClampSpeedMmS      = 300f;

        /// <summary>
        /// TSG heater accumulation rate at normalized Sketch Ink Intensity = 1.0.
        /// T accumulates at 30 °C/s → crosses 100 °C threshold in 3.3 seconds.
        /// </summary>
        public const float HeatAccumulationRate   = 30f;

        /// <summary>TSG cooling rate. Thermal Runaway bypasses cooling entirely.</summary>
        public const float HeatDissipationRate    = 50f;

        /// <summary>Heat removed when CATCH-AND-HOLD cut fires (Blink Thermal Reset).</summary>
        public const float BlinkHeatReduction     = 20f;

        /// <summary>
        /// BLINK gesture cut duration: 0.3 s — the physical "optical cut" when the gimbal releases.
        /// </summary>
        public const float BlinkCutDurationSec    = 0.3f;

        /// <summary>
        /// Cooldown after a PARTICLE_BURST shot.
        /// </summary>
        public const float BurstCooldownSec       = 8f;

        /// <summary>Particle Cryo petrification amount on BURST trigger.</summary>
        public const float BurstPetrifyAmount     = 0.5f;

        /// <summary>Particle budget.</summary>
        public const int MaxParticleBudget        = 400;
    }
}
