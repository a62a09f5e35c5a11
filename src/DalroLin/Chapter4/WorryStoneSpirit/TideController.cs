/*
 * Advances a linear tide front from -80 to 85 deg latitude over 50 s, and on every step asks
 * FragmentField to drop the fragments the front has reached. Once elapsed time hits 50 s, the step
 * clamps it, raises OnTideCompleted and stops advancing.
 */
using System;
using UnityEngine;

namespace DalroLin.Chapter4.WorryStoneSpirit
{
    /// <summary>
    /// Manages the tide rising (from -80° to 85° latitude over 50s).
    /// </summary>
    public class TideController
    {
        public const float DurationSec = 50f;

        public float FrontPhiDeg { get; private set; } = -80f;
        public float ElapsedTime { get; private set; }
        public bool IsCompleted { get { return ElapsedTime >= DurationSec; } }
        public float TimeRemaining { get { return Mathf.Max(0f, DurationSec - ElapsedTime); } }

        public event Action OnTideCompleted;

        public void Reset()
        {
            ElapsedTime = 0f;
            FrontPhiDeg = -80f;
        }

        /// <summary>
        /// Calculates linear tide front latitude.
        /// </summary>
        public float ComputeFrontPhi(float t)
        {
            // 165 deg over 50 s is 3.3 deg per second, so at 25 s the front sits at 2.5 deg.
            return -80f + 165f * (t / DurationSec);
        }

        public void Step(float dt, FragmentField fragments)
        {
            // This guard makes OnTideCompleted fire only once until Reset.
            if (IsCompleted) return;

            ElapsedTime += dt;
            FrontPhiDeg = ComputeFrontPhi(ElapsedTime);

            // Evaluate if any undiscovered fragment has been swallowed by the water front
            fragments.CheckTideLoss(FrontPhiDeg);

            if (ElapsedTime >= DurationSec)
            {
                ElapsedTime = DurationSec;
                OnTideCompleted?.Invoke();
            }
        }
    }
}
