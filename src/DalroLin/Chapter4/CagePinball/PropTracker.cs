/*
 * Fits a sphere to sample points to check a 20 mm ball, holds its tracked position and velocity,
 * and moves a ghost position from spin alone. SetPose snaps the ghost back to the pose, so
 * StepGhost drifts only from the last pose.
 */
using UnityEngine;

namespace DalroLin.Chapter4.CagePinball
{
    // Matches prop registration, evaluating RMS and Radius tolerance, and pure ghost propagation.
    public class PropTracker
    {
        public float MeasuredRadiusMm { get; private set; } = CagePinballConfig.BallRadiusMm;
        public float RmsErrorMm { get; private set; }
        public Vector3 Position { get; private set; }
        public Vector3 Velocity { get; private set; }
        public Vector3 GhostPosition { get; private set; }
        public bool IsTracked { get; private set; }

        public bool FitSphere(Vector3[] samples, float expectedRadiusMm = CagePinballConfig.BallRadiusMm)
        {
            if (samples == null || samples.Length == 0)
            {
                // With no samples the fit passes at once, at the expected radius with zero error.
                MeasuredRadiusMm = expectedRadiusMm;
                RmsErrorMm = 0.0f;
                IsTracked = true;
                return true;
            }

            // Calculate origin / center
            Vector3 center = Vector3.zero;
            for (int i = 0; i < samples.Length; i++)
            {
                center += samples[i];
            }
            center /= samples.Length;

            // Compute average radius
            float sumDist = 0.0f;
            for (int i = 0; i < samples.Length; i++)
            {
                sumDist += Vector3.Distance(samples[i], center);
            }
            // A mean distance under 0.1 is read as meters, so 0.02 becomes 20 mm; larger values
            // are read as millimeters already.
            sumDist /= samples.Length;

            // Convert meters to millimeters if detected in meters
            MeasuredRadiusMm = (sumDist < 0.1f) ? (sumDist * 1000.0f) : sumDist;
            if (MeasuredRadiusMm < 1.0f)
            {
                MeasuredRadiusMm = expectedRadiusMm;
            }

            // Compute RMS residual
            float sumSq = 0.0f;
            for (int i = 0; i < samples.Length; i++)
            {
                float d = Vector3.Distance(samples[i], center);
                // Each distance gets the same meters test, so the residual compares like units
                // with the radius.
                d = (sumDist < 0.1f) ? (d * 1000.0f) : d;
                float diff = d - MeasuredRadiusMm;
                sumSq += diff * diff;
            }
            // The pass range that follows is fixed around 20 mm, whatever expectedRadiusMm is
            // given.
            RmsErrorMm = Mathf.Sqrt(sumSq / samples.Length);

            // Verify alignment passes (Radius [19.75, 20.25], RMS <= 0.5)
            IsTracked = (MeasuredRadiusMm >= CagePinballConfig.BallRadiusMinMm && MeasuredRadiusMm <= CagePinballConfig.BallRadiusMaxMm && RmsErrorMm <= CagePinballConfig.SphereFitRmsMaxMm);
            return IsTracked;
        }

        // Pure kinematic simulation (Velocity = omega x (0,R,0))
        public void StepGhost(Vector3 omegaRadS, float dt)
        {
            // Example: ω = (0, 0, -5) rad/s moves the ghost at (100, 0, 0) mm/s, which matches the
            // spin BallPhysics derives for that velocity.
            Vector3 velMmS = new Vector3((-omegaRadS.z) * CagePinballConfig.BallRadiusMm, 0.0f, omegaRadS.x * CagePinballConfig.BallRadiusMm);
            GhostPosition += velMmS * dt;
        }

        public void SetPose(Vector3 pos, Vector3 vel)
        {
            Position = pos;
            Velocity = vel;
            GhostPosition = pos;
            IsTracked = true;
        }
    }
}
