/*
 * Turns a released press charge into a tilt kick on the RockingBody and a sliding launch of the
 * sumo opposite the press direction. Each step then slows the slide with Coulomb friction while
 * accumulating position and slide distance. VBelly combines slide speed with tilt rate for the
 * belly collision.
 */
using UnityEngine;

namespace DalroLin.Chapter4.WeebleSumo
{
    /// <summary>
    /// Solves physical restitution, angular impulse, and belly sliding friction decay.
    /// </summary>
    public class LungeSolver
    {
        public const float FrictionMu = 0.38f;
        public const float Mass = 0.15f; // Sumo body mass (kg)
        public const float Gravity = 9.81f;
        public const float HBelly = 0.008f; // 8mm capsule radius offset

        public Vector3 SlideVelocity;
        public Vector3 Position;
        public float TotalSlideDistanceMm;

        /// <summary>
        /// Converts tangential orientation velocity to linear sliding velocity:
        /// V_belly = V_slide + h_belly * |theta_dot|
        /// </summary>
        public float VBelly(float thetaDot)
        {
            // Example: 0.3 m/s of sliding with a 5 rad/s tilt rate gives 0.3 + 0.008 x 5 = 0.34
            // m/s.
            return SlideVelocity.magnitude + HBelly * Mathf.Abs(thetaDot);
        }

        /// <summary>
        /// Applies linear impulse &amp; angular impulse boost from the released press charge.
        /// </summary>
        public void ApplyLungeImpulse(float chargeJ, float phiDeg, float lambdaDeg, RockingBody body)
        {
            float lambdaRad = lambdaDeg * Mathf.Deg2Rad;
            
            // Angular boost: Delta theta_dot = 0.0101 * charge / Io
            body.ApplyAngularImpulse(0.0101f * chargeJ);

            // Linear boost: Lunge sliding boost
            float maxBoost = (chargeJ * 0.25417f) / Mass;
            // Azimuth is measured from +X toward +Z in the horizontal plane.
            float dirRad = lambdaRad + Mathf.PI; // Opposite to the press azimuth
            Vector3 dir = new Vector3(Mathf.Cos(dirRad), 0f, Mathf.Sin(dirRad)).normalized;
            
            // A full 0.30 charge gives 0.30 x 0.25417 / 0.15 ≈ 0.508 m/s, plus a 0.00303 impulse
            // that the body turns into about 4.34 rad/s.
            SlideVelocity = dir * maxBoost;
            TotalSlideDistanceMm = 0f;
        }

        public void Step(float dt)
        {
            float speed = SlideVelocity.magnitude;
            if (speed > 0.001f)
            {
                float g = Gravity * FrictionMu; // 3.7278 m/s^2
                float newSpeed = Mathf.Max(0f, speed - g * dt);
                
                // Using the mean of old and new speed follows the constant deceleration; a 0.508
                // m/s launch stops after about 0.136 s and roughly 34.7 mm.
                Vector3 displacement = SlideVelocity.normalized * ((speed + newSpeed) * 0.5f * dt);
                Position += displacement;
                TotalSlideDistanceMm += displacement.magnitude * 1000f;
                SlideVelocity = SlideVelocity.normalized * newSpeed;
            }
            else
            {
                SlideVelocity = Vector3.zero;
            }
        }
    }
}
