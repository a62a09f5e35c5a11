/*
 * Simulates the bolt-shooting game: bolt speed and flight time from launch energy, a hit test that
 * leads a drifting target, and a grip monitor for the ball cradle. The rig builds its models on
 * Awake, sets up eight targets and starts the run. Each frame it advances target drift, reads the
 * cradle from the hand on the ball, traces and fires from a fingertip on its equator, updates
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
        [SerializeField] private Transform traceFingerTransform;
        [SerializeField] private Transform[] leftFingertipTransforms;

        public PropTracker PropTracker { get; private set; }
        public CradleMonitor Cradle { get; private set; }
        public EquatorTracer Tracer { get; private set; }
        public RingCharge Charge { get; private set; }
        public LaunchSolver Launch { get; private set; }
        public TargetDirector Targets { get; private set; }
        public RunScoring Scoring { get; private set; }
        public RunStateMachine FSM { get; private set; }
        public FeedbackRouter Feedback { get; private set; }
        /// <summary>
        /// Clip name of the last feedback event the router looked up.
        /// </summary>
        public string LastCue { get; private set; }

        private bool _tracing, _venting;
        private float _lambdaDeg;
        private Quaternion _lastRotation = Quaternion.identity;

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

        private void Start()
        {
            Charge.OnJam += () => Cue(FeedbackEvent.Overheat);
            Charge.OnVent += () => Cue(FeedbackEvent.Vent);
            FSM.OnRunClear += () => Cue(FeedbackEvent.RunClear);
        }

        /// <summary>
        /// The non-dominant palm and fingertips on the ball are the cradle's contacts and the
        /// ball's spin its slip. A fingertip on the ball's equator (within 20 degrees of latitude)
        /// traces the ring, heating it; lifting it fires when LaunchSolver allows, along the
        /// trace's tangent, against the targets. The dominant palm on the top pole vents.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            Targets.UpdateDrift(dt);
            if (ballTransform != null && dt > 0f && FSM.State == RunState.Active)
            {
                Vector3 center = ballTransform.position;
                float radiusMm = ballTransform.lossyScale.x * 500f;
                int contacts = Touches(nonDominantHandTransform, center, radiusMm) ? 1 : 0;
                for (int i = 0; leftFingertipTransforms != null && i < leftFingertipTransforms.Length; i++)
                    if (Touches(leftFingertipTransforms[i], center, radiusMm)) contacts++;
                Cradle.CradleContactsCount = contacts;
                var before = Cradle.State;
                Cradle.UpdateGrip(Quaternion.Angle(_lastRotation, ballTransform.rotation) / dt);
                _lastRotation = ballTransform.rotation;
                if (Cradle.State != before) Cue(Cradle.State == CradleState.Held ? FeedbackEvent.CradleLocked : FeedbackEvent.GripSlip);

                bool onEquator = false;
                if (traceFingerTransform != null && Touches(traceFingerTransform, center, radiusMm))
                {
                    Vector3 d = traceFingerTransform.position - center;
                    onEquator = Mathf.Abs(Mathf.Asin(Mathf.Clamp(d.y / d.magnitude, -1f, 1f)) * Mathf.Rad2Deg) <= 20f;
                    float lambda = Mathf.Atan2(d.z, d.x) * Mathf.Rad2Deg;
                    if (onEquator && !_tracing)
                    {
                        Tracer.ResetTrace();
                        Cue(FeedbackEvent.TraceStart);
                    }
                    else if (onEquator)
                    {
                        Tracer.ProcessDisplacement(Mathf.DeltaAngle(_lambdaDeg, lambda) * Mathf.Deg2Rad * radiusMm, dt, radiusMm);
                        Charge.IntegrateHeat(Tracer.OmegaRadS, dt);
                    }
                    _lambdaDeg = lambda;
                }
                if (_tracing && !onEquator) Fire(center);
                _tracing = onEquator;

                bool venting = dominantHandTransform != null && Touches(dominantHandTransform, center, radiusMm)
                    && (dominantHandTransform.position.y - center.y) * 1000f > radiusMm * 0.8f;
                if (venting && !_venting) Charge.Vent();
                _venting = venting;
            }
            // Charge reads the cradle state set above.
            Charge.Update(dt, Tracer, Cradle.State);
            FSM.Tick(dt, Charge, Scoring);

            if (ballTransform != null)
            {
                this.PropTracker.Position = ballTransform.position;
                this.PropTracker.Rotation = ballTransform.rotation;
            }
        }

        private void Fire(Vector3 center)
        {
            float bearing = LaunchSolver.ComputeLaunchBearing(_lambdaDeg, Tracer.DirectionSign);
            Vector3 toPlayer = Camera.main != null ? Camera.main.transform.position - center : -Vector3.forward;
            if (!Launch.CanFire(Tracer.ArcLengthMm, Tracer.OmegaPeakRadS, bearing, Mathf.Atan2(toPlayer.z, toPlayer.x) * Mathf.Rad2Deg)) return;
            float energy = RingCharge.ComputeEnergy(Tracer.ArcLengthMm, Tracer.OmegaPeakRadS);
            Cue(FeedbackEvent.Fire);
            // The bolt takes the best answer any live target gives: hit, then graze, bounce, miss.
            Target best = null;
            var result = ImpactResult.Miss;
            for (int i = 0; i < Targets.Targets.Count; i++)
            {
                var t = Targets.Targets[i];
                if (t.IsDestroyed) continue;
                var r = BoltFlight.EvaluateImpact(bearing, energy, t);
                if (best == null || r < result) { best = t; result = r; }
            }
            if (result == ImpactResult.Hit) Scoring.RecordHit(best, energy);
            else if (result == ImpactResult.Graze) Scoring.RecordGraze(best, energy);
            else Scoring.BreakChain();
            Cue(result == ImpactResult.Hit ? FeedbackEvent.Hit : result == ImpactResult.Graze ? FeedbackEvent.Graze
                : result == ImpactResult.Bounce ? FeedbackEvent.Bounce : FeedbackEvent.Miss);
            Tracer.ResetTrace();
        }

        /// <summary>
        /// A transform within 12 mm of the ball's surface touches it.
        /// </summary>
        private static bool Touches(Transform t, Vector3 center, float radiusMm) =>
            t != null && Mathf.Abs(Vector3.Distance(t.position, center) * 1000f - radiusMm) <= 12f;

        private void Cue(FeedbackEvent e) => LastCue = Feedback.GetClipName(e);
    }
}
