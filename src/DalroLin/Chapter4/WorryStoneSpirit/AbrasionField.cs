/*
 * Keeps a 96 by 48 grid of remaining depth, hardness and layer index, wrapping in X and clamping
 * in Y. ApplyAbrasion spreads wear over a 3x3 kernel and hands each cell's share to
 * ApplyDirectRemoval, which clamps the height and raises OnLayerDecreased when the layer falls.
 * GetMeanHeight feeds FragmentField's reveal test.
 */
using System;
using UnityEngine;

namespace DalroLin.Chapter4.WorryStoneSpirit
{
    /// <summary>
    /// Five-layer HeightField (96x48, 1.2mm max depth).
    /// </summary>
    public class AbrasionField
    {
        public const int Width = 96;
        public const int Height = 48;
        public const float MaxDepthMm = 1.2f;
        public const float LayerThickness = 0.2f; // 0.2mm per layer

        public float[,] Heights = new float[Width, Height];
        public float[,] Hardness = new float[Width, Height];
        public int[,] Layers = new int[Width, Height];

        public event Action<int, int, int> OnLayerDecreased;

        public AbrasionField()
        {
            Reset();
        }

        public void Reset()
        {
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    Heights[x, y] = MaxDepthMm;
                    Hardness[x, y] = 1.0f;
                    Layers[x, y] = Mathf.FloorToInt(MaxDepthMm / LayerThickness);
                    // Whether the float floor of 1.2 / 0.2 gives 5 or 6, the cap starts every cell
                    // at layer 5.
                    if (Layers[x, y] > 5) Layers[x, y] = 5;
                }
            }
        }

        /// <summary>
        /// Computes local mean height in a grid window around a cell.
        /// </summary>
        public float GetMeanHeight(int centerX, int centerY, int halfPatch = 1)
        {
            float sum = 0f;
            int count = 0;
            for (int dx = -halfPatch; dx <= halfPatch; dx++)
            {
                for (int dy = -halfPatch; dy <= halfPatch; dy++)
                {
                    int nx = (centerX + dx + Width) % Width;
                    // Rows past an edge repeat the edge row, so an edge cell weighs more in the
                    // 9-cell mean.
                    int ny = Mathf.Clamp(centerY + dy, 0, Height - 1);
                    sum += Heights[nx, ny];
                    count++;
                }
            }
            return sum / count;
        }

        /// <summary>
        /// Removes depth by direct amount and reports layer drops.
        /// </summary>
        public void ApplyDirectRemoval(int x, int y, float amountMm)
        {
            // Normalize x for wrap around
            x = (x + Width) % Width;
            y = Mathf.Clamp(y, 0, Height - 1);

            int prevLayer = Layers[x, y];
            Heights[x, y] = Mathf.Clamp(Heights[x, y] - amountMm, 0f, MaxDepthMm);

            // Recompute layer
            int newLayer = Mathf.Clamp(Mathf.FloorToInt((Heights[x, y] - 0.001f) / LayerThickness), 0, 5);
            // The 0.001 offset sends boundary heights down: 0.95 mm gives floor(4.745) = 4, so a
            // full cell drops from 5 to 4. Layers only fall here, a drop of several layers in one
            // call reports just the final one, and only Reset raises them.
            if (newLayer < prevLayer)
            {
                Layers[x, y] = newLayer;
                OnLayerDecreased?.Invoke(x, y, newLayer);
            }
        }

        /// <summary>
        /// Perform abrasion over the 3x3 neighbourhood of a cell.
        /// </summary>
        public void ApplyAbrasion(int centerX, int centerY, float pN, float vMmS, float sFactor, float dt)
        {
            // Pressure normalized by 0.4N
            float normP = pN / WorryStoneSpiritConfig.NominalPressureP0;
            // Speed is clamped to 20..128 mm/s before the 0.7 power; pressure is not clamped.
            float normV = Mathf.Pow(Mathf.Clamp(vMmS / WorryStoneSpiritConfig.NominalSpeedV0, 0.25f, 1.6f), 0.70f);
            
            // Wear kernel center and neighbors
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    int nx = (centerX + dx + Width) % Width;
                    // Next to the top or bottom edge, clamped rows make an edge cell take the
                    // kernel more than once per call.
                    int ny = Mathf.Clamp(centerY + dy, 0, Height - 1);
                    
                    float h = Hardness[nx, ny];
                    // Example: 0.4 N, 80 mm/s, S-factor 1, hardness 1 and dt 0.02 s remove 0.18 x
                    // 0.02 = 0.0036 mm from each cell.
                    float wearAmount = WorryStoneSpiritConfig.KwRemovalRate * normP * normV * sFactor * (1.0f / h) * dt;

                    // Remove amount directly
                    ApplyDirectRemoval(nx, ny, wearAmount);
                }
            }
        }
    }
}
