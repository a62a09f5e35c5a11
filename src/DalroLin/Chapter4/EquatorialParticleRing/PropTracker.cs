/*
 * Holds the ring prop's pose and seam confidence, which callers set directly. IsRegistered is
 * never changed here, so it stays true.
 */
using UnityEngine;
namespace DalroLin.Chapter4.EquatorialParticleRing
{
    public class PropTracker
    {
        public bool IsRegistered { get; private set; } = true;

        public Vector3 Position { get; set; } = Vector3.zero;
        public Quaternion Rotation { get; set; } = Quaternion.identity;
        public float SeamConfidence { get; set; } = 1f;
    }
}
