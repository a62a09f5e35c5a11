/*
 * Converts a tap into a launch. Timing error sets a rhythm multiplier, tap speed times that
 * multiplier sets launch speed, and launch speed sets apex height.
 */
using System.Linq;
using UnityEngine;
namespace DalroLin.Chapter4.ContainmentDribble
{
    public class SpringModel
    {
        public static float ComputeRhythmMultiplier(float timingErrorSec)
        {
            float abs = Mathf.Abs(timingErrorSec);
            if (abs <= ContainmentDribbleConfig.RhythmWindowSec)
            {
                float x = abs / ContainmentDribbleConfig.RhythmWindowSec;
                // The multiplier falls off with the square of the error: 1.25 on the beat, 1.025
                // at 0.09 s, and 0.35 at 0.18 s. Beyond that it is 0.30.
                return 1.25f - 0.9f * (x * x);
            }
            return 0.30f;
        }

        public static float ComputeLaunchSpeed(float tapSpeedMS, float rhythmMult)
        {
            return Mathf.Min(ContainmentDribbleConfig.MaxLaunchSpeedMS, 1.061f * tapSpeedMS * rhythmMult);
        }

        public static float ComputeCompressionMm(float tapSpeedMS)
        {
            return Mathf.Min(18f, tapSpeedMS * 6.125f);
        }

        public static float ComputeApexMm(float launchSpeedMS)
        {
            // Apex is v²/(2g) with g = 9.81, scaled to mm. The 3.30 m/s cap reaches about 555 mm.
            return (launchSpeedMS * launchSpeedMS) / 19.62f * 1000f;
        }
    }
}
