/*
 * Turns thumb penetration into a capped contact force. It keeps a hardness value that rises under
 * heavy or fast contact and relaxes otherwise. It also holds a stroke-based S-factor that reverts
 * to 1 when its timer runs out.
 */
using UnityEngine;

namespace DalroLin.Chapter4.WorryStoneSpirit
{
    /// <summary>
    /// Models thumb kinematics: linear contact force, 
    /// pressure/speed-dependent hardness modeling, and directional S-factor timers.
    /// </summary>
    public class ThumbKinematics
    {
        public const float Kf = 60f; // 60 N/m penetration coefficient
        public const float MaxPressure = 0.55f;

        public float PressureN { get; private set; }
        public float HardnessH { get; private set; } = 1.0f;
        public float SFactor { get; private set; } = 1.0f;
        public float SExpirationTimer { get; private set; }

        /// <summary>
        /// Computes contact force F = K * X from the clamped penetration depth.
        /// </summary>
        public float ComputePressure(float penetrationMm)
        {
            // The 1.3 mm floor means even no contact yields 60 x 0.0013 = 0.078 N; 5 mm gives 0.3
            // N, and the 0.55 N cap only bites above about 9.17 mm.
            float xMeter = Mathf.Clamp(penetrationMm * 0.001f, 1.3e-3f, 9.2e-3f);
            PressureN = Mathf.Min(Kf * xMeter, MaxPressure);
            return PressureN;
        }

        /// <summary>
        /// Classifies gesture stroke types and assigns window durations and S-factors.
        /// </summary>
        public void ClassifyStroke(bool isOval, bool isLinearScrub, float durationSec)
        {
            // An oval stroke outside 0.8 to 2.5 s falls through to the scrub test, and a stroke
            // matching neither leaves the S-factor and its timer unchanged.
            if (isOval && durationSec >= 0.8f && durationSec <= 2.5f)
            {
                SFactor = 1.25f;
                SExpirationTimer = 2.0f;
            }
            else if (isLinearScrub)
            {
                SFactor = 0.85f;
                SExpirationTimer = 1.0f;
            }
        }

        /// <summary>
        /// Updates surface hardness and erodes S-factor timeout.
        /// </summary>
        public void Step(float dt, float speedMmS)
        {
            // Hardness proxy: contact pressure > 0.5N or velocity > 200mm/s rises to 2.0
            if (PressureN > 0.5f || speedMmS > 200f)
            {
                // Starting from 1.0, hardness reaches 2.0 after 4 s of hard contact and takes 10 s
                // to relax back.
                HardnessH = Mathf.Min(2.0f, HardnessH + 0.25f * dt);
            }
            else
            {
                HardnessH = Mathf.Max(1.0f, HardnessH - 0.1f * dt);
            }

            // Update S-factor timetables
            if (SExpirationTimer > 0f)
            {
                SExpirationTimer -= dt;
                if (SExpirationTimer <= 0f)
                {
                    SFactor = 1.0f;
                }
            }
        }
    }
}
