using UnityEngine;

namespace DalroLin.Chapter4.ChronoSphereScrub
{
    /// <summary>
    /// Tracks the rotation state of the chrono dial.
    /// </summary>
    public class ChronoDial
    {
        /// <summary>
        /// The calculated dial angle in degrees.
        /// </summary>
        public float DialAngleDeg { get; set; }
    }
}
