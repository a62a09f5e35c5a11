/*
 * Scene component that builds the seance subsystems in Awake and starts the first 75-second round
 * at once. Each frame it turns the palms into hand sensors, advances the fog, spawns a thief every
 * escape period of the round, advances the thieves, then the round timer, judges a fingertip's
 * touch on the orb as a tap, and finally syncs the orb's pose. Feedback events become LastCue.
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
        [SerializeField] private Transform rightIndexTipTransform;

        public PropTracker PropTracker { get; private set; }
        public HandShell HandShell { get; private set; }
        public FogField FogField { get; private set; }
        public ThiefDirector ThiefDirector { get; private set; }
        public TapJudge TapJudge { get; private set; }
        public SeanceScoring Scoring { get; private set; }
        public RoundStateMachine FSM { get; private set; }
        public FeedbackRouter Feedback { get; private set; }
        /// <summary>
        /// Clip name of the last feedback event the router looked up.
        /// </summary>
        public string LastCue { get; private set; }

        private float _spawnClock = MysticSeerConfig.EscapeDurationSec;
        private int _nextThief;
        private bool _touching;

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
            ThiefDirector.OnThiefRevealed += t => Cue(FeedbackEvent.ThiefReveal);
            ThiefDirector.OnThiefEscaped += t => Cue(FeedbackEvent.ThiefEscapes);
            ThiefDirector.OnThiefBanished += t => Cue(FeedbackEvent.Banish);
            FSM.OnRoundClear += () => Cue(FeedbackEvent.RoundClear);
        }

        private void Update()
        {
            float dt = Time.deltaTime;

            // Order matters here. Thieves sample fog that has already been cleared this frame, and
            // the round machine then sees any escape or game over this frame produced. No aura
            // list is passed, so Tick adds no thief boost.
            if (orbTransform != null)
            {
                // Each palm is a sensor in its direction from the orb, standing off the surface.
                HandShell.ClearSensors();
                Sense(leftHandTransform);
                Sense(rightHandTransform);
            }
            FogField.Tick(dt, HandShell);
            // A hidden thief comes every escape period while the round runs, the first at once.
            _spawnClock += dt;
            if (FSM.State == RoundState.Active && _spawnClock >= MysticSeerConfig.EscapeDurationSec)
            {
                _spawnClock = 0f;
                Vector3 dir = Random.onUnitSphere;
                dir.y = Mathf.Abs(dir.y);
                ThiefDirector.SpawnThief(_nextThief++, dir);
            }
            ThiefDirector.Tick(dt, FogField);
            FSM.Tick(dt, ThiefDirector, FogField);

            if (orbTransform != null)
            {
                // A fingertip coming within the tap height of the orb's surface is one tap.
                if (rightIndexTipTransform != null)
                {
                    Vector3 d = rightIndexTipTransform.position - orbTransform.position;
                    float heightMm = d.magnitude * 1000f - OrbRadiusMm();
                    bool touching = heightMm <= MysticSeerConfig.MaxTapHeightMm;
                    if (touching && !_touching && FSM.State == RoundState.Active)
                    {
                        bool hit = TapJudge.JudgeTap(new TapEvent { Direction = d, HeightMm = heightMm }, ThiefDirector, FogField, Scoring);
                        if (!hit) Cue(FeedbackEvent.WrongTap);
                    }
                    _touching = touching;
                }
                // CheckRestDisc runs every frame, so the rest flag compares against last frame's
                // position.
                PropTracker.CheckRestDisc(orbTransform.position);
                PropTracker.Rotation = orbTransform.rotation;
            }
        }

        private float OrbRadiusMm() => orbTransform.lossyScale.x * 500f;

        private void Sense(Transform palm)
        {
            if (palm == null) return;
            Vector3 d = palm.position - orbTransform.position;
            HandShell.AddSensor(d, Mathf.Max(0f, d.magnitude * 1000f - OrbRadiusMm()));
        }

        private void Cue(FeedbackEvent e) => LastCue = Feedback.GetClipName(e);
    }
}
