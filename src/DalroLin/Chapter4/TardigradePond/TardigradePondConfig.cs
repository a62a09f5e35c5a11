/*
 * Sets bowl size, wave and damping timing, a save radius and creature, mine and droplet values for
 * a micro-pond game.
 */
using UnityEngine;

namespace DalroLin.Chapter4.TardigradePond
{
    /// <summary>
    /// Tardigrade Micro-Pond.
    /// 28 mm outer bowl diameter / 26 mm inner colony diameter — one complete micro-ecosystem.
    /// </summary>
    public static class TardigradePondConfig
    {
        /// <summary>Outer bowl radius: 14 mm.
        /// Inner colony radius: 13 mm.</summary>
        public const float OuterRadiusMm  = 14f;
        /// <summary>
        /// C# const fields may reference a const declared later, so this resolves to 14 − 1 = 13
        /// mm.
        /// </summary>
        public const float InnerRadiusMm  = OuterRadiusMm - WallThicknessMm;
        public const float WallThicknessMm = 1.0f;

        /// <summary>Wave tracking parameters for medical microscope.</summary>
        public const float WaveSpeedMmS       = 90f;
        /// <summary>
        /// At 90 mm/s, 0.139 s covers about 12.5 mm, close to the 13 mm inner radius.
        /// </summary>
        public const float WaveTransitTimeSec = 0.139f;
        /// <summary>
        /// A first-order tracker reaches about 63% of a step after one τ and about 95% after three,
        /// here 0.71 s and 2.13 s.
        /// </summary>
        public const float DampingTauSec      = 0.71f;  // first-order A-delta tracker time constant

        /// <summary>Algae save radius: 4.2 mm.</summary>
        public const float AlgaeSaveRadiusMm = 4.2f;
        public const float MaxCreatureSpeedMmS  = 26f;
        public const float MineMobilityFactor = 0.35f;
        public const float DropletTimeSec = 42f;
    }
}
