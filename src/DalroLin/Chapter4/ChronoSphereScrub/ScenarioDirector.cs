/*
 * Counts successes and failures over numbered scenarios. A success adds score and moves to the
 * next scenario; three failures in a row mark the scenario failed and also move on.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ChronoSphereScrub
{
    /// <summary>
    /// Diorama / scenario director checking success, failure softening, and score accounting.
    /// </summary>
    public class ScenarioDirector
    {
        /// <summary>
        /// Consecutive failure index.
        /// </summary>
        public int Failures { get; private set; } = 0;

        /// <summary>
        /// Total achieved score.
        /// </summary>
        public int Score { get; private set; } = 0;

        /// <summary>
        /// Current active scenario index.
        /// </summary>
        public int CurrentScenario { get; private set; } = 1;

        /// <summary>
        /// If the current scenario has failed.
        /// </summary>
        public bool ScenarioFailed { get; private set; }

        /// <summary>
        /// Registers success and adds score.
        /// </summary>
        public void RecordSuccess(int baseScore, bool perfectBonus)
        {
            // A perfect result adds 300 on top of the base, so a base of 500 gives 800, and the
            // failure streak restarts from zero with no scenario failed.
            Score += baseScore + (perfectBonus ? ChronoSphereScrubConfig.PerfectBonusPoints : 0);
            CurrentScenario++;
            Failures = 0;
            ScenarioFailed = false;
        }

        /// <summary>
        /// Registers failure, softens target and adds delay.
        /// </summary>
        public float RecordFailure(float targetTMs)
        {
            Failures++;
            if (Failures >= 3)
            {
                ScenarioFailed = true;
                CurrentScenario++;
                Failures = 0;
            }
            // The returned time is always 1200 ms after the given target, even on the failure that
            // moves to the next scenario.
            return targetTMs + 1200.0f;
        }
    }
}
