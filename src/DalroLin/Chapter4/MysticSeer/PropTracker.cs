/*
 * Holds the orb's pose and flags it as at rest when it has moved less than 0.005 world units since
 * the last check.
 */
using UnityEngine;

namespace DalroLin.Chapter4.MysticSeer
{
    /// <summary>
    /// PropTracker tracks the physical orb position and detects when it rests on the table.
    /// </summary>
    public class PropTracker
    {
        public Vector3 Position { get; set; } = Vector3.zero;
        public Quaternion Rotation { get; set; } = Quaternion.identity;
        public bool IsRegistered { get; private set; } = true;
        public bool IsAtRestOnTable { get; set; } = true;

        /// <summary>
        /// Detects whether the orb is resting without moving and stores its new position.
        /// </summary>
        public void CheckRestDisc(Vector3 newPos)
        {
            // This is a per-frame distance, so the effective speed limit depends on frame rate: at
            // 72 fps, 0.005 per frame is 0.36 units per second. The first call compares against
            // the origin default.
            float dist = Vector3.Distance(Position, newPos);
            IsAtRestOnTable = dist < 0.005f;
            Position = newPos;
        }
    }
}
