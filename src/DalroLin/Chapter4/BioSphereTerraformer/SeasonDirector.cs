/*
 * Runs the 90 s season over a 72-cell globe. Each Tick advances every cell's germination, growth,
 * weed and harvest cooldown, using sun and rain from the cell's latitude and the current tilt. It
 * then recounts weed coverage and checks the endings. Too much weed fails at once; otherwise, when
 * the clock runs out, enough mature trees with little weed wins. IsSeasonOver then blocks further
 * ticks, so each end event fires only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace DalroLin.Chapter4.BioSphereTerraformer
{
    public class SeasonDirector
    {
        public List<CellSim> Cells { get; } = new List<CellSim>();
        public float TimeRemainingSec { get; private set; } = BioSphereConfig.SeasonDurationSec;
        public float WeedCoverage { get; private set; }
        public int MatureTreesCount => Cells.FindAll(c => c.State == CellState.Mature).Count;
        public bool IsSeasonOver { get; private set; }

        public event Action OnWin;
        public event Action OnFail;

        public void InitializeCells()
        {
            Cells.Clear();
            for (int i = 0; i < BioSphereConfig.TotalCells; i++)
            {
                // Integer division gives six rows of twelve cells: latitudes -75, -45, -15, 15, 45
                // and 75, and longitudes 0 to 330 in 30-degree steps.
                float lat = ((i / 12) - 2.5f) * 30f;
                float lon = (i % 12) * 30f;
                Cells.Add(new CellSim { Id = i + 1, LatitudeDeg = lat, LongitudeDeg = lon });
            }
        }

        public void ComputeCoverage()
        {
            int count = 0;
            for (int i = 0; i < Cells.Count; i++) if (Cells[i].Weed > 0.5f) count++;
            // Coverage is the share of 72 cells with weed above 0.5. Twenty-six such cells (0.361)
            // trip the 0.35 fail, and at most 8 (0.111) still allow a win.
            WeedCoverage = count / 72f;
        }

        /// <summary>
        /// A forced value lasts only until the next Tick recomputes coverage.
        /// </summary>
        public void ForceCoverage(float cov) => WeedCoverage = cov;

        public void Tick(float dt, float axisTiltDeg, float spinDegS)
        {
            if (IsSeasonOver) return;

            TimeRemainingSec = Mathf.Max(0f, TimeRemainingSec - dt);

            for (int i = 0; i < Cells.Count; i++)
            {
                var cell = Cells[i];
                ExposureField.ComputeExposure(cell.LatitudeDeg, axisTiltDeg, out float sun, out float rain, out float G);

                if (cell.State == CellState.Germinating)
                {
                    cell.GerminationTimer -= dt;
                    // A cell that finishes germinating starts growing on the following tick.
                    if (cell.GerminationTimer <= 0f) cell.State = CellState.Growing;
                }
                else if (cell.State == CellState.Growing)
                {
                    cell.StepGrowth(G, spinDegS, dt);
                }

                cell.StepWeed(sun, dt);
                if (cell.HarvestCooldownTimer > 0f)
                    cell.HarvestCooldownTimer = Mathf.Max(0f, cell.HarvestCooldownTimer - dt);
            }

            ComputeCoverage();

            if (WeedCoverage >= BioSphereConfig.WeedFailCoverage)
            {
                IsSeasonOver = true;
                OnFail?.Invoke();
            }
            else if (TimeRemainingSec <= 0f)
            {
                IsSeasonOver = true;
                // Winning needs at least half of the cells mature as well as low weed.
                if (MatureTreesCount >= 36 && WeedCoverage <= 0.12f) OnWin?.Invoke();
                else OnFail?.Invoke();
            }
        }
    }
}
