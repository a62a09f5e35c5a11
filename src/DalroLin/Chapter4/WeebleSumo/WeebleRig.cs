/*
 * Builds the sumo game's models in Awake, starts the first bout and steps them each frame in
 * order. A palm pressed into the sumo charges a lunge that its release launches. Tilt and slide
 * physics run first, a topple costs stability, and a sliding belly bumps the imps it reaches;
 * then the imps step against the slide position. Stability regain comes after the imps, so a
 * push this frame lowers the value before regain. The bout state machine, which counts only the
 * imps still alive, and the combo timer follow, and last the belt is placed from slide
 * position and tilt. Each fight spawns its imps around the ring with stability reset, and the
 * models' events score and reach the feedback router.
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
        public Transform palmTransform;
        public Transform beltTransform;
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

        // Each fight brings ImpsPerBout imps, evenly spaced ImpSpawnRadiusM from the ring's centre;
        // the folder moves and resolves imps but does not say how many come.
        const int ImpsPerBout = 4;
        const float ImpSpawnRadiusM = 0.1f;
        private bool _toppled;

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

            Imps.OnRingOut += imp => { Combo.RegisterRingOut(); Feedback.Emit(WeebleEvent.ImpRingOut); };
            Imps.OnImpPushed += () => Feedback.Emit(WeebleEvent.ImpPushedSumo);
            Belly.OnImpBumped += theta => { Combo.RegisterBump(theta); Feedback.Emit(WeebleEvent.ImpBumped); };
            Stability.OnBoutLost += () => Feedback.Emit(WeebleEvent.StabilityZero);
            Stability.OnGameOver += () => Feedback.Emit(WeebleEvent.GameOver);
            StateMachine.OnStateChanged += state =>
            {
                if (state == BoutState.BOUT_END && !Stability.IsBoutLost) Feedback.Emit(WeebleEvent.BoutWon);
                if (state != BoutState.FIGHT) return;
                Stability.Reset();
                for (int i = 0; i < ImpsPerBout; i++)
                {
                    float a = i * 2f * Mathf.PI / ImpsPerBout;
                    Imps.SpawnImp(new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * ImpSpawnRadiusM);
                }
            };
            StateMachine.StartFight();
        }

        void Update()
        {
            float dt = Time.deltaTime;
            bool fighting = StateMachine.CurrentState == BoutState.FIGHT;
            if (fighting && sumoVisual != null && palmTransform != null) ReadPress(dt);

            // Process physics integration
            Rocking.Step(dt, 0f);
            if (Rocking.IsToppled != _toppled)
            {
                if (Rocking.IsToppled) Stability.ApplyToppleLoss();
                Feedback.Emit(Rocking.IsToppled ? WeebleEvent.SumoToppled : WeebleEvent.Reseated);
                _toppled = Rocking.IsToppled;
            }
            // Runs before the imps, which take Lunge.Position as the sumo position, so a sliding
            // lunge carries the contact and push zone with it.
            Lunge.Step(dt);

            // Process Imp entity forward steps and ring-out checks; a sliding belly first bumps
            // each imp it reaches once.
            int alive = 0;
            for (int i = 0; i < Imps.Imps.Count; i++)
            {
                ImpEntity imp = Imps.Imps[i];
                if (fighting && !imp.WasBumped && Lunge.SlideVelocity != Vector3.zero)
                    Belly.CheckBump(Lunge.Position, Rocking.ThetaDeg, Lunge.VBelly(Rocking.ThetaDot), imp, out _);
                if (imp.IsAlive) alive++;
            }
            if (fighting) Imps.Step(dt, Lunge.Position, Stability, Rocking);

            // Process Stability regain and check state
            Stability.Step(dt, Rocking.ThetaDeg);

            // Update state machine
            StateMachine.Step(dt, Stability.IsBoutLost, Stability.IsGameOver, alive);

            // Update combo timer
            Combo.Step(dt);

            // Update transforms: the sumo is the player's prop, so the belt shows the slide.
            if (beltTransform != null)
            {
                beltTransform.localPosition = Lunge.Position + Vector3.up * beltTransform.localPosition.y;
                // Only tilt about X is shown; AzimuthRad is not applied to the belt.
                beltTransform.localRotation = Quaternion.Euler(Rocking.ThetaDeg, 0f, 0f);
            }
        }

        /// <summary>
        /// The palm's depth in the sumo is the press; a press starts aimed from where the palm
        /// sits, charges while held and, released, lunges the sumo away from it.
        /// </summary>
        private void ReadPress(float dt)
        {
            Vector3 local = sumoVisual.InverseTransformPoint(palmTransform.position);
            Press.ComputeForce((0.5f / local.magnitude - 1f) * Vector3.Distance(palmTransform.position, sumoVisual.position) * 1000f);
            Vector3 d = sumoVisual.parent.InverseTransformPoint(palmTransform.position) - sumoVisual.localPosition;
            if (Press.ForceN > 0f && !Press.IsCharging)
            {
                Press.StartPress(Mathf.Atan2(d.z, d.x) * Mathf.Rad2Deg);
                Feedback.Emit(WeebleEvent.PressInitiated);
            }
            Press.AccumulateCharge(dt);
            if (Press.ForceN > 0f || !Press.IsCharging) return;
            Lunge.ApplyLungeImpulse(Press.Release(), Vector3.Angle(Vector3.up, d), Press.AimAzimuthDeg, Rocking);
            Feedback.Emit(WeebleEvent.LungeExecuted);
        }
    }
}
