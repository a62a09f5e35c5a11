/*
 * Tracks the ball's mass and derives its radius from it, so every mass change goes through
 * ComputeRadius and the capture check always uses the current size.
 */
using UnityEngine;

namespace DalroLin.Chapter4.KatamariHarvest
{
    /// <summary>
    /// Sticky sphere: mass, radius and capture rule.
    /// </summary>
    public class StickySphere
    {
        public float Mass { get; private set; } = 100f;
        public float RadiusMm { get; private set; } = 22f;

        // Mass never drops below 60
        public void SetMass(float m)
        {
            this.Mass = Mathf.Max(KatamariHarvestConfig.MassFloor, m);
            this.RadiusMm = ComputeRadius(this.Mass);
        }

        // Radius scales with Mass^(1/3)
        public static float ComputeRadius(float mass)
        {
            // Radius grows with the cube root of mass relative to 100: mass 100 gives 22 mm, mass
            // 800 gives 44 mm, and the 60 mm cap is reached near mass 2028.
            return Mathf.Clamp(22f * Mathf.Pow(mass / 100f, 1f / 3f), KatamariHarvestConfig.RadiusMinMm, KatamariHarvestConfig.RadiusCapMm);
        }

        // All captures are valid if entitySize <= 0.85 * ballRadius.
        public bool CanCapture(float entityRadiusMm)
        {
            // At the default 22 mm radius the limit is 18.7 mm, so 9 mm sheep fit but 38 mm barns
            // need a radius of about 44.7 mm.
            return entityRadiusMm <= (0.85f * this.RadiusMm);
        }

        // Mines reduce ball mass by 12%, never below 60.
        public void ApplyMineDamage()
        {
            // Example: mass 100 drops to 88 and the radius to about 21.1 mm.
            this.Mass = Mathf.Max(KatamariHarvestConfig.MassFloor, this.Mass * 0.88f);
            this.RadiusMm = ComputeRadius(this.Mass);
        }
    }
}
