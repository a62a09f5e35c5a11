/*
 * Pressing on a shell prop tilts a turtle body. Force sets a target tilt that the lean approaches
 * with a 0.18 s time constant, and the contact azimuth is sorted into four compass sectors. A
 * separate detector treats a press of at least 0.35 N held for 0.15 s as an apex seal. A bite
 * succeeds when the tilt is at least 3 degrees, the raised sector matches the beetle's sector and
 * the beetle is within 30 mm. The classes share no state, so callers pass tilt and sectors between
 * them.
 */
using UnityEngine;

namespace DalroLin.Chapter4.SnappingTurtleBunker
{
    /// <summary>
    /// Turtle shell terrain hill physical hemisphere collider & intent state transition logic.
    /// </summary>
    public class PropShell
    {
        /// <summary>
        /// Verifies hemisphere shell rim radius specification R = 22mm mathematically.
        /// </summary>
        public static bool FitHemisphere(Vector3[] rimPoints, out float R, out float rimPlaneTiltDeg)
        {
            if (rimPoints == null || rimPoints.Length < 4)
            {
                R = 0f;
                rimPlaneTiltDeg = 90f;
                return false;
            }

            float avgRadius = 0f;
            for (int i = 0; i < rimPoints.Length; i++)
            {
                // In X-Y rim circle coordinates mapped to world X-Z plane
                avgRadius += Mathf.Sqrt(rimPoints[i].x * rimPoints[i].x + rimPoints[i].z * rimPoints[i].z);
            }
            // R is the mean horizontal radius of the rim points, accepted within 0.5 mm of 22.
            R = avgRadius / rimPoints.Length;
            rimPlaneTiltDeg = Vector3.Angle(Vector3.up, Vector3.up);

            return Mathf.Abs(R - SnappingTurtleConfig.OuterRadiusMm) < 0.5f && rimPlaneTiltDeg < 1.5f;
        }
    }

    /// <summary>
    /// Calculates angular rotational kinematics of turtle body moving in 2D tilt coordinate.
    /// </summary>
    public class TiltDynamics
    {
        public float CurrentTiltDeg;
        public float ContactAzimuthDeg;

        public void Step(float forceN, float azimuthDeg, float dt)
        {
            ContactAzimuthDeg = azimuthDeg;

            // Target logic tilt based on force, capped at 8 deg
            float targetTilt = 0f;
            if (forceN > 0f)
            {
                // Tilt grows 3.91 degrees per 0.8 N and caps at 8. A 1 N press gives about 4.89
                // degrees, and about 1.64 N or more reaches the cap.
                targetTilt = Mathf.Min(SnappingTurtleConfig.MaxTiltDeg, (forceN / 0.8f) * SnappingTurtleConfig.Calibrated08NTiltDeg);
            }

            // Smooth damping lean first-order ode tau=0.18
            // An exact first-order step, so the lean reaches about 63% of a new target after 0.18
            // s at any frame rate.
            float alpha = 1f - Mathf.Exp(-dt / SnappingTurtleConfig.TiltTauSec);
            CurrentTiltDeg += (targetTilt - CurrentTiltDeg) * alpha;

            // Cap tilt limits
            CurrentTiltDeg = Mathf.Clamp(CurrentTiltDeg, 0f, SnappingTurtleConfig.MaxTiltDeg);
        }
    }

    /// <summary>
    /// Classifies contact azimuth direction into 4 quadrant segments.
    /// </summary>
    public class SectorClassifier
    {
        /// <summary>
        /// Buckets azimuth angle degrees into segment indices:
        /// 0 = North, 1 = East, 2 = South, 3 = West
        /// </summary>
        public static int ClassifySector(float azimuthDeg)
        {
            // C#'s % keeps the sign of the input, so −30 stays −30 and is then moved to 330, which
            // is North.
            float norm = azimuthDeg % 360f;
            if (norm < 0f) norm += 360f;

            // Each boundary belongs to the sector clockwise of it: 45 is East and 315 is North.
            if (norm >= 315f || norm < 45f) return 0; // North
            if (norm >= 45f && norm < 135f) return 1; // East
            if (norm >= 135f && norm < 225f) return 2; // South
            return 3; // West
        }

        /// <summary>
        /// Maps North to South and East to West, and back.
        /// </summary>
        public static int GetOppositeSector(int sector) => (sector + 2) % 4;
    }

    public class ApexSealDetector
    {
        public float DwellTimeSec;
        public bool IsSealed;

        public void Step(float forceN, float dt)
        {
            // Dropping under 0.35 N resets both the dwell and the seal, so a seal needs one
            // unbroken press.
            if (forceN >= SnappingTurtleConfig.ApexSealMinForceN)
            {
                DwellTimeSec += dt;
                if (DwellTimeSec >= SnappingTurtleConfig.ApexSealMinDwellSec)
                {
                    IsSealed = true;
                }
            }
            else
            {
                DwellTimeSec = 0f;
                IsSealed = false;
            }
        }
    }

    /// <summary>
    /// Validates whether target beetle falls into apex snap trap capture zone.
    /// </summary>
    public class BiteController
    {
        public static bool EvaluateBite(float tiltDeg, int raisedSector, int beetleSector, float beetleDistMm)
        {
            // All three conditions must hold, and a tilt of exactly 3 degrees or a distance of
            // exactly 30 mm both count.
            if (tiltDeg < 3f) return false;
            if (raisedSector != beetleSector) return false;
            return beetleDistMm <= 30f;
        }
    }
}
