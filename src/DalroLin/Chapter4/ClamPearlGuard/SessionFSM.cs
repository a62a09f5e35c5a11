/*
 * Holds one session state, starting at Idle. ChangeState accepts any state from any state without
 * checks, so callers own the order of transitions, and Reset returns to Idle.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ClamPearlGuard
{
    // Manages session states.
    public class SessionFSM
    {
        public enum State
        {
            Idle,
            Playing,
            Paused,
            Resume,
            GameOver,
            Completed
        }

        private State _currentState = State.Idle;

        public State CurrentState => _currentState;

        public void ChangeState(State newState)
        {
            _currentState = newState;
        }

        public void Reset()
        {
            _currentState = State.Idle;
        }
    }
}
