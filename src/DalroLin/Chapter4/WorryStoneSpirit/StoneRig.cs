/*
 * Builds the stone game's models in Awake and advances them once per frame in a fixed order, then
 * copies the tracked pose onto the stone visual. The state machine reads the tide's completion
 * after the tide step, so RUB gives way to TIDE_END on the same frame the tide ends.
 */
using UnityEngine;

namespace DalroLin.Chapter4.WorryStoneSpirit
{
    /// <summary>
    /// Creates the Worry Stone Spirit models and steps them each frame.
    /// </summary>
    public class StoneRig : MonoBehaviour
    {
        public Transform stoneVisual;
        public PropTracker Tracker;
        public AbrasionField Field;
        public ThumbKinematics Thumb;
        public FragmentField Fragments;
        public TideController Tide;
        public TideStateMachine StateMachine;
        public ScoreCombo Combo;
        public FeedbackRouter Feedback;

        void Awake()
        {
            Tracker = new PropTracker();
            Field = new AbrasionField();
            Thumb = new ThumbKinematics();
            Fragments = new FragmentField();
            Tide = new TideController();
            StateMachine = new TideStateMachine();
            Combo = new ScoreCombo();
            Feedback = new FeedbackRouter();
        }

        void Update()
        {
            float dt = Time.deltaTime;

            // 1. Update physics
            Thumb.Step(dt, 0f);
            // The thumb step above gets speed 0, so only pressure above 0.5 N can harden it. The
            // tide runs before the reveal check, so a fragment the front reaches this frame is
            // already lost and cannot be revealed.
            Tide.Step(dt, Fragments);

            // 2. Check for fragment reveals
            Fragments.CheckReveals(Field);

            // 3. Update State Machine
            StateMachine.Step(dt, Tide.IsCompleted);

            // 4. Update combos
            Combo.Step(dt);

            // Update visual transform
            if (stoneVisual != null)
            {
                // Position and Rotation come straight from the tracker fields and are set as local
                // values under the visual's parent.
                stoneVisual.localPosition = Tracker.Position;
                stoneVisual.localRotation = Tracker.Rotation;
            }
        }
    }
}
