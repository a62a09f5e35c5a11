/*
 * Runs one timed round. StartRound sets a 75-second clock and marks the round active. Tick counts
 * the clock down and ends the round on a thief game over or at time out. Once State leaves Active,
 * Tick does nothing until StartRound runs again, so the round never clears before time runs out.
 */
using System;
using UnityEngine;

namespace DalroLin.Chapter4.MysticSeer
{
    /// <summary>
    /// RoundStateMachine manages the round lifecycle, timer, and state transitions.
    /// </summary>
    public class RoundStateMachine
    {
        public RoundState State { get; private set; }
        public float TimeRemainingSec { get; private set; } = MysticSeerConfig.RoundDurationSec;

        public event Action OnRoundClear;
        public event Action OnGameOver;

        public void StartRound()
        {
            TimeRemainingSec = MysticSeerConfig.RoundDurationSec;
            State = RoundState.Active;
        }

        public void Tick(float dt, ThiefDirector thiefDirector, FogField fog)
        {
            if (State != RoundState.Active) return;

            TimeRemainingSec = Mathf.Max(0f, TimeRemainingSec - dt);

            if (thiefDirector.IsGameOver)
            {
                State = RoundState.GameOver;
                OnGameOver?.Invoke();
                return;
            }

            // At time out, every thief still hidden or revealed is forced to escape, and each
            // escape adds a fog burst. The round clears only if no thief was left and none escaped
            // at any point. For example, one mid-round escape makes the time out a game over even
            // if the rest were banished. A round with no thieves clears.
            if (TimeRemainingSec <= 0f)
            {
                bool anyHiddenOrRevealed = false;
                for (int i = 0; i < thiefDirector.Thieves.Count; i++)
                {
                    var t = thiefDirector.Thieves[i];
                    if (t.State == ThiefState.Hidden || t.State == ThiefState.Revealed)
                    {
                        thiefDirector.EscapeThief(t, fog);
                        anyHiddenOrRevealed = true;
                    }
                }

                if (thiefDirector.IsGameOver)
                {
                    State = RoundState.GameOver;
                    OnGameOver?.Invoke();
                    return;
                }

                if (!anyHiddenOrRevealed && thiefDirector.EscapeCount == 0)
                {
                    State = RoundState.RoundClear;
                    OnRoundClear?.Invoke();
                }
                else
                {
                    State = RoundState.GameOver;
                    OnGameOver?.Invoke();
                }
            }
        }
    }
}
