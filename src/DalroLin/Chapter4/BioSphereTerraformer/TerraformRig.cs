/*
 * Unity component that builds the terraforming systems in Awake and lays out the cells. Each frame
 * it copies the apple's pose into the prop model, reads the stem twist from it (tilt of the apple's
 * axis from the stem's, spin about that axis), plants or harvests the cell a fingertip taps, and
 * ticks the season with that tilt and spin until the director ends it.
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
        public bool SeasonWon { get; private set; }
        public string LastCue { get; private set; }

        private bool _tapping;

        private void Awake()
        {
            Prop = new PropApple();
            Stem = new StemTwist();
            Seeds = new SeedBank();
            Director = new SeasonDirector();
            Feedback = new FeedbackRouter();

            Director.InitializeCells();
            Director.OnWin += () => { SeasonWon = true; LastCue = Feedback.GetClipName(FeedbackEvent.SeasonWin); };
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            if (appleTransform != null && dt > 0f)
            {
                // The spin is the apple's turn since last frame about its own axis.
                (appleTransform.rotation * Quaternion.Inverse(Prop.Rotation)).ToAngleAxis(out float turn, out Vector3 axis);
                if (turn > 180f) turn -= 360f;
                Stem.SpinOmegaDegS = turn * Vector3.Dot(axis, appleTransform.up) / dt;
                if (stemTransform != null) Stem.AxisTiltDeg = Vector3.Angle(appleTransform.up, stemTransform.up);
                Prop.Position = appleTransform.position;
                Prop.Rotation = appleTransform.rotation;
                Prop.RadiusMm = appleTransform.lossyScale.x * 500f;
                if (tapFingerTransform != null && !Director.IsSeasonOver) Tap();
            }
            // With zero tilt and 120 degrees/s of spin, every cell gets 0.5 sun and full growth,
            // and weed recedes slowly.
            Director.Tick(dt, Stem.AxisTiltDeg, Stem.SpinOmegaDegS);
        }

        /// <summary>
        /// A fingertip reaching the apple's surface plants the empty cell under it, or harvests a
        /// mature one; cells are found by latitude and longitude in the apple's own frame.
        /// </summary>
        private void Tap()
        {
            Vector3 local = Quaternion.Inverse(Prop.Rotation) * (tapFingerTransform.position - Prop.Position) * 1000f;
            bool tapping = local.magnitude <= Prop.RadiusMm;
            if (tapping && !_tapping)
            {
                int row = Mathf.Clamp(Mathf.FloorToInt((Mathf.Asin(Mathf.Clamp(local.y / local.magnitude, -1f, 1f)) * Mathf.Rad2Deg + 90f) / 30f), 0, 5);
                int col = Mathf.FloorToInt(Mathf.Repeat(Mathf.Atan2(local.z, local.x) * Mathf.Rad2Deg + 15f, 360f) / 30f) % 12;
                CellSim cell = Director.Cells[row * 12 + col];
                if (Seeds.TryHarvest(cell, Time.time)) LastCue = Feedback.GetClipName(FeedbackEvent.Harvest);
                else if (Seeds.TryPlant(cell)) LastCue = Feedback.GetClipName(FeedbackEvent.Plant);
            }
            _tapping = tapping;
        }
    }
}
