/*
 * Stores the tray plane's unit normal and origin. Each re-solve opens a 0.5 s reseat window, which
 * Step counts down with frame time.
 */
using UnityEngine;

namespace DalroLin.Chapter4.CagePinball
{
    // Tray plane definition, normal, and drop verification recovery.
    public class TrayFrame
    {
        private float _reseatTimer;

        public Vector3 Normal { get; private set; } = new Vector3(0.0f, 1.0f, 0.0f); // Default Z-up
        public Vector3 Origin { get; private set; } = Vector3.zero;
        public bool IsReSeating { get; private set; }

        public void ReSolvePlane(Vector3 normal, Vector3 origin)
        {
            Normal = normal.normalized;
            Origin = origin;
            IsReSeating = true;
            // A re-solve during an open window restarts it at the full 0.5 s.
            _reseatTimer = 0.5f;
        }

        public void Step(float dt)
        {
            if (IsReSeating)
            {
                _reseatTimer -= dt;
                // The flag clears on the first Step that brings the timer to zero or below.
                if (_reseatTimer <= 0.0f)
                {
                    IsReSeating = false;
                }
            }
        }
    }
}
