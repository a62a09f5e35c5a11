/*
 * Spends seeds to plant empty cells, and pays seeds and score for harvesting mature ones.
 */
using UnityEngine;
namespace DalroLin.Chapter4.BioSphereTerraformer
{
    public class SeedBank
    {
        public int Seeds { get; private set; } = 10;
        public int Score { get; private set; }

        public bool TryPlant(CellSim cell)
        {
            if (Seeds <= 0 || cell.State != CellState.Empty) return false;
            Seeds--;
            cell.State = CellState.Germinating;
            // Germination lasts 4 s, and SeasonDirector counts the timer down.
            cell.GerminationTimer = BioSphereConfig.GerminationDurationSec;
            cell.Biomass = 0.05f;
            return true;
        }

        public bool TryHarvest(CellSim cell, float now)
        {
            if (cell.State != CellState.Mature || cell.HarvestCooldownTimer > 0f) return false;
            Seeds += 3;
            Score += 120;
            // A harvest returns the tree to Growing at 0.25 biomass and blocks another harvest for
            // 2 s. The tree can then mature and be picked again.
            cell.Biomass = 0.25f;
            cell.State = CellState.Growing;
            cell.HarvestCooldownTimer = BioSphereConfig.HarvestCooldownSec;
            return true;
        }
    }
}
