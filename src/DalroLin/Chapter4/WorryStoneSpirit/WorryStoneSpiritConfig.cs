/*
 * Sizes a flat worry stone in metres and sets its wear rate, pressure and speed norms, ash depth
 * and layering. It also names the tide states and stone events.
 */
using UnityEngine;

namespace DalroLin.Chapter4.WorryStoneSpirit
{
    public static class WorryStoneSpiritConfig
    {
        // Final geometry: 35 × 25 × 10 mm semi-axes.
        public const float SemiAxisA = 0.035f; // 35 mm
        public const float SemiAxisB = 0.025f;  // 25 mm
        public const float SemiAxisC = 0.01f;  // 10 mm 3-way

        // Wear constants
        public const float KwRemovalRate      = 0.18f; // per second at P0 and V0
        public const float NominalPressureP0  = 0.4f;  // N
        public const float NominalSpeedV0     = 80f;   // mm/s
        /// <summary>
        /// MaxPressure is 1.375 times NominalPressureP0.
        /// </summary>
        public const float MaxPressure        = 0.55f; // N — Haptic Adapter refuses higher
        /// <summary>
        /// 1.2 mm at 0.2 mm per layer allows six layers.
        /// </summary>
        public const float MaxAshDepthMm      = 1.2f;  // -y mm relative to initial surface
        public const float LayerThicknessMm   = 0.2f;  // 0.2 mm Archimedean sheets in the +y stack
        public const float GeodesicRadiusMm   = 6.5f;  // 13 mm geodesic sphere

        public const float TideDurationSec    = 50f;
    }

    public enum TideState { BOOT, PRESENT, CALIBRATE, TIDE_INTRO, RUB, TIDE_END, RESULTS, GAME_OVER, COMPASS, GRAND_END }

    /// <summary>
    /// None is first, so a default StoneEvent carries no event.
    /// </summary>
    public enum StoneEvent
    {
        None,
        PropRegistered, LayerBroken, PolishAchieved,
        FragmentRevealed, FragmentLost, ConstellationRecorded,
        TideEnded, GameWon, GameOver
    }
}
