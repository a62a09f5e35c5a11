/*
 * Sizes an elongated pod, sets spin and shaft limits, and names the pinch states. Semi-axes are in
 * metres, while the effective radii are in millimetres.
 */
using UnityEngine;

namespace DalroLin.Chapter4.PaddlewheelPod
{
    public static class PaddlewheelPodConfig
    {
        public const float SemiAxisA = 0.024f; // 24 mm 
        public const float SemiAxisB = 0.024f; // 24 mm
        public const float SemiAxisC = 0.035f; // 35 mm

        public const float ReffEquatorialMm = 24f;
        public const float ReffMeridionalMm = 51.04f;

        public const float MaxSpinRadS = 18f;
        public const float MaxShaftClampMm = 300f;
    }

    public enum PinchState { Armed, Slip, Released }
}
