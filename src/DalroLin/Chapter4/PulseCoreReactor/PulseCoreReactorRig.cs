/*
 * Scene component that owns one instance of each reactor subsystem. Each frame it tracks the core,
 * takes the thumb and index tips' reach into it as the aperture for the grip, advances heat and
 * shield radius from the grip pressure, locks the shield out for 2 s on overheat, records squeeze
 * cycles and, every 2.5 s while the threat stream is active, resolves a beam or a bomb against the
 * shield. A block scores 100 and a valid heartbeat cycle 50; hits damage the core, and the stream
 * stops when the core is breached.
 */
using UnityEngine;

namespace DalroLin.Chapter4.PulseCoreReactor
{
    /// <summary>
    /// PulseCoreReactorRig is the top-level scene orchestrator MonoBehaviour for the Pulse Core Reactor.
    /// It steps the deterministic simulation subsystems every frame.
    /// </summary>
    public class PulseCoreReactorRig : MonoBehaviour
    {
        [Header("Physical Transforms")]
        [SerializeField] private Transform? coreTransform = null;
        [SerializeField] private Transform? thumbTipTransform = null;
        [SerializeField] private Transform? indexTipTransform = null;

        [Header("Core Systems")]
        public readonly PropTracker PropTracker = new();
        public readonly GripSolver GripSolver = new();
        public readonly DeformationModel DeformationModel = new();
        public readonly ShieldController ShieldController = new();
        public readonly HeatSystem HeatSystem = new();
        public readonly RhythmClassifier RhythmClassifier = new();
        public readonly ThreatDirector ThreatDirector = new();
        public readonly ThreatResolver ThreatResolver = new();
        public readonly ScoreSystem ScoreSystem = new();
        public readonly CoreStateMachine CoreStateMachine = new();
        public readonly FeedbackRouter FeedbackRouter = new();

        public float GripForceN;
        public float LockoutTimer;
        public float ThreatTimer = 2.5f;
        public ThreatType LastThreat;
        public bool LastThreatBlocked;

        // Squeeze phase (0 open, 1 pressing, 2 holding, 3 releasing) and the phase times (s).
        private int _phase;
        private float _press, _hold, _release;

        /// <summary>
        /// Both steps read GripSolver.Pressure as last set by SolveAperture. Until that runs,
        /// pressure stays 0, which Step treats as full cooling and UpdateShield as the minimum 40
        /// mm radius. Neither step depends on the other's result.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            if (CoreStateMachine.IsGameOver || coreTransform == null) return;

            // Grip: the tips' distances to the core's centre, scaled so that both on its surface
            // read the undeformed 64 mm aperture.
            PropTracker.SetPose(coreTransform.position, coreTransform.rotation);
            float diameter = coreTransform.lossyScale.x;
            if (thumbTipTransform != null && indexTipTransform != null && diameter > 0f)
                GripSolver.SolveAperture((Vector3.Distance(thumbTipTransform.position, PropTracker.Position)
                    + Vector3.Distance(indexTipTransform.position, PropTracker.Position)) / diameter * PulseCoreReactorConfig.UndeformedApertureMm);
            GripForceN = DeformationModel.ComputeForce(GripSolver.DeltaMm);
            float p = GripSolver.Pressure;

            // Core Heat tick
            HeatSystem.Step(p, dt);
            if (HeatSystem.IsOverheated && !ShieldController.IsLockedOut)
            {
                ShieldController.SetLockout(true);
                LockoutTimer = PulseCoreReactorConfig.OverheatLockoutSec;
            }
            else if (ShieldController.IsLockedOut && (LockoutTimer -= dt) <= 0f)
            {
                ShieldController.SetLockout(false);
            }

            // Shield radius tick
            ShieldController.UpdateShield(p, dt);

            // Heartbeat: pressing until half pressure, holding above it, releasing to open.
            if (_phase == 0 && p > 0f) { _phase = 1; _press = _hold = _release = 0f; }
            if (_phase == 1) { _press += dt; if (p >= 0.5f) _phase = 2; else if (p <= 0f) _phase = 0; }
            else if (_phase == 2) { _hold += dt; if (p < 0.5f) _phase = 3; }
            else if (_phase == 3)
            {
                _release += dt;
                if (p >= 0.5f) _phase = 2;
                else if (p <= 0f)
                {
                    _phase = 0;
                    if (RhythmClassifier.RecordCycle(_press, _hold, _release)) ScoreSystem.AddScore(50);
                }
            }

            // Threat stream: a beam as wide as a random shield radius, or a bomb.
            if (!ThreatDirector.IsActive || (ThreatTimer -= dt) > 0f) return;
            ThreatTimer = 2.5f;
            int damage;
            LastThreat = Random.Range(0, 2) == 0 ? ThreatType.Beam : ThreatType.Bomb;
            LastThreatBlocked = LastThreat == ThreatType.Beam
                ? ThreatResolver.ResolveBeam(ShieldController.RadiusMm, Random.Range(PulseCoreReactorConfig.ShieldMinRadiusMm, PulseCoreReactorConfig.ShieldMaxRadiusMm), out damage)
                : ThreatResolver.ResolveBomb(ShieldController.Density, out damage);
            if (LastThreatBlocked) ScoreSystem.AddScore(100);
            else CoreStateMachine.ApplyDamage(damage);
            if (CoreStateMachine.IsGameOver) ThreatDirector.IsActive = false;
        }
    }
}
