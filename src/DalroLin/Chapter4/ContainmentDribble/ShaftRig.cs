/*
 * Unity component that builds the dribble game's systems in Awake and drives them each frame.
 * Update steps the creature's fall and bounce and advances the run clock. It then copies the
 * tracked foam ball's pose into the prop model and moves the creature's transform to match. Other
 * components reach the systems through public properties that are set only in Awake.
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

        private void Update()
        {
            float dt = Time.deltaTime;
            // Physics runs before the transform is written, so the visual shows this frame's
            // height.
            Dragon.StepPhysics(dt);
            Director.Tick(dt);

            // Unassigned transforms are skipped, so the rig still runs without them.
            if (foamBallTransform != null)
            {
                Prop.Position = foamBallTransform.position;
                Prop.Rotation = foamBallTransform.rotation;
            }
            if (dragonTransform != null)
            {
                // Height is kept in mm and Unity positions are in metres, so 500 mm becomes 0.5 on
                // local Y, with X and Z held at zero.
                dragonTransform.localPosition = new Vector3(0, Dragon.HeightMm * 0.001f, 0);
            }
        }
    }
}
