/*
 * Stores the orb's last reported pose. SetPose is the only writer, and it also marks the prop
 * registered, which nothing here ever clears.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace DalroLin.Chapter4.PulseCoreReactor
{
    /// <summary>
    /// PropTracker is a game-rule abstraction for the physical spherical orb prop.
    /// Tracks its position and rotation directly for deterministic simulation.
    /// </summary>
    public class PropTracker
    {
        /// <summary>
        /// Position and rotation stay at the origin and identity until SetPose is first called.
        /// </summary>
        public Vector3 Position { get; private set; } = Vector3.zero;
        public Quaternion Rotation { get; private set; } = Quaternion.identity;
        public bool IsRegistered { get; private set; } = false;

        public void SetPose(Vector3 pos, Quaternion rot)
        {
            Position = pos;
            Rotation = rot;
            IsRegistered = true;
        }
    }
}
