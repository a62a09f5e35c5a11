/*
 * Scores bumps with a tilt bonus and ring-outs with a combo multiplier that grows while each
 * ring-out follows within 2.5 s of the last. Step ends the combo and drops the multiplier back to
 * 1.
 */
using UnityEngine;

namespace DalroLin.Chapter4.WeebleSumo
{
    public class ScoreCombo
    {
        public int ComboCount { get; private set; }
        public float ComboTimer { get; private set; }
        public int TotalScore { get; private set; }
        public float Multiplier { get; private set; } = 1.0f;

        public const float ComboWindowSec = 2.5f;

        public void RegisterBump(float thetaBumpDeg)
        {
            // P = round(100 * Multiplier * (1 + 0.5 * min(θ_bump, 22) / 22))
            float angleBonus = 1.0f + 0.5f * Mathf.Min(thetaBumpDeg, 22f) / 22f;
            // Bumps reuse the current multiplier without touching the combo. An 11 deg bump at a
            // multiplier of 1.0 scores 125, and tilt is only capped above, so negative tilts score
            // under 100.
            TotalScore += Mathf.RoundToInt(100f * Multiplier * angleBonus);
        }

        public void RegisterRingOut()
        {
            if (ComboTimer > 0f)
            {
                ComboCount++;
            }
            else
            {
                ComboCount = 1;
            }
            
            ComboTimer = ComboWindowSec;
            Multiplier = 1.0f + 0.25f * Mathf.Min(ComboCount - 1, 4);
            Multiplier = Mathf.Min(Multiplier, 2.0f);

            // Ring-outs score 150, 188 (187.5 rounded to even), 225 and 262, then 300 from the
            // fifth on.
            TotalScore += Mathf.RoundToInt(150f * Multiplier);
        }

        public void ResetCombo()
        {
            ComboCount = 0;
            Multiplier = 1.0f;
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
