/*
 * Scene component that builds the harvest subsystems, seeds the meadow and starts the season in
 * Awake. Each frame it ticks the resolver's stun and advances the season with the sphere's current
 * mass. When a ball is bound, it also copies the ball's pose, pauses the season while the ball is
 * lifted off the tray, steps the meadow from its ground position on the board and tests every
 * entity for capture, breaking a chain that has timed out. Feedback events become LastCue. Once
 * the season has ended nothing more is captured.
 */
using UnityEngine;

namespace DalroLin.Chapter4.KatamariHarvest
{
    /// <summary>
    /// KatamariHarvestRig orchestrates all KatamariHarvest subsystems every Unity frame.
    /// </summary>
    public class KatamariHarvestRig : MonoBehaviour
    {
        [Header("Transforms")]
        [SerializeField] private Transform ballTransform;
        [SerializeField] private Transform trayTransform;
        [SerializeField] private Transform palmTransform;

        public PropTracker PropTracker { get; private set; }
        public PalmContact PalmContact { get; private set; }
        public TwoSurfaceKinematics Kinematics { get; private set; }
        public StrokeAnalyzer StrokeAnalyzer { get; private set; }
        public StickySphere Sphere { get; private set; }
        public MeadowDirector Meadow { get; private set; }
        public HarvestResolver Resolver { get; private set; }
        public SeasonStateMachine FSM { get; private set; }
        public FeedbackRouter Feedback { get; private set; }
        /// <summary>
        /// Clip name of the last feedback event the router looked up.
        /// </summary>
        public string LastCue { get; private set; }

        private void Awake()
        {
            PropTracker = new PropTracker();
            PalmContact = new PalmContact();
            Kinematics = new TwoSurfaceKinematics();
            StrokeAnalyzer = new StrokeAnalyzer();
            Sphere = new StickySphere();
            Meadow = new MeadowDirector();
            Resolver = new HarvestResolver();
            FSM = new SeasonStateMachine();
            Feedback = new FeedbackRouter();

            // Pre-generate all entities
            Meadow.Initialize(60, 16, 5, 4);
            FSM.StartSeason(700f);
            Resolver.OnFeedback += Cue;
            FSM.OnFeedback += Cue;
        }

        /// <summary>
        /// The ball's x and z in metres on the board become a 2D ground position in mm, with height
        /// dropped. For example, (0.12, 0.9, −0.05) gives (120, −50), the same unit HarvestResolver
        /// compares against RadiusMm.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;

            // Tick harvest resolver timers
            Resolver.Update(dt);

            // Tick season FSM
            FSM.Tick(dt, Sphere.Mass);

            // Sync tracking properties and simulation directly from physical transforms
            if (ballTransform != null && FSM.State == SeasonState.InSeason)
            {
                // Without a bound ball, neither the pose nor the meadow is updated this frame.
                PropTracker.Position = ballTransform.position;
                PropTracker.Rotation = ballTransform.rotation;

                // Map physical transform position on the board (the rig's root) to 2D ground arc
                // length (mm). Since physical 1m represents 1000mm
                Vector3 onBoard = transform.InverseTransformPoint(ballTransform.position);
                Vector2 spherePos2D = new Vector2(onBoard.x * 1000f, onBoard.z * 1000f);
                // A ball whose centre is more than its diameter above the board is off the tray.
                FSM.SetOffTray(onBoard.y > ballTransform.lossyScale.y);

                // Step the meadow with the current sphere position
                Meadow.Update(dt, spherePos2D);

                // A chain breaks once no capture follows within the chain timeout.
                if (Resolver.Chain > 0 && Time.time - Resolver.LastCaptureTime > KatamariHarvestConfig.ChainTimeoutSec) Resolver.ResetChain();
                if (FSM.IsOffTray) return;
                var entities = Meadow.Entities;
                for (int i = 0; i < entities.Count; i++) Resolver.CheckCapture(Sphere, spherePos2D, entities[i], Time.time);
            }
        }

        private void Cue(FeedbackEvent e) => LastCue = Feedback.GetClipName(e);
    }
}
