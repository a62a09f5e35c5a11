/*
 * Runs the two-minute round clock and decides how the round ends. Tick works only while Active,
 * and both endings leave Active, so each end event fires once.
 */
using System;
using System.Linq;
using UnityEngine;
namespace DalroLin.Chapter4.EquatorialParticleRing
{
    public class RunStateMachine
    {
        public RunState State { get; private set; }
        public float TimeRemainingSec { get; private set; } = EquatorialParticleRingConfig.RunDurationSec;

        public event Action OnRunClear;
        public event Action OnGameOver;

        public void StartRun()
        {
            TimeRemainingSec = EquatorialParticleRingConfig.RunDurationSec;
            State = RunState.Active;
        }

        public void Tick(float dt, RingCharge charge, RunScoring scoring)
        {
            if (State != RunState.Active) return;

            TimeRemainingSec = Mathf.Max(0f, TimeRemainingSec - dt);

            // Jams are checked before the clock, so a fourth jam on the final frame still ends in
            // game over.
            if (charge.JamCount >= 4)
            {
                State = RunState.GameOver;
                OnGameOver?.Invoke();
                return;
            }

            if (TimeRemainingSec <= 0f)
            {
                // Clearing needs at least six hits when the clock reaches zero; fewer means game
                // over.
                if (scoring.HitsCount >= 6)
                {
                    State = RunState.RunClear;
                    OnRunClear?.Invoke();
                }
                else
                {
                    State = RunState.GameOver;
                    OnGameOver?.Invoke();
                }
            }
        }
    }
}
