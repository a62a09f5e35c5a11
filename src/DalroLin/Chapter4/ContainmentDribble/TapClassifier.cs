/*
 * Judges contact with the foam ball: whether a press counts as a tap, whether two taps merge, and
 * which lane a longitude selects.
 */
using System.Linq;
using UnityEngine;
namespace DalroLin.Chapter4.ContainmentDribble
{
    public class TapClassifier
    {
        public bool ClassifyTap(float durationSec, float peakPenetrationMm, out bool isValid)
        {
            // A tap must last at most 0.16 s and press at least 3 mm deep. The result is both
            // returned and written to isValid.
            isValid = durationSec <= ContainmentDribbleConfig.MaxTapContactDurationSec && peakPenetrationMm >= ContainmentDribbleConfig.MinTapPeakPenetrationMm;
            return isValid;
        }

        public static float FuseTaps(float speed1, float speed2, float timeDeltaSec, out bool wasFused)
        {
            if (timeDeltaSec <= ContainmentDribbleConfig.DoubleTapFusionWindowSec)
            {
                wasFused = true;
                // Taps within 0.05 s merge into one stronger tap, so 1.0 and 1.5 m/s become 1.68.
                // Otherwise only the later speed counts.
                return Mathf.Max(speed1, speed2) * 1.12f;
            }
            wasFused = false;
            return speed2;
        }

        public static Lane SectorFromLongitude(float longitudeDeg)
        {
            // Longitude is wrapped first, so -90 becomes 270 and selects Right. Center covers 300
            // through 60 across zero.
            float lon = Mathf.Repeat(longitudeDeg, 360f);
            if (lon >= 60f && lon < 180f) return Lane.Left;
            if (lon >= 180f && lon < 300f) return Lane.Right;
            return Lane.Center;
        }
    }
}
