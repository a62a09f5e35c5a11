/*
 * Places ten fragments at fixed latitudes and longitudes, then each frame marks them revealed when
 * the abrasion grid wears thin around their cell, or lost when the tide front nears them first. A
 * fragment leaves play at its first reveal or loss, and each change bumps a counter and raises an
 * event. ComputeMaxConnectedComponent measures the largest cluster of revealed fragments.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.WorryStoneSpirit
{
    /// <summary>
    /// Manages the set of 10 star fragments and checks constellation closure connectivity.
    /// </summary>
    public class FragmentField
    {
        public List<Fragment> Fragments { get; } = new List<Fragment>();
        public int RevealedCount { get; private set; }
        public int LostCount { get; private set; }

        public event Action<Fragment> OnFragmentRevealed;
        public event Action<Fragment> OnFragmentLost;

        public FragmentField()
        {
            Reset();
        }

        public void Reset()
        {
            Fragments.Clear();
            RevealedCount = 0;
            LostCount = 0;

            for (int i = 0; i < 10; i++)
            {
                // Place fragments from 15° North upward in 7° steps
                float phi = 15f + i * 7.0f;
                // Fragment i sits at latitude 15 + 7i and longitude 15i, so fragment 9 lies at 78,
                // 135.
                float lambda = i * 15.0f;
                
                // Approximate grid coordinates
                int gx = Mathf.FloorToInt((lambda / 360f) * AbrasionField.Width)  % AbrasionField.Width;
                // Example for i = 3: longitude 45 gives floor(12) = 12, and latitude 36 gives
                // floor(126 / 180 x 48) = 33.
                int gy = Mathf.Clamp(Mathf.FloorToInt(((phi + 90f) / 180f) * AbrasionField.Height), 0, AbrasionField.Height - 1);
                
                Fragments.Add(new Fragment(i, phi, lambda, gx, gy));
            }
        }

        public void CheckReveals(AbrasionField field)
        {
            foreach (var f in Fragments)
            {
                if (!f.IsRevealed && !f.IsLost)
                {
                    float mean = field.GetMeanHeight(f.GridX, f.GridY, 1);
                    // Uses the 3x3 mean, so the whole patch, not just the centre cell, must fall
                    // below 0.15 mm.
                    if (mean < 0.15f)
                    {
                        f.IsRevealed = true;
                        RevealedCount++;
                        OnFragmentRevealed?.Invoke(f);
                    }
                }
            }
        }

        public void CheckTideLoss(float tidePhiDeg)
        {
            foreach (var f in Fragments)
            {
                if (!f.IsRevealed && !f.IsLost)
                {
                    // If front moves past fragment by 5° margin
                    if (tidePhiDeg > f.LatitudePhiDeg - 5f)
                    {
                        // The front rises from -80 at 3.3 deg per second, so fragment 0 at 15 deg
                        // is lost once the front passes 10, after about 27.3 s, unless it was
                        // revealed first.
                        f.IsLost = true;
                        LostCount++;
                        OnFragmentLost?.Invoke(f);
                    }
                }
            }
        }

        /// <summary>
        /// Computes the maximum connected component graph size among revealed fragments.
        /// Fragments are connected when their angular distance is &lt;= 30 deg.
        /// </summary>
        public int ComputeMaxConnectedComponent()
        {
            List<Fragment> revealed = Fragments.FindAll(f => f.IsRevealed);
            if (revealed.Count == 0) return 0;

            int n = revealed.Count;
            bool[] visited = new bool[n];
            int maxSize = 0;

            for (int i = 0; i < n; i++)
            {
                if (!visited[i])
                {
                    int size = 0;
                    Queue<int> queue = new Queue<int>();
                    queue.Enqueue(i);
                    visited[i] = true;

                    while (queue.Count > 0)
                    {
                        int curr = queue.Dequeue();
                        size++;

                        for (int j = 0; j < n; j++)
                        {
                            if (!visited[j])
                            {
                                // spherical distance estimation
                                float dPhi = revealed[curr].LatitudePhiDeg - revealed[j].LatitudePhiDeg;
                                float dLambda = Mathf.DeltaAngle(revealed[curr].LongitudeLambdaDeg, revealed[j].LongitudeLambdaDeg);
                                // Flat degree distance with the longitude gap wrapped by
                                // DeltaAngle; neighbouring fragments are sqrt(49 + 225) ≈ 16.6
                                // apart and link, while fragments two apart are sqrt(196 + 900) ≈
                                // 33.1 and do not.
                                float dist = Mathf.Sqrt(dPhi * dPhi + dLambda * dLambda);

                                if (dist <= 30f)
                                {
                                    // Marked visited when queued, so each fragment is counted once
                                    // in a single breadth-first pass.
                                    visited[j] = true;
                                    queue.Enqueue(j);
                                }
                            }
                        }
                    }
                    maxSize = Mathf.Max(maxSize, size);
                }
            }
            return maxSize;
        }
    }
}
