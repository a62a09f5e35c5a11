/*
 * Scene component that owns one instance of each reactor subsystem. Each frame it advances heat
 * and shield radius from the current grip pressure; the other subsystems are only created here.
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

        /// <summary>
        /// Both steps read GripSolver.Pressure as last set by SolveAperture. Until that runs,
        /// pressure stays 0, which Step treats as full cooling and UpdateShield as the minimum 40
        /// mm radius. Neither step depends on the other's result.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;

            // Core Heat tick
            HeatSystem.Step(GripSolver.Pressure, dt);

            // Shield radius tick
            ShieldController.UpdateShield(GripSolver.Pressure, dt);
        }
    }
}
