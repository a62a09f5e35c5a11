using UnityEngine;

namespace DalroLin.Chapter4.MicroWokToss
{
    public static class MicroWokConfig
    {
        public const float OuterRadiusMm      = 18f;
        public const float InnerRadiusMm      = 17.2f;
        public const float WallThicknessMm    = 0.8f;
        public const float BowlMassG          = 6f;

        public const float StemLengthMm       = 50f;

        public const float GravityMmS2        = 9810f;

        // Punitive rolling acceleration at steep wok angles.
        public const float RollingAccelTheta160MmS2 = 2395f;
        public const float DetachAccelThresholdMmS2 = 2500f;

        // Dual throttles
        public const float PreheatPowerW      = 34.5f;
        public const float ChargedPowerW      = 18f;
        
        // Heat dynamics constants (d(T)/dt = (P_cooking / C) - (k * T))
        public const float HeatLossCoeff      = 0.12f;    // k
        public const float HeatCapacity       = 1.2f;     // C
        
        public const float MaxTemperatureC    = 240f;

        // Cooking aggregation rate: d(Progress)/dt = j * ((T - 150)^2 / 400)
        public const float CookRateConst      = 22f;      

        // Side-plate retrieval
        public const float PlateMinRollDeg    = 28f;
        public const float PlateMaxDistanceMm = 60f;
    }
}
