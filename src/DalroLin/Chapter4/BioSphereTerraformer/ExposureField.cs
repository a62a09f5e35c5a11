/*
 * Splits a latitude's day into sun and rain from the globe's tilt, and scores how balanced the
 * split is.
 */
using UnityEngine;
namespace DalroLin.Chapter4.BioSphereTerraformer
{
    public class ExposureField
    {
        public static void ComputeExposure(float latitudeDeg, float axisTiltDeg, out float fSun, out float fRain, out float G)
        {
            float phi = latitudeDeg * Mathf.Deg2Rad;
            float eps = axisTiltDeg * Mathf.Deg2Rad;
            // Uses the sunrise relation cos h = -tan(lat)·tan(tilt), clamped so that polar day or
            // night gives 1 or 0 sun. At zero tilt every latitude gets 0.5 sun and the maximum G
            // of 1.
            float tanProd = Mathf.Clamp(-(Mathf.Tan(phi) * Mathf.Tan(eps)), -1f, 1f);
            float hDay = Mathf.Acos(tanProd) / Mathf.PI;

            fSun = hDay;
            fRain = 1f - hDay;
            G = 4f * fSun * fRain;
        }
    }
}
