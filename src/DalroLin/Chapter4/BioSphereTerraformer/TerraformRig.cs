/*
 * Unity component that builds the terraforming systems in Awake and lays out the cells. Each frame
 * it ticks the season with the stem's tilt and spin, then copies the apple's pose into the prop
 * model.
 */
using UnityEngine;
namespace DalroLin.Chapter4.BioSphereTerraformer
{
    public class TerraformRig : MonoBehaviour
    {
        [Header("Transforms")]
        [SerializeField] private Transform appleTransform;
        [SerializeField] private Transform stemTransform;
        [SerializeField] private Transform tapFingerTransform;

        public PropApple Prop { get; private set; }
        public StemTwist Stem { get; private set; }
        public SeedBank Seeds { get; private set; }
        public SeasonDirector Director { get; private set; }
        public FeedbackRouter Feedback { get; private set; }

        private void Awake()
        {
            Prop = new PropApple();
            Stem = new StemTwist();
            Seeds = new SeedBank();
            Director = new SeasonDirector();
            Feedback = new FeedbackRouter();

            Director.InitializeCells();
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            // With the default zero tilt and 120 degrees/s of spin, every cell gets 0.5 sun and
            // full growth, and weed recedes slowly.
            Director.Tick(dt, Stem.AxisTiltDeg, Stem.SpinOmegaDegS);

            if (appleTransform != null)
            {
                Prop.Position = appleTransform.position;
                Prop.Rotation = appleTransform.rotation;
            }
        }
    }
}
