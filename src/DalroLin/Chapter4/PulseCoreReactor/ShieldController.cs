/*
 * Moves the shield radius toward a pressure-driven target at a capped speed and thins the shield's
 * density as pressure rises. Lockout forces the minimum radius and full density.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace DalroLin.Chapter4.PulseCoreReactor
{
    /// <summary>
    /// ShieldController tracks absorption bubble radius and volumetric density gain.
    /// Radius range: 40 mm -> 160 mm with grip pressure. Immediate pop snap-back to 40 mm on lockout.
    /// </summary>
    public class ShieldController
    {
        public float RadiusMm { get; private set; } = PulseCoreReactorConfig.ShieldMinRadiusMm;
        public float Density { get; private set; } = 1.0f;
        public bool IsLockedOut { get; private set; } = false;

        public void SetLockout(bool lockout)
        {
            IsLockedOut = lockout;
            if (lockout)
            {
                RadiusMm = PulseCoreReactorConfig.ShieldMinRadiusMm; // Immediate pop venting
            }
        }

        /// <summary>
        /// Updates shield radius and density based on grip pressure.
        /// </summary>
        public void UpdateShield(float p, float dt)
        {
            if (IsLockedOut)
            {
                RadiusMm = PulseCoreReactorConfig.ShieldMinRadiusMm;
                Density = 1.0f;
                return;
            }

            float targetRadius = PulseCoreReactorConfig.ShieldMinRadiusMm + 120f * p;
            // The speed cap is 600 mm/s. At dt 1/60 the radius moves at most 10 mm per frame, so
            // going from 40 to 160 takes 0.2 s. A pressure of 0.5 targets 100 mm.
            float maxSpeedMm = PulseCoreReactorConfig.ShieldRampSpeedMmS * dt;
            RadiusMm = Mathf.MoveTowards(RadiusMm, targetRadius, maxSpeedMm);

            // Density follows pressure at once, with no easing: p 0.5 gives 0.7 and p 1 gives 0.4.
            Density = 1.0f - 0.6f * p;
        }
    }
}
