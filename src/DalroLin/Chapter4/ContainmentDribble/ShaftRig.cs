/*
 * Unity component that builds the dribble game's systems in Awake and drives them each frame.
 * Update steps the creature's fall and bounce and advances the run clock until the run is over. It
 * copies the tracked foam ball's pose into the prop model, turns a palm's press into the ball's
 * surface into a tap that launches the creature into the lane it was struck from, collects the
 * lights and hits the spikes at the creature's height, and moves the creature's transform to
 * match. Other components reach the systems through public properties that are set only in Awake.
 */
using UnityEngine;
namespace DalroLin.Chapter4.ContainmentDribble
{
    public class ShaftRig : MonoBehaviour
    {
        [Header("Transforms")]
        [SerializeField] private Transform foamBallTransform;
        [SerializeField] private Transform dragonTransform;
        [SerializeField] private Transform leftPalmTransform;
        [SerializeField] private Transform rightHandTransform;

        public PropFoam Prop { get; private set; }
        public TapClassifier TapJudge { get; private set; }
        public DragonBody Dragon { get; private set; }
        public FireflyPool Fireflies { get; private set; }
        public SpikeBank Spikes { get; private set; }
        public RunDirector Director { get; private set; }
        public FeedbackRouter Feedback { get; private set; }
        /// <summary>
        /// Clip name of the last feedback event the router looked up.
        /// </summary>
        public string LastCue { get; private set; }

        // Contact seconds (-1 while no palm is in the ball), deepest press, approach speed.
        private float _contactSec = -1f, _peakMm, _contactSpeed;
        private float _lastTapTime = -1f, _lastTapSpeed, _floorTime;
        private Lane _contactLane;
        private Vector3 _lastLeft, _lastRight;

        private void Awake()
        {
            Prop = new PropFoam();
            TapJudge = new TapClassifier();
            Dragon = new DragonBody();
            Fireflies = new FireflyPool();
            Spikes = new SpikeBank();
            Director = new RunDirector();
            Feedback = new FeedbackRouter();

            Fireflies.InitializeFireflies();
        }

        private void Start()
        {
            Director.OnWin += () => Cue(FeedbackEvent.Win);
            Director.OnFail += () => Cue(FeedbackEvent.Fail);
            if (foamBallTransform == null) return;
            Prop.RadiusMm = foamBallTransform.lossyScale.x * 500f;
            // The "dragon" alias binds the foam ball, which belongs to the player, so the creature
            // gets its own small marker on the board.
            if (dragonTransform == foamBallTransform)
            {
                dragonTransform = GameObject.CreatePrimitive(PrimitiveType.Sphere).transform;
                Destroy(dragonTransform.GetComponent<Collider>());
                dragonTransform.SetParent(foamBallTransform.parent, false);
                dragonTransform.localScale = Vector3.one * 0.02f;
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            if (Director.IsGameOver) return;
            // Physics runs before the transform is written, so the visual shows this frame's
            // height.
            Dragon.StepPhysics(dt);
            if (Dragon.HeightMm <= 0f) _floorTime = Time.time;
            Director.Tick(dt);

            // Unassigned transforms are skipped, so the rig still runs without them.
            if (foamBallTransform != null)
            {
                Prop.Position = foamBallTransform.position;
                Prop.Rotation = foamBallTransform.rotation;
                Press(dt);
            }

            var lights = Fireflies.Fireflies;
            int remaining = 0;
            for (int i = 0; i < lights.Count; i++)
            {
                if (Fireflies.CheckCollection(lights[i], Dragon.HeightMm, Dragon.TargetLane))
                {
                    Director.CollectFirefly();
                    Cue(FeedbackEvent.FireflyCollect);
                }
                if (!lights[i].IsCollected) remaining++;
            }
            // A fresh set of lights once all seven are taken.
            if (remaining == 0) Fireflies.InitializeFireflies();
            if (Dragon.HeightMm >= Spikes.SpikeHeightMm[(int)Dragon.TargetLane])
            {
                Dragon.ApplySpikeHit();
                Cue(FeedbackEvent.SpikeHit);
                Director.LoseShield(Spikes, Dragon.TargetLane);
            }

            if (dragonTransform != null)
            {
                // Height is kept in mm and Unity positions are in metres, so 500 mm becomes 0.5 on
                // local Y, with X and Z held at zero.
                dragonTransform.localPosition = new Vector3(0, Dragon.HeightMm * 0.001f, 0);
            }
        }

        /// <summary>
        /// The palm deeper in the ball's surface makes the contact; on release TapClassifier judges
        /// it, taps within the fusion window merge, and a valid tap launches the creature with the
        /// palm's approach speed and the time since it last touched the floor as the rhythm error.
        /// </summary>
        private void Press(float dt)
        {
            float speedL = Speed(leftPalmTransform, ref _lastLeft, dt), speedR = Speed(rightHandTransform, ref _lastRight, dt);
            float penL = Penetration(leftPalmTransform), penR = Penetration(rightHandTransform);
            Transform palm = penR >= penL ? rightHandTransform : leftPalmTransform;
            float pen = Mathf.Max(penL, penR);
            if (pen > 0f)
            {
                if (_contactSec < 0f)
                {
                    _contactSec = 0f;
                    _peakMm = 0f;
                    _contactSpeed = palm == rightHandTransform ? speedR : speedL;
                    Vector3 d = palm.position - foamBallTransform.position;
                    _contactLane = TapClassifier.SectorFromLongitude(Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg);
                }
                _contactSec += dt;
                _peakMm = Mathf.Max(_peakMm, pen);
                return;
            }
            if (_contactSec < 0f) return;
            if (TapJudge.ClassifyTap(_contactSec, _peakMm, out _))
            {
                float speed = TapClassifier.FuseTaps(_lastTapSpeed, _contactSpeed, Time.time - _lastTapTime, out bool fused);
                _lastTapTime = Time.time;
                _lastTapSpeed = _contactSpeed;
                Cue(fused ? FeedbackEvent.DoubleTap : FeedbackEvent.Tap);
                if (Dragon.TryLaunch(speed, Time.time - _floorTime, Dragon.HeightMm))
                {
                    if (_contactLane != Dragon.TargetLane) Cue(FeedbackEvent.LaneShift);
                    Dragon.TargetLane = _contactLane;
                    Cue(FeedbackEvent.Launch);
                }
            }
            _contactSec = -1f;
        }

        private float Penetration(Transform palm) =>
            palm == null ? 0f : Prop.RadiusMm - Vector3.Distance(palm.position, foamBallTransform.position) * 1000f;

        private static float Speed(Transform palm, ref Vector3 last, float dt)
        {
            if (palm == null) return 0f;
            float v = dt > 0f ? Vector3.Distance(palm.position, last) / dt : 0f;
            last = palm.position;
            return v;
        }

        private void Cue(FeedbackEvent e) => LastCue = Feedback.GetClipName(e);
    }
}
