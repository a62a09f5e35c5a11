/*
 * Counts tides from 1 up to 5, ignoring AdvanceTide calls at the cap, and adds frame time to a
 * timer; Reset returns both to their starting values.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ClamPearlGuard
{
    // Directs tide levels and the tide timer.
    public class TideDirector
    {
        private int _currentTide = 1;
        private float _tideTimer = 0f;

        public int CurrentTide => _currentTide;

        public void AdvanceTide()
        {
            if (_currentTide < 5)
            {
                _currentTide++;
            }
        }

        public void UpdateTide(float deltaTime)
        {
            _tideTimer += deltaTime;
        }

        public void Reset()
        {
            _currentTide = 1;
            _tideTimer = 0f;
        }
    }
}
