/*
 * Simulates the bolt-shooting game: bolt speed and flight time from launch energy, a hit test that
 * leads a drifting target, and a grip monitor for the ball cradle. The rig builds its models on
 * Awake, sets up eight targets and starts the run. Each frame it advances target drift, updates
 * charge from the tracer and the cradle state, and ticks the run state machine, then copies the
 * ball's pose.
 */
using UnityEngine;

namespace DalroLin.Chapter4.EquatorialParticleRing
{
    /// <summary>
    /// BoltFlight: bolt speed, flight time and impact against a drifting target.
    /// </summary>
    public class BoltFlight
    {
        public static float ComputeVelocity(float energy)
        {
            // Speed rises linearly with energy: energy 20 gives 284 mm/s.
            return 180f + 5.2f * energy;
        }

        public static float ComputeFlightTime(float distanceMm, float energy)
        {
            float velocity = ComputeVelocity(energy);
            // Example: 284 mm at energy 20 takes 1 s.
            return distanceMm / velocity;
        }

        public static ImpactResult EvaluateImpact(float launchBearingDeg, float energy, Target target)
        {
            // Energy below the target's toughness bounces before any aim check.
            if (energy < target.Toughness)
                return ImpactResult.Bounce;

            // Compare with where the target will be when the bolt arrives
            float flightTime = ComputeFlightTime(target.DistanceMm, energy);
            // The target is led by its drift over the flight time, and DeltaAngle wraps the
            // difference. A target at azimuth 10 drifting 5 deg/s over a 1 s flight is expected at
            // 15, so a bearing of 17 is off by 2.
            float errorDeg = Mathf.Abs(Mathf.DeltaAngle(target.AzimuthDeg + target.DriftDegS * flightTime, launchBearingDeg));

            // With half-width 1, an error of 2 is past the 1.4 hit band but inside the 2.5 graze
            // band, so that shot grazes.
            if (errorDeg <= target.HalfWidthDeg + 0.4f)
                return ImpactResult.Hit;

            if (errorDeg <= target.HalfWidthDeg + 1.5f)
                return ImpactResult.Graze;

            return ImpactResult.Miss;
        }
    }

    /// <summary>
    /// CradleMonitor: grip state from contact count and prop spin.
    /// </summary>
    public class CradleMonitor
    {
        public CradleState State { get; private set; }
        public int CradleContactsCount { get; set; } = 3;

        public void SetState(CradleState state)
        {
            State = state;
        }

        public void UpdateGrip(float propAngularSpeedDegS)
        {
            // Lost contacts take priority over spin: with fewer than two contacts the state is
            // Dropped even while spinning.
            if (CradleContactsCount < 2)
            {
                State = CradleState.Dropped;
                return;
            }

            // Above 30 deg/s of prop spin the grip slips; exactly 30 still counts as held.
            if (propAngularSpeedDegS > 30f)
            {
                State = CradleState.Slip;
                return;
            }

            State = CradleState.Held;
        }
    }

    /// <summary>
    /// EquatorialParticleRingRig: creates the ring models, runs the game and follows the ball.
    /// </summary>
    public class EquatorialParticleRingRig : MonoBehaviour
    {
        [Header("Transforms")]
        [SerializeField] private Transform ballTransform;
        [SerializeField] private Transform dominantHandTransform;
        [SerializeField] private Transform nonDominantHandTransform;

        public PropTracker PropTracker { get; private set; }
        public CradleMonitor Cradle { get; private set; }
        public EquatorTracer Tracer { get; private set; }
        public RingCharge Charge { get; private set; }
        public LaunchSolver Launch { get; private set; }
        public TargetDirector Targets { get; private set; }
        public RunScoring Scoring { get; private set; }
        public RunStateMachine FSM { get; private set; }
        public FeedbackRouter Feedback { get; private set; }

        private void Awake()
        {
            this.PropTracker = new PropTracker();
            Cradle = new CradleMonitor();
            Tracer = new EquatorTracer();
            Charge = new RingCharge();
            Launch = new LaunchSolver();
            Targets = new TargetDirector();
            Scoring = new RunScoring();
            FSM = new RunStateMachine();
            Feedback = new FeedbackRouter();

            Targets.InitializeTargets(8);
            FSM.StartRun();
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            Targets.UpdateDrift(dt);
            // Charge reads the cradle state as last set, since neither UpdateGrip nor SetState is
            // called in this method.
            Charge.Update(dt, Tracer, Cradle.State);
            FSM.Tick(dt, Charge, Scoring);

            if (ballTransform != null)
            {
                this.PropTracker.Position = ballTransform.position;
                this.PropTracker.Rotation = ballTransform.rotation;
            }
        }
    }
}
