/*
 * Keeps fog density over the whole sphere in a 64 × 32 grid of cells indexed by elevation and
 * azimuth. DirToIndex maps a direction to its cell. Tick walks every cell, rebuilds its centre
 * direction with IndexToDir, lets the fog regrow and subtracts clearing from nearby hand sensors.
 * One smother floor covers all cells: Sample returns the larger of the floor and the cell value,
 * ApplySmother only raises the floor, and only Reset drops it to 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.MysticSeer
{
    /// <summary>
    /// FogField represents a 360° spherical fog density grid sampled by direction.
    /// </summary>
    public class FogField
    {
        private const int GridCols = 64;
        private const int GridRows = 32;

        /// <summary>
        /// The grid is row-major, index = row × 64 + col, giving 2048 cells.
        /// </summary>
        private readonly float[] _field = new float[GridCols * GridRows];
        private float _smotherFloor = 0f;

        public FogField(float initialFog = 0.9f)
        {
            Reset(initialFog);
        }

        public void Reset(float fog = 0.9f)
        {
            _smotherFloor = 0f;
            for (int i = 0; i < _field.Length; i++)
            {
                _field[i] = fog;
            }
        }

        /// <summary>
        /// Returns the effective fog density at direction dir (max of smother floor and cell density).
        /// </summary>
        public float Sample(Vector3 dir)
        {
            int idx = DirToIndex(dir);
            // The floor masks clearing without changing the cells, so once Reset drops it the
            // cells' own values show again.
            return Mathf.Max(_smotherFloor, _field[idx]);
        }

        /// <summary>
        /// Sets the raw fog density at direction dir.
        /// </summary>
        public void SetDensity(Vector3 dir, float val)
        {
            int idx = DirToIndex(dir);
            _field[idx] = Mathf.Clamp01(val);
        }

        /// <summary>
        /// Applies temporary miss smother floor.
        /// </summary>
        public void ApplySmother(float floor = 0.45f)
        {
            _smotherFloor = Mathf.Max(_smotherFloor, floor);
        }

        /// <summary>
        /// Injects escape smother pulse burst.
        /// </summary>
        public void AddBurst(Vector3 dir, float amount = 0.35f)
        {
            int idx = DirToIndex(dir);
            _field[idx] = Mathf.Clamp01(_field[idx] + amount);
        }

        /// <summary>
        /// Ticks fog field cells towards base fog density with Gaussian hand clearing and thief bonus.
        /// </summary>
        public void Tick(float dt, HandShell handShell, List<Vector3> thiefAuras = null)
        {
            // Arc lengths below are measured on a 36 mm surface, the same ball radius HandShell
            // and TapJudge use.
            float ballRadiusMm = MysticSeerConfig.OrbRadiusMm;
            float sigmaArc = 9.0f;
            float sigmaRadial = 12.0f;

            for (int idx = 0; idx < _field.Length; idx++)
            {
                Vector3 dir = IndexToDir(idx);
                float baseFog = MysticSeerConfig.FogEquilibriumRateR;

                // Thief aura boost
                if (thiefAuras != null)
                {
                    for (int j = 0; j < thiefAuras.Count; j++)
                    {
                        float dist = Vector3.Angle(dir, thiefAuras[j]) * Mathf.Deg2Rad;
                        // 12 mm of arc on the 36 mm ball is 1/3 rad, about 19°. Each aura in range
                        // adds 0.2, so two overlapping auras give 0.45.
                        if (dist < 12f / ballRadiusMm)
                        {
                            baseFog += 0.2f;
                        }
                    }
                }

                float clear = 0f;
                if (handShell != null)
                {
                    for (int j = 0; j < handShell.Sensors.Count; j++)
                    {
                        var sensor = handShell.Sensors[j];
                        float angularDist = Vector3.Angle(dir, sensor.SurfaceDir) * Mathf.Deg2Rad;
                        float arcLen = ballRadiusMm * angularDist;
                        float radialLen = sensor.StandoffMm;

                        // Three-sigma cutoff: beyond 27 mm of arc (0.75 rad, about 43°) or 36 mm
                        // of standoff, a sensor has no effect on this cell.
                        if (arcLen < 3 * sigmaArc && radialLen < 3 * sigmaRadial)
                        {
                            float gauss = Mathf.Exp(-(arcLen * arcLen) / (2 * sigmaArc * sigmaArc)) *
                                          Mathf.Exp(-(radialLen * radialLen) / (2 * sigmaRadial * sigmaRadial));
                            // A sensor directly over a cell at zero standoff adds 12 × gain. At 12
                            // mm standoff the radial term is e^−0.5 ≈ 0.61, giving about 7.3.
                            clear += 12f * gauss * sensor.CurveGain;
                        }
                    }
                }

                float f = _field[idx];
                // Regrowth pulls the cell toward 1 at rate baseFog, while clearing pulls it toward
                // 0. A steady cell therefore settles at baseFog / (baseFog + clear), e.g. 0.05 /
                // 12.05 ≈ 0.004. With no hand nearby the cell creeps up toward 1.
                float df = dt * (baseFog * (1 - f) - clear * f);
                _field[idx] = Mathf.Clamp01(f + df);
            }
        }

        private int DirToIndex(Vector3 dir)
        {
            Vector3 nz = dir.normalized;
            float ph = Mathf.Asin(Mathf.Clamp(nz.y, -1f, 1f));
            float th = Mathf.Atan2(nz.z, nz.x);
            if (th < 0f) th += 2f * Mathf.PI;

            int col = Mathf.Clamp(Mathf.FloorToInt((th / (2f * Mathf.PI)) * GridCols), 0, GridCols - 1);
            // Elevation comes from asin(y) and azimuth from atan2, shifted into 0..2π. For
            // example, (0,0,1) gives col 16 and row 16, so index 1040. Straight up computes row
            // 32, which clamps to 31. A zero vector stays zero after normalizing and lands at
            // index 1024.
            int row = Mathf.Clamp(Mathf.FloorToInt(((ph + Mathf.PI / 2f) / Mathf.PI) * GridRows), 0, GridRows - 1);

            return row * GridCols + col;
        }

        private Vector3 IndexToDir(int idx)
        {
            int row = idx / GridCols;
            int col = idx % GridCols;
            // This uses the cell's centre (row + 0.5, col + 0.5), so DirToIndex maps the result
            // back to the same cell.
            float ph = ((row + 0.5f) / GridRows) * Mathf.PI - Mathf.PI / 2f;
            float th = ((col + 0.5f) / GridCols) * 2f * Mathf.PI;
            float cosPh = Mathf.Cos(ph);
            return new Vector3(cosPh * Mathf.Cos(th), Mathf.Sin(ph), cosPh * Mathf.Sin(th));
        }
    }
}
