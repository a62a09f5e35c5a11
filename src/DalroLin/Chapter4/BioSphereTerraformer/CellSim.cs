/*
 * Holds the state of one globe cell: the tree's stage and biomass, plus its weed level.
 * SeasonDirector calls StepGrowth for growing cells and StepWeed for every cell each tick.
 */
using System.Linq;
using UnityEngine;
namespace DalroLin.Chapter4.BioSphereTerraformer
{
    public class CellSim
    {
        public int Id;
        public float LatitudeDeg;
        public float LongitudeDeg;
        public CellState State;
        public float Biomass;
        public float Weed;
        public float GerminationTimer;
        public float HarvestCooldownTimer;

        public void StepGrowth(float G, float spinDegS, float dt)
        {
            // Spin scales growth, with 120 degrees/s counting as 1 and a cap of 1.5.
            float s = Mathf.Clamp(Mathf.Abs(spinDegS) / 120f, 0f, 1.5f);
            if (State == CellState.Growing && Biomass < BioSphereConfig.MatureBiomassThreshold)
            {
                // At G of 1, full spin and no weed, biomass rises 0.07 per second, reaching
                // maturity at 0.9 about 12 s after planting at 0.05. Below G of 0.55 biomass
                // slowly shrinks.
                if (G >= BioSphereConfig.GrowthProductThreshold)
                    Biomass += 0.14f * (G - 0.5f) * s * (1f - Weed) * dt;
                else
                    Biomass = Mathf.Max(0f, Biomass - 0.01f * s * dt);

                if (Biomass >= BioSphereConfig.MatureBiomassThreshold)
                    State = CellState.Mature;
            }
        }

        public void StepWeed(float fSun, float dt)
        {
            if (State != CellState.Mature)
            {
                // Weed grows in cells with under 0.3 sun, by up to 0.06 per second in full
                // darkness, and recedes above that. Mature cells keep their weed unchanged.
                if (fSun < 0.3f)
                    Weed += 0.06f * ((0.3f - fSun) / 0.3f) * dt;
                else
                    Weed -= 0.12f * Mathf.Max(0f, fSun - 0.3f) / 0.7f * dt;

                Weed = Mathf.Clamp01(Weed);
            }
        }
    }
}
