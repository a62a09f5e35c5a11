/*
 * Sequences five tides. RUB waits for the tide to finish and TIDE_END holds for 2 s. After that, a
 * 1.5 s TIDE_INTRO leads into the next tide, or, after the fifth, the machine ends in COMPASS with
 * four or more recorded constellations and in GRAND_END otherwise. StartTide moves straight to RUB
 * from any state.
 */
using System;
using UnityEngine;

namespace DalroLin.Chapter4.WorryStoneSpirit
{
    /// <summary>
    /// Controls the state transitions of Worry Stone Spirit: INTRO -> RUB -> TIDE_END -> GRAND_END.
    /// </summary>
    public class TideStateMachine
    {
        public TideState CurrentState { get; private set; }
        public int RecordedConstellations { get; private set; }
        public int CurrentTide { get; private set; } = 1;
        public float StateTimer { get; private set; }

        public event Action<TideState> OnStateChanged;

        public void TransitionTo(TideState next)
        {
            CurrentState = next;
            // Every transition restarts StateTimer, which the hold durations are measured from.
            StateTimer = 0f;
            OnStateChanged?.Invoke(next);
        }

        public void StartTide()
        {
            TransitionTo(TideState.RUB);
        }

        public void RecordConstellation()
        {
            // The count spans all tides and is only read after the fifth.
            RecordedConstellations++;
        }

        public void Step(float dt, bool tideFinished)
        {
            StateTimer += dt;

            if (CurrentState == TideState.RUB)
            {
                if (tideFinished)
                {
                    TransitionTo(TideState.TIDE_END);
                }
            }
            else if (CurrentState == TideState.TIDE_END)
            {
                if (StateTimer >= 2.0f)
                {
                    // COMPASS and GRAND_END have no branch in Step, so once reached they stay.
                    if (CurrentTide >= 5)
                    {
                        TransitionTo(RecordedConstellations >= 4 ? TideState.COMPASS : TideState.GRAND_END);
                    }
                    else
                    {
                        CurrentTide++;
                        TransitionTo(TideState.TIDE_INTRO);
                    }
                }
            }
            else if (CurrentState == TideState.TIDE_INTRO)
            {
                if (StateTimer >= 1.5f)
                {
                    StartTide();
                }
            }
        }
    }
}
