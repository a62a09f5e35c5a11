/*
 * Pose and 32 mm radius of the foam ball prop. IsRegistered is never changed here and stays true.
 */
using UnityEngine;
namespace DalroLin.Chapter4.ContainmentDribble
{
    public class PropFoam
    {
        public bool IsRegistered { get; private set; } = true;

        public Vector3 Position { get; set; } = Vector3.zero;
        public Quaternion Rotation { get; set; } = Quaternion.identity;
        public float RadiusMm { get; set; } = ContainmentDribbleConfig.BallRadiusMm;
    }
}
