/*
 * Converts press penetration into a capped force and, between StartPress and Release, integrates
 * that force over time into a charge capped at 0.30 N s. ComputeForce must run each frame before
 * AccumulateCharge, which reuses the last ForceN.
 */
using UnityEngine;

namespace DalroLin.Chapter4.WeebleSumo
{
    /// <summary>
    /// Models the press contact force on the Sumo dome.
    /// F = clamp(K * X, 0..3.0 N), where X is penetration depth (up to 16 mm).
    /// </summary>
    public class PressModel
    {
        public const float Kf = 250f; // 250 N/m stiffness
        public const float MaxForce = 3.0f;
        public const float MaxCharge = 0.30f;

        public float PenetrationM { get; private set; }
        public float ForceN { get; private set; }
        public float AccumulatedCharge { get; private set; }
        public float AimAzimuthDeg { get; private set; }
        public bool IsCharging { get; private set; }

        /// <summary>
        /// Computes force based on physical collider overlapping.
        /// </summary>
        public float ComputeForce(float penetrationMm)
        {
            float xMeter = Mathf.Clamp(penetrationMm * 0.001f, 0f, 0.016f);
            PenetrationM = xMeter;
            // The 3 N cap is reached at 12 mm, so pressing from 12 to 16 mm adds nothing.
            ForceN = Mathf.Min(Kf * xMeter, MaxForce);
            return ForceN;
        }

        public void StartPress(float azimuthDeg)
        {
            IsCharging = true;
            AimAzimuthDeg = azimuthDeg;
            AccumulatedCharge = 0f;
        }

        public void AccumulateCharge(float dt)
        {
            if (!IsCharging) return;
            // At the full 3 N the charge caps in 0.1 s; at 1 N, which is 4 mm, it takes 0.3 s.
            AccumulatedCharge = Mathf.Min(MaxCharge, AccumulatedCharge + ForceN * dt);
        }

        public float Release()
        {
            IsCharging = false;
            float release = AccumulatedCharge;
            AccumulatedCharge = 0f;
            // A second Release without a new StartPress returns 0.
            return release;
        }
    }
}
