/*
 * Builds the sumo game's models in Awake and steps them each frame in order. Tilt and slide
 * physics run first, then the imps against the slide position. Stability regain comes after the
 * imps, so a push this frame lowers the value before regain. The bout state machine and the combo
 * timer follow, and last the sumo visual is placed from slide position and tilt.
 */
using System;
using UnityEngine;

namespace DalroLin.Chapter4.WeebleSumo
{
    /// <summary>
    /// Controls instantiation and steps of the Weebling Sumo system.
    /// </summary>
    public class WeebleRig : MonoBehaviour
    {
        public Transform sumoVisual;
        public Transform ringTransform;
        public PropTracker Tracker;
        public PressModel Press;
        public RockingBody Rocking;
        public LungeSolver Lunge;
        public BellyCollider Belly;
        public ImpDirector Imps;
        public StabilityMeter Stability;
        public BoutStateMachine StateMachine;
        public ScoreCombo Combo;
        public FeedbackRouter Feedback;

        void Awake()
        {
            Tracker = new PropTracker();
            Press = new PressModel();
            Rocking = new RockingBody();
            Lunge = new LungeSolver();
            Belly = new BellyCollider();
            Imps = new ImpDirector();
            Stability = new StabilityMeter();
            StateMachine = new BoutStateMachine();
            Combo = new ScoreCombo();
            Feedback = new FeedbackRouter();
        }

        void Update()
        {
            float dt = Time.deltaTime;

            // 1. Process physics integration
            Rocking.Step(dt, 0f);
            // Runs before the imps, which take Lunge.Position as the sumo position, so a sliding
            // lunge carries the contact and push zone with it.
            Lunge.Step(dt);

            // 2. Process Imp entity forward steps and ring-out checks
            Imps.Step(dt, Lunge.Position, Stability, Rocking);

            // 3. Process Stability regain and check state
            Stability.Step(dt, Rocking.ThetaDeg);

            // 4. Update state machine
            StateMachine.Step(dt, Stability.IsBoutLost, Stability.IsGameOver, Imps.Imps.Count);

            // 5. Update combo timer
            Combo.Step(dt);

            // Update transforms
            if (sumoVisual != null)
            {
                sumoVisual.localPosition = Lunge.Position;
                // Only tilt about X is shown; AzimuthRad is not applied to the visual.
                sumoVisual.localRotation = Quaternion.Euler(Rocking.ThetaDeg, 0f, 0f);
            }
        }
    }
}
