/*
 * Pose and 36 mm radius of the apple prop. IsRegistered is never changed here and stays true.
 */
using UnityEngine;
namespace DalroLin.Chapter4.BioSphereTerraformer
{
    public class PropApple
    {
        public bool IsRegistered { get; private set; } = true;

        public Vector3 Position { get; set; } = Vector3.zero;
        public Quaternion Rotation { get; set; } = Quaternion.identity;
        public float RadiusMm { get; set; } = BioSphereConfig.AppleRadiusMm;
    }
}
