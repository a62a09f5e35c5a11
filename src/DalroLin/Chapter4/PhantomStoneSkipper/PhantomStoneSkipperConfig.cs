/*
 * Sizes a flat skipping stone in metres, sets its pinch grip and release gates, and names the tap
 * ratings.
 */
using UnityEngine;

namespace DalroLin.Chapter4.PhantomStoneSkipper
{
    public static class PhantomStoneSkipperConfig
    {
        /// <summary>Oblate spheroid semi-axes (airfoil mass center): A=45mm, B=30mm, C=10mm.</summary>
        public const float SemiAxisA = 0.045f; // 45 mm
        public const float SemiAxisB = 0.030f; // 30 mm
        public const float SemiAxisC = 0.010f; // 10 mm

        /// <summary>Valid grip arm lengths relative to center of mass [mm].</summary>
        public const float MinPinchArmMm    = 11f;
        /// <summary>
        /// Grip arms must fall within 11–15 mm; ReleaseSeparationMm 18 sits 3 mm past the top of
        /// that window.
        /// </summary>
        public const float MaxPinchArmMm    = 15f;

        /// <summary>Release separation threshold [mm].</summary>
        public const float ReleaseSeparationMm = 18f;

        /// <summary>Physical hop interval (0.42 s dwell + eject).</summary>
        public const float HopDurationSec   = 0.42f;
    }

    /// <summary>
    /// Perfect is first, so it is the default rating.
    /// </summary>
    public enum TapRating { Perfect, Good, Miss }
}
