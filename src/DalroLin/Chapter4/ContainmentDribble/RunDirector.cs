/*
 * Tracks the minute-long run: lights collected, the combo, and three shields. Losing a shield
 * clears the combo, lifts the spikes in that lane, and fails the run on the last shield. Tick ends
 * the run by time.
 */
using System;
using System.Linq;
using UnityEngine;
namespace DalroLin.Chapter4.ContainmentDribble
{
    public class RunDirector
    {
        public float TimeRemainingSec { get; private set; } = ContainmentDribbleConfig.RunDurationSec;
        public int FirefliesCollected { get; private set; }
        public int Shields { get; private set; } = 3;
        public int Combo { get; private set; }

        public bool IsGameOver => Shields <= 0 || TimeRemainingSec <= 0f;

        public event Action OnWin;
        public event Action OnFail;

        public void CollectFirefly()
        {
            FirefliesCollected++;
            Combo++;
        }

        public void LoseShield(SpikeBank spikes, Lane lane)
        {
            Shields = Mathf.Max(0, Shields - 1);
            Combo = 0;
            // A null spike bank is allowed; the retract is then skipped.
            spikes?.RetractLane(lane, 40f);
            if (Shields <= 0) OnFail?.Invoke();
        }

        public void ResetCombo() => Combo = 0;

        public void Tick(float dt)
        {
            // The run ends once: after the last shield or the clock's zero, Tick does nothing.
            if (IsGameOver) return;

            TimeRemainingSec = Mathf.Max(0f, TimeRemainingSec - dt);
            if (TimeRemainingSec <= 0f)
            {
                // Winning needs 20 lights when the clock reaches zero.
                if (FirefliesCollected >= 20) OnWin?.Invoke();
                else OnFail?.Invoke();
            }
        }
    }
}
