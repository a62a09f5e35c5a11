/*
 * Holds one sector's shield pool, which starts at 3, along with the sector number and a count of
 * successful dives. Direct damage and wall scrapes both lower the pool and raise OnSectorFailed
 * once it hits zero. RecordDiveSuccess raises OnSectorClear, and only ResetShields refills the
 * pool.
 */
using System;
using UnityEngine;

namespace DalroLin.Chapter4.TrenchRunGlobe
{
    /// <summary>
    /// SectorDirector manages shield integrity, sector progression, and success/fail conditions.
    /// </summary>
    public class SectorDirector
    {
        public float Shields { get; private set; } = 3f;
        public int CurrentSector { get; private set; } = 1;
        public int SuccessfulDives { get; private set; } = 0;

        public bool IsSectorFailed => Shields <= 0f;

        public event Action? OnSectorClear;
        public event Action? OnSectorFailed;

        /// <summary>
        /// Applies damage to shields and triggers OnSectorFailed if depleted.
        /// </summary>
        public void ApplyDamage(float amount)
        {
            Shields = Mathf.Max(0f, Shields - amount);
            // The check runs on every call, so OnSectorFailed fires again for each later call
            // while shields sit at zero.
            if (Shields <= 0f)
            {
                OnSectorFailed?.Invoke();
            }
        }

        /// <summary>
        /// Updates shields based on continuous wall sliding or contact.
        /// </summary>
        public void ProcessWallScrape(float crossTrackV, float dt)
        {
            float absV = Mathf.Abs(crossTrackV);
            // The sign is ignored. A speed of 7 or more costs 1.0 per second, e.g. 0.02 at dt 0.02.
            // From 5.5 up to 7 the cost is 0.8 per second, e.g. 0.016 at dt 0.02.
            if (absV >= 7.0f)
            {
                ApplyDamage(1.0f * dt);
            }
            else if (absV >= 5.5f)
            {
                ApplyDamage(0.8f * dt);
            }
        }

        /// <summary>
        /// Marks dive as successful and triggers clear event.
        /// </summary>
        public void RecordDiveSuccess()
        {
            SuccessfulDives++;
            OnSectorClear?.Invoke();
        }

        /// <summary>
        /// Resets shields to full integrity (3.0).
        /// </summary>
        public void ResetShields()
        {
            Shields = 3f;
        }
    }
}
