/*
 * Passes the raw twist rate through only while the pinch is valid and the rate is at least 0.1
 * deg/s in size; otherwise it reports zero. Either result is kept as FilteredOmegaDegS.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ChronoSphereScrub
{
    /// <summary>
    /// Calculates angular velocity of the marble twist gesture, filtering out
    /// low-confidence or slow-moving noise when the pinch is not held.
    /// </summary>
    public class TwistIntegrator
    {
        /// <summary>
        /// Filtered angular velocity (deg/s).
        /// </summary>
        public float FilteredOmegaDegS { get; private set; }

        /// <summary>
        /// Accepts raw omega and pinch validity, returning filtered omega.
        /// </summary>
        public float ProcessTwist(float rawOmegaDegS, bool isPinchValid)
        {
            // Example: -0.05 deg/s with a valid pinch gives 0, while -0.2 deg/s passes through
            // unchanged.
            if (!isPinchValid || Mathf.Abs(rawOmegaDegS) < 0.1f)
            {
                FilteredOmegaDegS = 0.0f;
            }
            else
            {
                FilteredOmegaDegS = rawOmegaDegS;
            }

            return FilteredOmegaDegS;
        }
    }
}
