/*
 * Builds a 0–100 charge while the hand is almost fully open, scaled by the palm tilt. Bloom is the
 * same charge mapped to 0–1.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ClamPearlGuard
{
    // Manages sun charging progress, bloom, and palm tilt focus tuning.
    public class SunCharger
    {
        private float _charge = 0f;
        private float _bloom = 0f;

        public float Charge => _charge;
        public float Bloom => _bloom;

        // Converts palm tilt degrees to focus bonus.
        public static float ComputeTiltFocus(float palmTiltDegrees)
        {
            float m = ClamPearlGuardConfig.TiltFocusNeutral;
            float mmax = ClamPearlGuardConfig.TiltFocus10Deg;
            float mmin = ClamPearlGuardConfig.TiltFocus30Deg;

            float bonus;
            // The factor is 1.0 at 0 degrees or less, rises to 1.17 at 10 degrees and falls to
            // 0.80 at 30. It keeps falling at that slope until the 0.5 floor, near 46 degrees; 20
            // degrees gives 0.985.
            if (palmTiltDegrees <= 0.0f)
            {
                bonus = m;
            }
            else if (palmTiltDegrees <= 10.0f)
            {
                bonus = Mathf.Lerp(m, mmax, palmTiltDegrees / 10.0f);
            }
            else if (palmTiltDegrees <= 30.0f)
            {
                bonus = Mathf.Lerp(mmax, mmin, (palmTiltDegrees - 10.0f) / 20.0f);
            }
            else
            {
                float mp = (mmin - mmax) / 20.0f;
                bonus = Mathf.Max(0.5f, mmin + mp * (palmTiltDegrees - 30.0f));
            }

            return Mathf.Clamp(bonus, 0.5f, 1.2f);
        }

        public void UpdateCharge(float openness, float palmTiltDegrees, float deltaTime)
        {
            float focusMul = ComputeTiltFocus(palmTiltDegrees);
            // Charging needs openness above 0.9. At a 10-degree tilt the rate is 14.04 per second,
            // which fills from zero in about 7.1 s. Bloom is recomputed even when nothing is
            // added.
            if (openness > 0.9f)
            {
                // Linear charge gain: 12.0% per second (~8.33s for 100%)
                _charge += ClamPearlGuardConfig.SunChargeRatePerSec * focusMul * deltaTime;
                _charge = Mathf.Clamp(_charge, 0f, ClamPearlGuardConfig.ChargeFullUnits);
            }
            _bloom = _charge / ClamPearlGuardConfig.ChargeFullUnits;
        }

        public void Reset()
        {
            _charge = 0f;
            _bloom = 0f;
        }
    }
}
