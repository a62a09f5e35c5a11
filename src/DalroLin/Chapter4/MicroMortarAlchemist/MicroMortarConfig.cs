/*
 * Sets cap size, pour tilt and dose limits for a small mortar prop.
 */
namespace DalroLin.Chapter4.MicroMortarAlchemist
{
    public static class MicroMortarConfig
    {
        public const float OuterRadiusMm      = 15f;
        public const float InnerRadiusMm      = 14.5f;
        public const float WallThicknessMm    = 0.5f;
        public const float CapMassG           = 2f;
        public const float PestleRadiusMm     = 5f;

        public const float MinPourTiltDeg     = 35f;            // raised from 28°
        public const float PourFlowMultiplier = 0.9f;           // continuous pour flow

        /// <summary>
        /// A 10 g target with 1.5 g tolerance accepts 8.5–11.5 g, and SpoilDoseG 13 sits 1.5 g
        /// above the top of that window.
        /// </summary>
        public const float TargetDoseG        = 10f;
        public const float DoseToleranceG     = 1.5f;           // a 3.0 g window
        public const float SpoilDoseG         = 13f;
    }
}
