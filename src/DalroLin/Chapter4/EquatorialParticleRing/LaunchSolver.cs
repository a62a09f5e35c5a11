/*
 * Decides whether a traced charge may fire, and turns a point on the ring into the bearing of its
 * tangent.
 */
using UnityEngine;
namespace DalroLin.Chapter4.EquatorialParticleRing
{
    public class LaunchSolver
    {
        /// <summary>
        /// Firing needs at least 25 mm traced, a peak of 2.5 rad/s, and the third angle more than
        /// 12 degrees from the player bearing. DeltaAngle takes the short way round, so 350 and 5
        /// differ by 15 and pass.
        /// </summary>
        public bool CanFire(float arcLengthMm, float omegaPeakRadS, float bearingDeg, float playerBearingDeg)
        {
            if (arcLengthMm < EquatorialParticleRingConfig.MinArcLengthToFireMm) return false;
            if (omegaPeakRadS < EquatorialParticleRingConfig.MinOmegaPeakRadS) return false;
            if (Mathf.Abs(Mathf.DeltaAngle(bearingDeg, playerBearingDeg)) <= 12f) return false;
            return true;
        }

        public static float ComputeLaunchBearing(float lambdaDeg, float directionSign)
        {
            float lamRad = lambdaDeg * Mathf.Deg2Rad;
            // The tangent at lambda is (-sin, cos), flipped by the sign. At lambda 0, a sign of +1
            // gives 90 degrees, and -1 gives -90, which becomes 270.
            Vector2 v = directionSign * new Vector2(-Mathf.Sin(lamRad), Mathf.Cos(lamRad));
            float bear = Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
            if (bear < 0) bear += 360f;
            return bear;
        }
    }
}
