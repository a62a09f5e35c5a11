/*
 * Scores fragment reveals with a combo that continues while each reveal comes within 4 s of the
 * last, and adds a time-based bonus per constellation. Step counts the window down and ends the
 * combo.
 */
using UnityEngine;

namespace DalroLin.Chapter4.WorryStoneSpirit
{
    /// <summary>
    /// Tracks scoring and multipliers for fragment revelations and constellation completions.
    /// </summary>
    public class ScoreCombo
    {
        public int ComboCount { get; private set; }
        public float ComboTimer { get; private set; }
        public int TotalScore { get; private set; }

        public const float ComboWindowSec = 4.0f;

        public void RegisterFragment()
        {
            // A reveal after the timer has run out starts a fresh chain at 1.
            if (ComboTimer > 0f)
            {
                ComboCount++;
            }
            else
            {
                ComboCount = 1;
            }
            
            ComboTimer = ComboWindowSec;
            
            // 2+ multiplier gives 1.15x
            float multiplier = 1.0f + 0.15f * Mathf.Min(ComboCount - 1, 5);
            // The first reveal in a chain scores 200, the second 230, and from the sixth on 350.
            TotalScore += Mathf.RoundToInt(200f * multiplier);
        }

        public void RegisterConstellation(float timeRemainingSec)
        {
            // Example: 12.3 s left gives 500 + 123 = 623.
            TotalScore += 500 + Mathf.RoundToInt(10f * timeRemainingSec);
        }

        public void ResetCombo()
        {
            ComboCount = 0;
            ComboTimer = 0f;
        }

        public void Step(float dt)
        {
            if (ComboTimer > 0f)
            {
                ComboTimer -= dt;
                if (ComboTimer <= 0f)
                {
                    ResetCombo();
                }
            }
        }
    }
}
