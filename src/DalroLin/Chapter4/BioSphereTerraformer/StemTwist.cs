/*
 * Tilt and spin inputs that the terraform rig reads each frame. Spin defaults to 120 degrees/s.
 */
using UnityEngine;
namespace DalroLin.Chapter4.BioSphereTerraformer
{
    public class StemTwist
    {
        public float AxisTiltDeg { get; set; }
        public float SpinOmegaDegS { get; set; } = 120f;
    }
}
