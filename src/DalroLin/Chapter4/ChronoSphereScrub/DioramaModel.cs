/*
 * Builds twelve fragment positions purely from playback time, so scrubbing back to the same time
 * always gives the same layout.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ChronoSphereScrub
{
    /// <summary>
    /// Deterministic geometry fracture model: generates time-dependent fragment displacements.
    /// </summary>
    public class DioramaModel
    {
        /// <summary>
        /// Simulates 12 fragment positions as a deterministic function of playback time T.
        /// </summary>
        public Vector3[] SampleFragments(float tMs)
        {
            Vector3[] fragments = new Vector3[12];
            for (int i = 0; i < 12; i++)
            {
                // Vary fragment positions deterministically
                float phase = tMs * 0.001f + i * 0.5f;
                // Each fragment circles at radius 50 in X and Y, 0.5 radian from its neighbour, at
                // a height of 10 per index; at t = 0 fragment 0 sits at (0, 50, 0).
                fragments[i] = new Vector3(
                    Mathf.Sin(phase) * 50.0f,
                    Mathf.Cos(phase) * 50.0f,
                    i * 10.0f
                );
            }
            return fragments;
        }
    }
}
