/*
 * Keeps the seance score along with counts of banishes and wrong taps.
 */
using UnityEngine;

namespace DalroLin.Chapter4.MysticSeer
{
    /// <summary>
    /// SeanceScoring tracks score, banish, and wrong tap counts.
    /// </summary>
    public class SeanceScoring
    {
        public int Score { get; private set; }
        public int BanishCount { get; private set; }
        public int WrongTapCount { get; private set; }

        public void OnBanish(Thief thief, float clarity)
        {
            BanishCount++;
            int points = 100;
            // clarity receives the fog density, so clearer fog earns more. Fog 0.2 gives a bonus
            // of 40 and 140 in total, while fog 1 gives 100.
            int bonus = Mathf.RoundToInt((1.0f - clarity) * 50f);
            Score += points + bonus;
        }

        public void OnWrongTap()
        {
            WrongTapCount++;
            // A wrong tap can drive the score below zero.
            Score -= 25;
        }

        public void Reset()
        {
            Score = 0;
            BanishCount = 0;
            WrongTapCount = 0;
        }
    }
}
