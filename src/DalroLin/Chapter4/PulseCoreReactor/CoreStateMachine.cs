/*
 * Holds the reactor core's hit points, starting at 100. IsGameOver is computed from them rather
 * than stored, so Reset alone clears it.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace DalroLin.Chapter4.PulseCoreReactor
{
    /// <summary>
    /// CoreStateMachine tracks core integrity HP and dispatches game over state.
    /// </summary>
    public class CoreStateMachine
    {
        public int CoreHP { get; private set; } = 100;

        public bool IsGameOver => CoreHP <= 0;

        /// <summary>
        /// Applies damage to the core HP. Clamps HP at zero and triggers IsGameOver if core integrity is breached.
        /// </summary>
        public void ApplyDamage(int amount)
        {
            // Clamped at 0: six 18-point beam hits leave 100 − 90 = 10 after five, then 0 rather
            // than −8.
            CoreHP = Math.Max(0, CoreHP - amount);
        }

        public void Reset()
        {
            CoreHP = 100;
        }
    }
}
