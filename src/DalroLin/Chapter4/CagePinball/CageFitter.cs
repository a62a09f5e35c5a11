/*
 * Keeps the cage as a center and a radius clamped to 60–110 mm, and decides each frame whether the
 * ball has escaped. A grace period, while it runs, turns an escape into Safe.
 */
using UnityEngine;

namespace DalroLin.Chapter4.CagePinball
{
    // Caged escape area radius estimation, restoration grace periods, and escape detection.
    public class CageFitter
    {
        public float CageRadiusMm { get; private set; } = 80.0f;
        public Vector2 CageCenter { get; private set; } = Vector2.zero;
        public float EscapeTimerSec { get; private set; }
        public float GraceTimerSec { get; private set; }

        public float FitRadius(float rawRadiusMm)
        {
            CageRadiusMm = Mathf.Clamp(rawRadiusMm, CagePinballConfig.CageRadiusMinMm, CagePinballConfig.CageRadiusMaxMm);
            return CageRadiusMm;
        }

        public void SetCage(Vector2 center, float radiusMm)
        {
            CageCenter = center;
            CageRadiusMm = Mathf.Clamp(radiusMm, CagePinballConfig.CageRadiusMinMm, CagePinballConfig.CageRadiusMaxMm);
        }

        public void StartGrace(float durationSec = CagePinballConfig.EscapeGraceDurationSec)
        {
            GraceTimerSec = durationSec;
        }

        public EscapeState EvaluateEscape(Vector2 ballPos2D, float dt)
        {
            // Step grace timer
            if (GraceTimerSec > 0.0f)
            {
                GraceTimerSec = Mathf.Max(0.0f, GraceTimerSec - dt);
            }

            // Measured from the cage center, so it is compared with the radius plus a margin.
            float distToWall = Vector2.Distance(ballPos2D, CageCenter);

            // Escape threshold: distance to wall > R_r + 15mm for 100ms
            if (distToWall > CageRadiusMm + CagePinballConfig.EscapeThresholdMm)
            {
                // With radius 80, the ball must stay past 95 mm for 0.1 s in total. Between 85 and
                // 95 mm the timer neither grows nor resets, and under 85 mm it restarts.
                EscapeTimerSec += dt;
                if (EscapeTimerSec >= CagePinballConfig.EscapeHoldTimeSec)
                {
                    // The escape timer keeps its value after reporting, so each later frame
                    // outside the cage reports Escape once grace has run out.
                    if (GraceTimerSec > 0.0f)
                    {
                        return EscapeState.Safe; // Escape is stopped by grace!
                    }
                    return EscapeState.Escape;
                }
            }
            else if (distToWall < CageRadiusMm + CagePinballConfig.EscapeResetMm)
            {
                EscapeTimerSec = 0.0f; // reset escape timer
            }

            return EscapeState.Safe;
        }
    }
}
