/*
 * Scene component that builds the trench-run subsystems in Awake and advances some of them each
 * frame. Update steps the read head, then passes its cross-track velocity to the SectorDirector
 * for scrape damage. It then copies the bound ball transform's pose onto Prop. The remaining
 * subsystems are only created and exposed as properties here.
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
        }

        /// <summary>
        /// ReadHead is stepped before the scrape check, so ProcessWallScrape reads this frame's
        /// VCrossTrackMm rather than last frame's.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;

            // 1. Update calibrated read head lift profile
            ReadHead.UpdateLift(dt);

            // 2. Process wall scraping & shields integrity
            Director.ProcessWallScrape(ReadHead.VCrossTrackMm, dt);

            // 3. Drive physical ball transform representation if bound
            if (ballTransform != null)
            {
                // With no ball bound, Prop keeps whatever pose it last had.
                Prop.Position = ballTransform.position;
                Prop.Rotation = ballTransform.rotation;
            }
        }
    }
}
