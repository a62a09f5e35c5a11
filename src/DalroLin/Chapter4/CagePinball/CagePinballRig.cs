/*
 * Unity component that owns one instance of each pinball subsystem. At start it solves the tray
 * plane and the cage from the board, and once the tray's reseat window closes the session plays.
 * Each frame it tracks the ball in tray millimetres, maps the five fingertips as bumpers that
 * score when they strike the ball, breaks the crystal the ball reaches on the cage wall, and
 * costs a life on each escape past the grace period, until every crystal is broken or no life is
 * left.
 */
using UnityEngine;

namespace DalroLin.Chapter4.CagePinball
{
    // Physical elements driving tracking and simulation.
    public class CagePinballRig : MonoBehaviour
    {
        [Header("Physical Elements")]
        [SerializeField] private Transform ballTransform;
        [SerializeField] private Transform trayTransform;
        [SerializeField] private Transform cageRingTransform;
        [SerializeField] private Transform[] fingerTipTransforms;

        // Managers
        [Header("Core Systems")]
        public readonly PropTracker PropTracker = new PropTracker();
        public readonly TrayFrame TrayFrame = new TrayFrame();
        public readonly CageFitter CageFitter = new CageFitter();
        public readonly FingertipMap FingertipMap = new FingertipMap();
        public readonly BumperSystem BumperSystem = new BumperSystem();
        public readonly PinballSystem PinballSystem = new PinballSystem();
        public readonly CrystalRing CrystalRing = new CrystalRing();
        public readonly BallPhysics BallPhysics = new BallPhysics();
        public readonly ScoreService ScoreService = new ScoreService();
        public readonly FeedbackDirector FeedbackDirector = new FeedbackDirector();
        public readonly SessionFSM SessionFSM = new SessionFSM();

        /// <summary>
        /// Points for breaking one crystal.
        /// </summary>
        private const int CrystalPoints = 500;
        private readonly float[] _tipDistMm = new float[5];

        private void Start()
        {
            if (ballTransform == null) return;
            Transform board = ballTransform.parent;
            TrayFrame.ReSolvePlane(board.up, board.position);
            if (cageRingTransform != null) CageFitter.SetCage(Vector2.zero, cageRingTransform.lossyScale.x * 500f);
            PropTracker.SetPose(Tray(ballTransform.position), Vector3.zero);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            bool seating = TrayFrame.IsReSeating;
            TrayFrame.Step(dt);
            if (ballTransform == null || dt <= 0f) return;
            if (seating && !TrayFrame.IsReSeating && SessionFSM.Phase == SessionPhase.ConfigDesk) SessionFSM.StartSession();

            Vector3 ball = Tray(ballTransform.position);
            Vector3 velocity = (ball - PropTracker.Position) / dt;
            // SetPose also resets the ghost to this position and marks the ball tracked, so the
            // tracker reads as tracked on every frame the transform is set.
            PropTracker.SetPose(ball, velocity);
            BallPhysics.Step(velocity, dt);
            if (SessionFSM.Phase != SessionPhase.Playing && SessionFSM.Phase != SessionPhase.EscapeGrace) return;

            // A fingertip striking the ball's surface fast enough is a bumper hit.
            float radiusMm = ballTransform.lossyScale.x * 500f;
            for (int i = 0; fingerTipTransforms != null && i < fingerTipTransforms.Length && i < 5; i++)
            {
                Vector3 tip = Tray(fingerTipTransforms[i].position);
                FingertipMap.UpdateFingertip(i, new Vector2(tip.x, tip.z));
                float dist = Vector3.Distance(tip, ball);
                if (dist <= radiusMm && _tipDistMm[i] > radiusMm && BumperSystem.TryHitBumper(i, (_tipDistMm[i] - dist) / dt, Time.time, out float impulse))
                {
                    ScoreService.AddBumperScore(BumperSystem.Multiplier);
                    FeedbackDirector.SpawnParticles((int)impulse);
                }
                _tipDistMm[i] = dist;
            }

            // The ball at the cage wall breaks the crystal slot it lies on.
            Vector2 flat = new Vector2(ball.x, ball.z);
            if (Vector2.Distance(flat, CageFitter.CageCenter) >= CageFitter.CageRadiusMm)
            {
                float angle = Mathf.Atan2(flat.y - CageFitter.CageCenter.y, flat.x - CageFitter.CageCenter.x) * Mathf.Rad2Deg;
                int slot = Mathf.RoundToInt(Mathf.Repeat(angle, 360f) / 45f) % CrystalRing.TotalSlots;
                if (PinballSystem.CheckCrystalHit(Mathf.DeltaAngle(angle, slot * 45f)) && CrystalRing.BreakSlot(slot))
                {
                    ScoreService.AddCrystalScore(CrystalPoints);
                    if (CrystalRing.BrokenCount == CrystalRing.TotalSlots) SessionFSM.EndRound();
                }
            }

            if (CageFitter.EvaluateEscape(flat, dt) == EscapeState.Escape)
            {
                ScoreService.LoseLife();
                if (ScoreService.Lives == 0) SessionFSM.GameOver();
                else
                {
                    CageFitter.StartGrace();
                    SessionFSM.SetGrace();
                }
            }
            else if (SessionFSM.Phase == SessionPhase.EscapeGrace && CageFitter.GraceTimerSec <= 0f)
            {
                SessionFSM.StartSession();
            }
        }

        // Millimetres on the tray, from its origin.
        private Vector3 Tray(Vector3 world)
        {
            return (world - TrayFrame.Origin) * 1000f;
        }
    }
}
