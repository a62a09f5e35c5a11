/*
 * Checks a bowl's rim points against fixed dimensions and turns a traced point into an angle.
 */
using UnityEngine;

namespace DalroLin.Chapter4.SingingBowlSanctuary
{
    public class PropBowl
    {
        /// <summary>
        /// a is the mean horizontal (XZ) rim radius and R is fixed, so success rests on a lying
        /// within 0.5 of 81.24 and on rimRMS, the points' RMS radial error from 81.24, staying
        /// under 0.5. Fewer than 4 points fail with rimRMS 999.
        /// </summary>
        public static bool FitGeometry(Vector3[] rimPoints, out float R, out float a, out float rimRMS)
        {
            if (rimPoints == null || rimPoints.Length < 4)
            {
                R = 0f; a = 0f; rimRMS = 999f;
                return false;
            }

            float avgR = 0f;
            float sumSq = 0f;
            for (int i = 0; i < rimPoints.Length; i++)
            {
                float r = Mathf.Sqrt(rimPoints[i].x * rimPoints[i].x + rimPoints[i].z * rimPoints[i].z);
                avgR += r;
                sumSq += (r - SingingBowlConfig.InnerRimRadiusMm) * (r - SingingBowlConfig.InnerRimRadiusMm);
            }
            avgR /= rimPoints.Length;

            a = avgR;
            R = SingingBowlConfig.InnerRadiusMm; // Nominal sphere radius
            rimRMS = Mathf.Sqrt(sumSq / rimPoints.Length);

            return Mathf.Abs(R - SingingBowlConfig.InnerRadiusMm) < 0.5f && Mathf.Abs(a - SingingBowlConfig.InnerRimRadiusMm) < 0.5f && rimRMS < 0.5f;
        }

        public static void ProjectTrace(Vector3 point, out float phiDeg)
        {
            // Angle in the rim's XZ plane, mapped to 0..360: the point (0, 0, −1) gives −90, which
            // becomes 270.
            phiDeg = Mathf.Atan2(point.z, point.x) * Mathf.Rad2Deg;
            if (phiDeg < 0f) phiDeg += 360f;
        }
    }
}
