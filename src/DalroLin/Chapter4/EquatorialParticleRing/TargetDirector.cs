/*
 * Builds the ring of targets and drifts the live ones around it each frame.
 */
using System.Collections.Generic;
using UnityEngine;
namespace DalroLin.Chapter4.EquatorialParticleRing
{
    public class TargetDirector
    {
        public List<Target> Targets { get; } = new List<Target>();

        public void InitializeTargets(int count = 8)
        {
            Targets.Clear();
            for (int i = 0; i < count; i++)
            {
                // Targets start 45 degrees apart with ids starting at 1, and their drift direction
                // alternates. For example, target i=3 sits at 135 degrees, drifts -1 degree/s, is
                // at 410 mm, and has toughness 55.
                Targets.Add(new Target
                {
                    Id = i + 1,
                    DistanceMm = 350f + i * 20f,
                    AzimuthDeg = i * 45f,
                    DriftDegS = (i % 2 == 0) ? 1f : -1f,
                    HalfWidthDeg = 8f,
                    Toughness = 40f + i * 5f,
                    IsDestroyed = false
                });
            }
        }

        public void UpdateDrift(float dt)
        {
            for (int i = 0; i < Targets.Count; i++)
            {
                var t = Targets[i];
                if (!t.IsDestroyed)
                {
                    // Repeat keeps azimuth in [0, 360), so 359.5 plus 1 becomes 0.5. Destroyed
                    // targets stay in the list but no longer move.
                    t.AzimuthDeg = Mathf.Repeat(t.AzimuthDeg + t.DriftDegS * dt, 360f);
                }
            }
        }
    }
}
