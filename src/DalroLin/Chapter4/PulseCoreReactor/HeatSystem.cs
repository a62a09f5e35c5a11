/*
 * Integrates core heat on a 0..100 scale from grip pressure each step. It also supports a vent
 * that removes a fixed amount of heat and then locks itself out for a cooldown. The cooldown only
 * counts down inside Step, so venting becomes possible again only while Step keeps being called.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace DalroLin.Chapter4.PulseCoreReactor
{
    /// <summary>
    /// HeatSystem maintains reactor core heat (0..100) with overdrive excursions and venting behavior.
    /// </summary>
    public class HeatSystem
    {
        public float Heat { get; private set; } = 0f;
        public bool IsOverheated => Heat >= 99.5f;
        public float VentCooldownTimer { get; private set; } = 0f;

        /// <summary>
        /// Adds heat generation by a raw amount in percentage points.
        /// </summary>
        public void AddHeat(float amount)
        {
            Heat = Mathf.Clamp(Heat + amount, 0f, 100f);
        }

        /// <summary>
        /// Steps heat model based on grip pressure p (0..1) and elapsed time dt (seconds).
        /// </summary>
        public void Step(float p, float dt)
        {
            if (VentCooldownTimer > 0f)
            {
                VentCooldownTimer = Mathf.Max(0f, VentCooldownTimer - dt);
            }

            float heatRate;
            // Rates are per second. At p 0.9 the overdrive rate is 5 + 32 × 0.5^1.5 ≈ 16.3,
            // reaching 37 at p 1. At p 0 the cooling rate is −22, easing to −10 just under 0.55,
            // where the rate jumps to +5.
            if (p >= 0.80f)
            {
                // Overdrive zone: heat grows nonlinearly
                heatRate = 5.0f + 32.0f * Mathf.Pow((p - 0.80f) / 0.20f, 1.5f);
            }
            else if (p < 0.55f)
            {
                // Cooling allowance
                heatRate = -(10.0f + 12.0f * (0.55f - p) / 0.55f);
            }
            else
            {
                // Stable generation zone
                heatRate = 5.0f;
            }

            Heat = Mathf.Clamp(Heat + heatRate * dt, 0f, 100f);
        }

        /// <summary>
        /// Tries to vent core heat. Cools by 35 points and engages 20-second cooldown. Cooldown must expire or return false.
        /// </summary>
        public bool TryVent()
        {
            if (VentCooldownTimer > 0f) return false;

            // Heat 50 vents to 15, and anything below 35 bottoms out at 0. The cooldown is armed
            // either way.
            Heat = Mathf.Max(0f, Heat - PulseCoreReactorConfig.VentHeatReduction);
            VentCooldownTimer = PulseCoreReactorConfig.VentCooldownSec;
            return true;
        }

        /// <summary>
        /// Helper for editmode or deterministic tests to set heat directly.
        /// </summary>
        public void ForceHeat(float h)
        {
            Heat = Mathf.Clamp(h, 0f, 100f);
        }
    }
}
