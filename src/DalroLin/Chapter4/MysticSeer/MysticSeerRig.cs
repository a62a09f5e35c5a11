/*
 * Scene component that builds the seance subsystems in Awake and starts the first 75-second round
 * at once. Each frame it advances the fog, then the thieves, then the round timer, and finally
 * syncs the orb's pose.
 */
using UnityEngine;

namespace DalroLin.Chapter4.MysticSeer
{
    /// <summary>
    /// MysticSeerRig orchestrates all MysticSeer subsystems every Unity frame.
    /// </summary>
    public class MysticSeerRig : MonoBehaviour
    {
        [Header("Transforms")]
        [SerializeField] private Transform orbTransform;
        [SerializeField] private Transform leftHandTransform;
        [SerializeField] private Transform rightHandTransform;

        public PropTracker PropTracker { get; private set; }
        public HandShell HandShell { get; private set; }
        public FogField FogField { get; private set; }
        public ThiefDirector ThiefDirector { get; private set; }
        public TapJudge TapJudge { get; private set; }
        public SeanceScoring Scoring { get; private set; }
        public RoundStateMachine FSM { get; private set; }
        public FeedbackRouter Feedback { get; private set; }

        private void Awake()
        {
            PropTracker = new PropTracker();
            HandShell = new HandShell();
            FogField = new FogField(0.9f);
            ThiefDirector = new ThiefDirector();
            TapJudge = new TapJudge();
            Scoring = new SeanceScoring();
            FSM = new RoundStateMachine();
            Feedback = new FeedbackRouter();

            FSM.StartRound();
        }

        private void Update()
        {
            float dt = Time.deltaTime;

            // Order matters here. Thieves sample fog that has already been cleared this frame, and
            // the round machine then sees any escape or game over this frame produced. No aura
            // list is passed, so Tick adds no thief boost.
            FogField.Tick(dt, HandShell);
            ThiefDirector.Tick(dt, FogField);
            FSM.Tick(dt, ThiefDirector, FogField);

            if (orbTransform != null)
            {
                // CheckRestDisc runs every frame, so the rest flag compares against last frame's
                // position.
                PropTracker.CheckRestDisc(orbTransform.position);
                PropTracker.Rotation = orbTransform.rotation;
            }
        }
    }
}
