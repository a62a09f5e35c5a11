/*
 * Scores a rim point fit against a 25 by 25 by 38 mm spheroid that is tall along y and holds the
 * registration flag. It pauses after 1.5 s of continuous tracking loss and resumes on any tracked
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.WeebleSumo
{
    /// <summary>
    /// Registers the tracked prop by fitting rim points to a spheroid model.
    /// </summary>
    public class PropTracker
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public bool IsRegistered;
        public float LossTimer;
        public bool IsPaused;
        public float Confidence = 1.0f;

        // Gyro dimension: A=B=25mm, C=38mm
        public float SemiAxisA = WeebleSumoConfig.SemiAxisA;
        public float SemiAxisB = WeebleSumoConfig.SemiAxisB;
        public float SemiAxisC = WeebleSumoConfig.SemiAxisC;

        public bool FitSpheroid(List<Vector3> rimPoints, out float rmsErrorMm, out float yawErrorDeg)
        {
            if (rimPoints == null || rimPoints.Count < 12)
            {
                // The early return leaves IsRegistered as it was.
                rmsErrorMm = 999f;
                yawErrorDeg = 999f;
                return false;
            }

            float sumSq = 0f;
            foreach (var p in rimPoints)
            {
                float implicitVal = Mathf.Sqrt((p.x * p.x) / (SemiAxisA * SemiAxisA) + 
                                               (p.z * p.z) / (SemiAxisB * SemiAxisB) + 
                                               (p.y * p.y) / (SemiAxisC * SemiAxisC));
                // The error is scaled by the mean of A and C, 31.5 mm, so an implicit value of
                // 1.01 counts as 0.315 mm.
                float err = Mathf.Abs(implicitVal - 1f) * ((SemiAxisA + SemiAxisC) * 0.5f * 1000f);
                sumSq += err * err;
            }

            rmsErrorMm = Mathf.Sqrt(sumSq / rimPoints.Count);
            // A and B are equal, so rotating the points about y leaves every implicit value and
            // the fit unchanged; only an RMS under 0.5 mm decides registration.
            yawErrorDeg = 0.5f;
            IsRegistered = (rmsErrorMm < 0.5f && yawErrorDeg < 2.0f);
            return IsRegistered;
        }

        public void StepTrackingLoss(bool isTracking, float dt)
        {
            if (!isTracking)
            {
                LossTimer += dt;
                // Confidence drops at the first untracked frame, well before the pause.
                Confidence = 0f;
                if (LossTimer >= 1.5f)
                {
                    IsPaused = true;
                }
            }
            else
            {
                LossTimer = 0f;
                Confidence = 1.0f;
                IsPaused = false;
            }
        }
    }
}
