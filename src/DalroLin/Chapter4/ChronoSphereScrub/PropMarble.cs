/*
 * Stores the marble's registered center and a unit pinch axis. Register always succeeds and
 * overwrites any earlier registration; until then the axis is world up.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ChronoSphereScrub
{
    /// <summary>
    /// Tracks the center of the Resonance Marble and registration state.
    /// </summary>
    public class PropMarble
    {
        /// <summary>
        /// Current center of the marble.
        /// </summary>
        public Vector3 Center { get; private set; }

        /// <summary>
        /// Current pinch axis (unit normal).
        /// </summary>
        public Vector3 HoldAxis { get; private set; } = Vector3.up;

        /// <summary>
        /// Whether the marble is registered.
        /// </summary>
        public bool IsRegistered { get; private set; }

        /// <summary>
        /// Registers the marble with center position and pinch axis.
        /// </summary>
        public bool Register(Vector3 pos, Vector3 pinchAxis)
        {
            Center = pos;
            // In Unity, normalizing a zero vector gives a zero vector, so HoldAxis is unit length
            // only when the pinch axis passed in is non-zero.
            HoldAxis = pinchAxis.normalized;
            IsRegistered = true;
            return true;
        }
    }
}
