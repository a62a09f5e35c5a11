/*
 * Plain data for one drifting target. TargetDirector overrides most of these defaults.
 */
using UnityEngine;
namespace DalroLin.Chapter4.EquatorialParticleRing
{
    public class Target
    {
        public int Id;
        public float AzimuthDeg;
        public float DriftDegS;
        public bool IsDestroyed;
        public float DistanceMm = 400f;
        public float HalfWidthDeg = 7f;
        public float Toughness = 50f;
    }
}
