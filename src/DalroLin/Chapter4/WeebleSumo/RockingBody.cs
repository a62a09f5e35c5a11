/*
 * Integrates the sumo's tilt as a damped spring about upright, takes angular impulses from lunges
 * and imp pushes, and topples once tilt passes 40 deg. A toppled body holds at 45 deg and ignores
 * impulses, and after 3 s it resets to upright at rest.
 */
using UnityEngine;

namespace DalroLin.Chapter4.WeebleSumo
{
    /// <summary>
    /// Simulates 2nd-order asymmetric pendulum dynamics:
    /// Io * theta_ddot + c * theta_dot + M_gravity = M_ext
    /// omega_n = 11.76 rad/s (1.872 Hz), zeta = 0.055, I_o = 6.987e-4 kg*m^2
    /// </summary>
    public class RockingBody
    {
        public const float OmegaN = 11.76f; // rad/s (1.872 Hz)
        public const float Zeta = 0.055f;   // Damping
        public const float InertiaIo = 6.987e-4f; // Moment of inertia (kg*m^2)
        public const float NaturalFrequencyHz = 1.872f;
        public const float PeriodSec = 0.534f;
        
        public float ThetaRad;     // Sloping angle (radians)
        public float ThetaDot;     // Angular velocity (rad/s)
        public float AzimuthRad;   // Slope orientation direction (radians)
        public bool IsToppled { get; private set; }
        public float ReseatTimer { get; private set; }

        public float ThetaDeg => ThetaRad * Mathf.Rad2Deg;

        public RockingBody()
        {
            Reset();
        }

        public void Reset()
        {
            ThetaRad = 0f;
            ThetaDot = 0f;
            AzimuthRad = 0f;
            IsToppled = false;
            ReseatTimer = 0f;
        }

        /// <summary>
        /// Applies angular impulse from bump or Lunge charge.
        /// </summary>
        public void ApplyAngularImpulse(float jTheta)
        {
            if (IsToppled) return;
            // Example: 0.0012 adds about 1.72 rad/s, which swings to roughly 1.72 / 11.76 ≈ 0.146
            // rad, about 8.4 deg, far below the topple limit.
            ThetaDot += jTheta / InertiaIo;
        }

        /// <summary>
        /// Forces a topple, setting the tilt to 45 deg.
        /// </summary>
        public void TriggerTopple()
        {
            IsToppled = true;
            ReseatTimer = 3.0f;
            // Mathf.Sign returns 1 for zero, so a topple forced at exactly zero tilt goes to +45
            // deg.
            ThetaRad = Mathf.Sign(ThetaRad) * 45f * Mathf.Deg2Rad;
            ThetaDot = 0f;
        }

        /// <summary>
        /// Runs a semi-implicit Euler integration step for 2nd-order pendulum dynamics.
        /// </summary>
        public void Step(float dt, float extTorque = 0f)
        {
            if (IsToppled)
            {
                ReseatTimer -= dt;
                if (ReseatTimer <= 0f)
                {
                    Reset();
                }
                return;
            }

            // Spring stiffness K = 138.2976, Damping C = 1.2936
            float springT = -138.2976f * ThetaRad;
            float dampT = -1.2936f * ThetaDot;
            float drive = extTorque / InertiaIo;

            // 138.2976 is OmegaN squared (11.76²) and 1.2936 is 2 x Zeta x OmegaN, so the spring
            // and damping terms match the stated constants.
            float thetaDdot = springT + dampT + drive;

            // Semi-implicit Euler integration
            ThetaDot += thetaDdot * dt;
            // The angle uses the already updated rate, the semi-implicit order, which keeps the
            // oscillation bounded for frame steps well below 2 / 11.76 ≈ 0.17 s.
            ThetaRad += ThetaDot * dt;

            // Evaluate topple threshold at 40 deg
            if (Mathf.Abs(ThetaDeg) > 40f)
            {
                TriggerTopple();
            }
        }
    }
}
