/*
 * Filters bumper hits by approach speed and a cooldown per finger, then builds a combo that grows
 * when different fingers hit in quick succession. The combo length sets the score multiplier.
 */
using UnityEngine;

namespace DalroLin.Chapter4.CagePinball
{
    // Handles 5 bumper hits with debounce, impulse, and combo chains.
    public class BumperSystem
    {
        private readonly float[] _lastHitTime = new float[] { -1.0f, -1.0f, -1.0f, -1.0f, -1.0f };
        private int _lastFinger = -1;
        private float _lastComboTime = -1.0f;

        public int ComboChain { get; private set; }
        /// <summary>
        /// A chain of 1 gives 1.2, and the cap of 8 gives 2.6.
        /// </summary>
        public float Multiplier => 1.0f + Mathf.Min(ComboChain, 8) * 0.2f;

        public bool TryHitBumper(int fingerIndex, float approachSpeedMmS, float currentTimeSec, out float impulse)
        {
            impulse = 0.0f;
            if (fingerIndex < 0 || fingerIndex >= 5)
            {
                return false;
            }

            // Bumper hit minimum approach speed threshold: 40 mm/s
            if (approachSpeedMmS < CagePinballConfig.BumperMinSpeedMmS)
            {
                return false;
            }

            // Debounce check
            if (_lastHitTime[fingerIndex] >= 0.0f && (currentTimeSec - _lastHitTime[fingerIndex]) < CagePinballConfig.BumperCooldownSec)
            {
                return false;
            }

            // Each finger has its own 0.12 s cooldown from its last accepted hit; -1 marks a
            // finger that has never hit.
            _lastHitTime[fingerIndex] = currentTimeSec;
            // Example: an approach of 200 mm/s gives an impulse of 10.
            impulse = approachSpeedMmS * 0.05f;

            // Combo tracking
            if ((currentTimeSec - _lastComboTime) > CagePinballConfig.ComboTimeoutSec)
            {
                // A gap over 0.8 s starts a new chain of 1, and so does the first hit after
                // construction or Reset at any time of 0 or later.
                ComboChain = 1;
            }
            else
            {
                // Within 0.8 s of the previous accepted hit, a different finger extends the chain
                // up to 8, while the same finger hitting twice restarts it at 1.
                if (fingerIndex != _lastFinger)
                {
                    ComboChain = Mathf.Min(ComboChain + 1, 8);
                }
                else
                {
                    ComboChain = 1;
                }
            }

            _lastFinger = fingerIndex;
            _lastComboTime = currentTimeSec;

            return true;
        }

        public void Reset()
        {
            for (int i = 0; i < 5; i++)
            {
                _lastHitTime[i] = -1.0f;
            }
            _lastFinger = -1;
            _lastComboTime = -1.0f;
            ComboChain = 0;
        }
    }
}
