/*
 * Keeps the run's score, hit and graze counts, and the hit chain. A graze scores less than a hit
 * and leaves the chain alone.
 */
using System.Linq;
using UnityEngine;
namespace DalroLin.Chapter4.EquatorialParticleRing
{
    public class RunScoring
    {
        public int Score { get; private set; }
        public int HitsCount { get; private set; }
        public int GrazeCount { get; private set; }
        public int Chain { get; private set; }

        public void RecordHit(Target target, float energy)
        {
            HitsCount++;
            Chain++;
            // Marking the target destroyed stops TargetDirector from drifting it.
            target.IsDestroyed = true;
            // The chain rises before scoring and its bonus caps at ten. A first hit with energy 65
            // scores 100*1.1 + 65 = 175.
            Score += Mathf.RoundToInt(100f * (1f + 0.1f * Mathf.Min(Chain, 10)) + energy);
        }

        public void RecordGraze(Target target, float energy)
        {
            GrazeCount++;
            Score += Mathf.RoundToInt(40f + energy * 0.5f);
        }

        public void BreakChain() => Chain = 0;

        public void Reset()
        {
            Score = 0;
            HitsCount = 0;
            GrazeCount = 0;
            Chain = 0;
        }
    }
}
