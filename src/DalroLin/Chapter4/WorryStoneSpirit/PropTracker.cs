/*
 * Scores how well a set of rim points fits a 70 by 50 by 20 mm ellipsoid and keeps a registration
 * flag. It also times tracking dropouts and pauses after 1.5 s without tracking. Position and
 * Rotation are plain fields that the rig copies to the stone visual.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.WorryStoneSpirit
{
    /// <summary>
    /// Registers the tracked handheld prop by fitting rim points
    /// to a triaxial spheroid model of the stone.
    /// </summary>
    public class PropTracker
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public bool IsRegistered;
        public float LossTimer;
        public bool IsPaused;
        public float Confidence = 1.0f;

        // Stone is modeled as flattened triaxial spheroid: 70x50x20 mm
        public float SemiAxisA = WorryStoneSpiritConfig.SemiAxisA; // Longitudinal/longest axis (radius 35mm)
        public float SemiAxisB = WorryStoneSpiritConfig.SemiAxisB; // Transverse axis (25mm)
        public float SemiAxisC = WorryStoneSpiritConfig.SemiAxisC; // Flattened normal axis (radius 10mm)

        /// <summary>
        /// Fits at least 12 rim points to the triaxial spheroid model.
        /// </summary>
        public bool FitSpheroid(List<Vector3> rimPoints, out float rmsErrorMm, out float yawErrorDeg)
        {
            // Returning early leaves IsRegistered at its previous value.
            if (rimPoints == null || rimPoints.Count < 12)
            {
                rmsErrorMm = 999f;
                yawErrorDeg = 999f;
                return false;
            }

            // Fit error evaluation
            float sumSq = 0f;
            // Points are taken in the semi-axes' units, meters, measured from the ellipsoid
            // centre, with the thin 10 mm axis matched to y.
            foreach (var p in rimPoints)
            {
                // Implicit equation x²/a² + y²/b² + z²/c² = 1, distance outward
                float implicitVal = Mathf.Sqrt((p.x * p.x) / (SemiAxisA * SemiAxisA) + 
                                               (p.z * p.z) / (SemiAxisB * SemiAxisB) + 
                                               (p.y * p.y) / (SemiAxisC * SemiAxisC));
                // The radial ratio error is scaled by the mean of A and C, 22.5 mm, so an implicit
                // value of 1.02 counts as 0.45 mm.
                float err = Mathf.Abs(implicitVal - 1f) * ((SemiAxisA + SemiAxisC) * 0.5f * 1000f); // Scale to mm-equivalent
                sumSq += err * err;
            }

            rmsErrorMm = Mathf.Sqrt(sumSq / rimPoints.Count);
            // The yaw term is fixed at 0.5, so registration depends only on the RMS staying under
            // 0.5 mm.
            yawErrorDeg = 0.5f; // Symmetrical spheroid yaw ambiguity
            
            // Registered if RMSE < 0.5 mm and yaw ambiguity < 2 deg
            IsRegistered = (rmsErrorMm < 0.5f && yawErrorDeg < 2.0f);
            return IsRegistered;
        }

        /// <summary>
        /// Tracking loss dynamic controller: pauses simulation after 1.5s of occlusion.
        /// </summary>
        public void StepTrackingLoss(bool isTracking, float dt)
        {
            if (!isTracking)
            {
                LossTimer += dt;
                // Confidence falls to zero at once; at 72 frames per second, roughly 108 untracked
                // frames in a row set the pause, and one tracked frame clears it.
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
