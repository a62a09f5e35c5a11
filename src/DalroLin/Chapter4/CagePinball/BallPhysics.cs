/*
 * Derives the ball's spin from its rolling velocity and adds up a total turned angle for the seam.
 * Step must be called each frame with the current velocity.
 */
using UnityEngine;

namespace DalroLin.Chapter4.CagePinball
{
    // Rolling velocity, angular velocity, seam angle, and spin trail tracking.
    public class BallPhysics
    {
        public Vector3 Velocity { get; private set; }
        public Vector3 AngularVelocityRadS { get; private set; }
        public float SeamRotationDeg { get; private set; }

        public Vector3 ComputeRollingOmega(Vector3 linearVelocityMmS, float radiusMm = CagePinballConfig.BallRadiusMm)
        {
            // Rolling without slipping on the tray (Z-up normal N = (0, 1, 0))
            // omega = (N x V) / r
            Vector3 normal = new Vector3(0.0f, 1.0f, 0.0f);
            // Example: a velocity of (100, 0, 0) mm/s on a 20 mm ball gives (0, 0, -5) rad/s.
            return Vector3.Cross(normal, linearVelocityMmS) / radiusMm;
        }

        public void Step(Vector3 linearVelocityMmS, float dt)
        {
            Velocity = linearVelocityMmS;
            AngularVelocityRadS = ComputeRollingOmega(linearVelocityMmS);
            
            float magRadS = AngularVelocityRadS.magnitude;
            // Only the size of the spin is added, so a change of direction never unwinds the
            // angle; 5 rad/s for 0.1 s adds about 28.6 degrees.
            float degreesMoved = magRadS * Mathf.Rad2Deg * dt;
            
            // Accumulate continuous seam rotation angle
            SeamRotationDeg += degreesMoved;
        }

        public void Reset()
        {
            Velocity = Vector3.zero;
            AngularVelocityRadS = Vector3.zero;
            SeamRotationDeg = 0.0f;
        }
    }
}
