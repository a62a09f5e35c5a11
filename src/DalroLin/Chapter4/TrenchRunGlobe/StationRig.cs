/*
 * Scene component that builds the trench-run subsystems in Awake and advances them each frame
 * until the sector fails. The trench is the ball's equator: the read head is the index tip, whose
 * depth in the ball, latitude and longitude give contact, penetration and cross-track offset, and
 * the ball's turn about its own axis carries it along the track; a landing after a lift is a jump.
 * Towers just ahead telegraph and then fire a bolt at their spot, which hits a centred pass. The
 * exhaust port judges the pass that arms it, and a dive clears the sector and starts the next
 * with full shields. Feedback events become LastCue.
 */
using UnityEngine;

namespace DalroLin.Chapter4.TrenchRunGlobe
{
    /// <summary>
    /// StationRig is the top-level MonoBehaviour orchestrating game systems and updating them.
    /// </summary>
    public class StationRig : MonoBehaviour
    {
        [Header("Transforms")]
        [SerializeField] private Transform? ballTransform = null;
        [SerializeField] private Transform? readHeadIndexTransform = null;
        [SerializeField] private Transform? palmTransform = null;

        public PropTennis Prop { get; private set; } = null!;
        public ReadHeadModel ReadHead { get; private set; } = null!;
        public TrenchMap Trench { get; private set; } = null!;
        public TowerArray Towers { get; private set; } = null!;
        public BoltSystem Bolts { get; private set; } = null!;
        public PortJudge Port { get; private set; } = null!;
        public SectorDirector Director { get; private set; } = null!;
        public FeedbackRouter Feedback { get; private set; } = null!;
        /// <summary>
        /// Clip name of the last feedback event the router looked up.
        /// </summary>
        public string? LastCue { get; private set; }

        private Quaternion _lastRotation = Quaternion.identity;
        private float _liftLongitudeDeg = float.NaN;
        private bool _portArmed;

        private void Awake()
        {
            Prop = new PropTennis();
            ReadHead = new ReadHeadModel();
            Trench = new TrenchMap();
            Towers = new TowerArray();
            Bolts = new BoltSystem();
            Port = new PortJudge();
            Director = new SectorDirector();
            Feedback = new FeedbackRouter();

            // This runs once after every subsystem exists, so the towers are set up before the
            // first Update.
            Towers.InitializeTowers();
            ReadHead.IsInContact = false;
            Director.OnSectorClear += () =>
            {
                Cue(FeedbackEvent.SectorClear);
                Director.ResetShields();
                ReadHead.UProgressMm = 0f;
                Towers.InitializeTowers();
                Towers.ActiveBolts.Clear();
            };
        }

        private void Start()
        {
            if (ballTransform != null) _lastRotation = ballTransform.rotation;
        }

        /// <summary>
        /// ReadHead is stepped before the scrape check, so ProcessWallScrape reads this frame's
        /// VCrossTrackMm rather than last frame's. Only a head in contact scrapes the walls.
        /// </summary>
        private void Update()
        {
            if (Director.IsSectorFailed) return;
            float dt = Time.deltaTime;
            if (ballTransform != null && readHeadIndexTransform != null) Read(dt);

            // Update calibrated read head lift profile
            ReadHead.UpdateLift(dt);

            // Process wall scraping & shields integrity
            if (ReadHead.IsInContact) Director.ProcessWallScrape(ReadHead.VCrossTrackMm, dt);

            // Drive physical ball transform representation if bound
            if (ballTransform != null)
            {
                // With no ball bound, Prop keeps whatever pose it last had.
                Prop.Position = ballTransform.position;
                Prop.Rotation = ballTransform.rotation;
            }

            float u = ReadHead.UProgressMm;
            foreach (Tower t in Towers.Towers)
            {
                if (t.IsArmed && !t.IsTelegraphing && Towers.CheckTelegraph(t, u))
                {
                    t.IsTelegraphing = true;
                    Cue(FeedbackEvent.TowerCharge);
                }
                if (!t.IsTelegraphing) continue;
                t.TelegraphTimer += dt;
                if (t.TelegraphTimer < TrenchRunGlobeConfig.TelegraphTimeSec) continue;
                t.IsTelegraphing = false;
                t.IsArmed = false;
                Towers.FireBolt(t.ULocationMm);
                Cue(FeedbackEvent.BoltFire);
            }
            foreach (Bolt b in Towers.ActiveBolts)
            {
                if (b.IsResolved) continue;
                if (BoltSystem.CheckHit(b, u, ReadHead.VCrossTrackMm))
                {
                    b.IsResolved = true;
                    Cue(FeedbackEvent.BoltHit);
                    Director.ApplyDamage(1f);
                }
                else if (u >= b.ULockMm + 5f)
                {
                    b.IsResolved = true;
                    Cue(FeedbackEvent.NearMiss);
                }
            }

            // The pass that arms the port is judged; rolling back lets the player try again.
            bool armed = Trench.IsPortArmed(ReadHead.UProgressMm);
            if (armed && !_portArmed)
            {
                if (Port.EvaluatePortPass(ReadHead.AirspeedMmS, ReadHead.VCrossTrackMm, true) == PortResult.Dive)
                {
                    Cue(FeedbackEvent.Dive);
                    Director.RecordDiveSuccess();
                    armed = false;
                }
                else Cue(FeedbackEvent.Overshoot);
            }
            _portArmed = armed;
        }

        /// <summary>
        /// The index tip against the ball's equator, on the model's 33.5 mm ball: contact and
        /// penetration from its depth in the ball, the cross-track offset from its latitude, and
        /// the ball's turn about its axis as progress; a landing adds the arc from the lift.
        /// </summary>
        private void Read(float dt)
        {
            Vector3 local = ballTransform!.InverseTransformPoint(readHeadIndexTransform!.position);
            float longitudeDeg = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            bool wasInContact = ReadHead.IsInContact;
            ReadHead.PenetrationD = (0.5f - local.magnitude) * ballTransform.lossyScale.x * 1000f;
            ReadHead.IsInContact = ReadHead.PenetrationD >= 0f;
            ReadHead.VCrossTrackMm = Mathf.Asin(Mathf.Clamp(local.y / Mathf.Max(1e-6f, local.magnitude), -1f, 1f)) * Prop.RadiusMm;
            if (ReadHead.IsInContact && !wasInContact)
            {
                Cue(FeedbackEvent.ReadHeadContact);
                if (!float.IsNaN(_liftLongitudeDeg)) ReadHead.ProcessJump(Mathf.DeltaAngle(longitudeDeg, _liftLongitudeDeg) * Mathf.Deg2Rad * Prop.RadiusMm);
            }
            else if (!ReadHead.IsInContact && wasInContact) _liftLongitudeDeg = longitudeDeg;

            Vector3 f = Quaternion.Inverse(_lastRotation) * ballTransform.rotation * Vector3.forward;
            ReadHead.ProcessRotation(Mathf.Atan2(f.x, f.z), dt);
            _lastRotation = ballTransform.rotation;
        }

        private void Cue(FeedbackEvent e) => LastCue = Feedback.GetClipName(e);
    }
}
