/*
 * Running score total, changed only by adding points or by resetting to zero.
 */
using System.Diagnostics.CodeAnalysis;

namespace DalroLin.Chapter4.PulseCoreReactor
{
    /// <summary>
    /// ScoreSystem tracks cumulative game score results.
    /// </summary>
    public class ScoreSystem
    {
        public int TotalScore { get; private set; } = 0;

        public void AddScore(int points)
        {
            // There is no clamp, so negative points can take the total below zero.
            TotalScore += points;
        }

        public void Reset()
        {
            TotalScore = 0;
        }
    }
}
