/*
 * Runs five timed bouts. FIGHT or LUNGE counts a 40 s clock down and ends the bout on a stability
 * loss, when no imps are left or on time out. BOUT_END holds for 2 s and then leads to the next
 * BOUT_INTRO, or to RESULTS after the fifth bout. BOUT_INTRO holds for 2 s before StartFight
 * refills the clock. A game-over flag overrides all of this on any step.
 */
using System;
using UnityEngine;

namespace DalroLin.Chapter4.WeebleSumo
{
    /// <summary>
    /// Controls transitions between bouts: INTRO -> BOUT -> BOUT_END -> RESULTS.
    /// </summary>
    public class BoutStateMachine
    {
        public BoutState CurrentState { get; private set; }
        public int CurrentBout { get; private set; } = 1;
        public float BoutClock { get; private set; } = 40f;
        public float StateTimer { get; private set; }

        public event Action<BoutState> OnStateChanged;

        public void TransitionTo(BoutState next)
        {
            CurrentState = next;
            StateTimer = 0f;
            OnStateChanged?.Invoke(next);
        }

        public void StartFight()
        {
            BoutClock = 40f;
            TransitionTo(BoutState.FIGHT);
        }

        public void Step(float dt, bool isBoutLost, bool isGameOver, int impsRemaining)
        {
            StateTimer += dt;

            // Checked before any state logic, so once game over is reported the machine stays in
            // GAME_OVER and only StateTimer advances.
            if (isGameOver)
            {
                if (CurrentState != BoutState.GAME_OVER)
                {
                    TransitionTo(BoutState.GAME_OVER);
                }
                return;
            }

            if (CurrentState == BoutState.FIGHT || CurrentState == BoutState.LUNGE)
            {
                // At 60 frames per second the clock reaches zero after about 2400 frames of FIGHT
                // or LUNGE.
                BoutClock -= dt;

                if (isBoutLost)
                {
                    TransitionTo(BoutState.BOUT_END);
                }
                else if (impsRemaining <= 0 || BoutClock <= 0f)
                {
                    TransitionTo(BoutState.BOUT_END);
                }
            }
            else if (CurrentState == BoutState.BOUT_END)
            {
                if (StateTimer >= 2.0f)
                {
                    if (CurrentBout >= 5)
                    {
                        TransitionTo(BoutState.RESULTS);
                    }
                    else
                    {
                        // CurrentBout counts from 1 to 5 and is never lowered here.
                        CurrentBout++;
                        TransitionTo(BoutState.BOUT_INTRO);
                    }
                }
            }
            else if (CurrentState == BoutState.BOUT_INTRO)
            {
                if (StateTimer >= 2.0f)
                {
                    StartFight();
                }
            }
        }
    }
}
