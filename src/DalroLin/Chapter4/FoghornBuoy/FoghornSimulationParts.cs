/*
 * Provides three buoy pieces that share no state. SharkAgent closes in on the centre faster the
 * more the buoy tilts. SwellEvent yields a torque after a quiet telegraph, and RockPendulum
 * integrates tilt under such a torque and times how long the tilt stays past 28°.
 */
using UnityEngine;

namespace DalroLin.Chapter4.FoghornBuoy
{
    /// <summary>
    /// Shark closing in on the buoy centered at (0,0), with repel and stun cycles.
    /// </summary>
    public class SharkAgent
    {
        public float RadiusMm = 260f; // Starting radius (R0 = 260 mm)
        public float StunTimerSec = 0f;

        public bool Step(float dt, float tiltDeg)
        {
            if (StunTimerSec > 0f)
            {
                StunTimerSec = Mathf.Max(0f, StunTimerSec - dt);
                return false; // Stunned, don't close distance
            }

            // A level buoy closes at 12 mm/s, so going from 260 to 40 mm takes about 18 s; 20° of
            // tilt raises the speed to 28 mm/s.
            float closureSpeed = 12.0f + 0.8f * Mathf.Abs(tiltDeg); // mm/s
            RadiusMm -= closureSpeed * dt;

            // Returns true on every unstunned step below 40 mm, while a stunned step returns false
            // whatever the radius.
            return RadiusMm < FoghornBuoyConfig.SharkDangerRadiusMm;
        }

        public void Repel(float repelDistMm)
        {
            RadiusMm += repelDistMm;
            // Each repel restarts the full 2 s stun rather than adding to it.
            StunTimerSec = 2.0f; // Brief 2 sec stun freeze after being repelled
        }
    }

    /// <summary>
    /// Low-frequency rolling torque wave parameters with a telegraphing window.
    /// </summary>
    public class SwellEvent
    {
        public float DirectionRad = 0f;
        public float AmplitudeNm = 0.11f;
        public float PeriodSec = 4.0f;
        public float TelegraphSec = 1.2f;
        public float ElapsedSec = 0f;

        public float GetCurrentTorque()
        {
            // ElapsedSec is never advanced here. The torque peaks at AmplitudeNm a quarter period
            // after the telegraph ends and returns to 0 at half a period.
            if (ElapsedSec < TelegraphSec)
            {
                return 0f; // Grey wash telegraph state
            }

            return AmplitudeNm * Mathf.Sin(2f * Mathf.PI * (ElapsedSec - TelegraphSec) / PeriodSec);
        }
    }

    /// <summary>
    /// Rocking pendulum physics for the buoy tilt.
    /// Uses damping zeta = 0.18 and natural frequency 3.4557521 rad/s.
    /// </summary>
    public class RockPendulum
    {
        public float ThetaRad = 0f;
        public float ThetaDotRadS = 0f;
        public float CapsizeTimerSec = 0f;

        public float ThetaDeg => ThetaRad * Mathf.Rad2Deg;

        public void Step(float dt, float torqueNm)
        {
            float omega_n = 3.4557521f;
            float zeta = 0.18f;

            float accelGravity = -omega_n * omega_n * Mathf.Sin(ThetaRad);
            float accelDamping = -2.0f * zeta * omega_n * ThetaDotRadS;
            float accelForce = torqueNm / FoghornBuoyConfig.EffectiveInertia;

            float totalAccel = accelGravity + accelDamping + accelForce;
            // Velocity is updated first and the new value moves the angle (semi-implicit Euler); a
            // 0.11 torque alone gives 0.11 / 0.0021 ≈ 52 rad/s².
            ThetaDotRadS += totalAccel * dt;
            ThetaRad += ThetaDotRadS * dt;

            float maxTheta = FoghornBuoyConfig.MaxTiltCapDeg * Mathf.Deg2Rad;
            // Clamping the angle at ±35° leaves the velocity untouched.
            ThetaRad = Mathf.Clamp(ThetaRad, -maxTheta, maxTheta);

            // The capsize timer only counts unbroken time past 28° and resets on any step back
            // inside.
            if (Mathf.Abs(ThetaDeg) > FoghornBuoyConfig.CapsizeTiltDeg)
            {
                CapsizeTimerSec += dt;
            }
            else
            {
                CapsizeTimerSec = 0f;
            }
        }
    }
}
