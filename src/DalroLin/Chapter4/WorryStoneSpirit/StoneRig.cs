/*
 * Builds the stone game's models in Awake, starts the first tide and advances them once per frame
 * in a fixed order, then copies the tracked pose onto the stone visual. While the tide runs, the
 * thumb pressed into the stone abrades the cell under it at its pressure and speed, and each lift
 * classifies the stroke. The state machine reads the tide's completion after the tide step, so
 * RUB gives way to TIDE_END on the same frame the tide ends; each new tide starts with tide,
 * fragments and field reset. Reveals score, and the first reveal that links a constellation of
 * ConstellationSize fragments records it; the models' events reach the feedback router.
 */
using UnityEngine;

namespace DalroLin.Chapter4.WorryStoneSpirit
{
    /// <summary>
    /// Creates the Worry Stone Spirit models and steps them each frame.
    /// </summary>
    public class StoneRig : MonoBehaviour
    {
        public Transform stoneVisual;
        public Transform thumbTip;
        public PropTracker Tracker;
        public AbrasionField Field;
        public ThumbKinematics Thumb;
        public FragmentField Fragments;
        public TideController Tide;
        public TideStateMachine StateMachine;
        public ScoreCombo Combo;
        public FeedbackRouter Feedback;

        // Linked revealed fragments that make a constellation, one per tide; the folder measures
        // the cluster but does not say how large it must be.
        const int ConstellationSize = 3;
        private bool _constellationThisTide;
        // The stroke under way: seconds in contact (-1 while lifted), its path length and the
        // signed area it sweeps on the stone's face, from where it started.
        private float _strokeSec = -1f, _strokeLen, _strokeArea;
        private Vector3 _strokeStart, _lastOnStone;

        void Awake()
        {
            Tracker = new PropTracker();
            Field = new AbrasionField();
            Thumb = new ThumbKinematics();
            Fragments = new FragmentField();
            Tide = new TideController();
            StateMachine = new TideStateMachine();
            Combo = new ScoreCombo();
            Feedback = new FeedbackRouter();

            Field.OnLayerDecreased += (x, y, layer) => Feedback.Emit(layer == 0 ? StoneEvent.PolishAchieved : StoneEvent.LayerBroken);
            Fragments.OnFragmentLost += f => Feedback.Emit(StoneEvent.FragmentLost);
            Fragments.OnFragmentRevealed += f =>
            {
                Combo.RegisterFragment();
                Feedback.Emit(StoneEvent.FragmentRevealed);
                if (_constellationThisTide || Fragments.ComputeMaxConnectedComponent() < ConstellationSize) return;
                _constellationThisTide = true;
                StateMachine.RecordConstellation();
                Combo.RegisterConstellation(Tide.TimeRemaining);
                Feedback.Emit(StoneEvent.ConstellationRecorded);
            };
            StateMachine.OnStateChanged += state =>
            {
                if (state == TideState.TIDE_END) Feedback.Emit(StoneEvent.TideEnded);
                else if (state == TideState.COMPASS) Feedback.Emit(StoneEvent.GameWon);
                else if (state == TideState.GRAND_END) Feedback.Emit(StoneEvent.GameOver);
                if (state != TideState.RUB) return;
                Tide.Reset();
                Fragments.Reset();
                Field.Reset();
                _constellationThisTide = false;
            };
            StateMachine.StartTide();
        }

        void Update()
        {
            float dt = Time.deltaTime;
            float speedMmS = 0f;
            if (stoneVisual != null)
            {
                Tracker.Position = stoneVisual.localPosition;
                Tracker.Rotation = stoneVisual.localRotation;
                if (thumbTip != null && StateMachine.CurrentState == TideState.RUB) speedMmS = Rub(dt);
            }

            // Update physics
            Thumb.Step(dt, speedMmS);
            // The tide runs before the reveal check, so a fragment the front reaches this frame is
            // already lost and cannot be revealed.
            Tide.Step(dt, Fragments);

            // Check for fragment reveals
            Fragments.CheckReveals(Field);

            // Update State Machine
            StateMachine.Step(dt, Tide.IsCompleted);

            // Update combos
            Combo.Step(dt);

            // Update visual transform
            if (stoneVisual != null)
            {
                // Position and Rotation come straight from the tracker fields and are set as local
                // values under the visual's parent.
                stoneVisual.localPosition = Tracker.Position;
                stoneVisual.localRotation = Tracker.Rotation;
            }
        }

        /// <summary>
        /// The thumb's depth in the stone is its pressure. In contact it wears the grid cell at its
        /// latitude and longitude, whose hardness is the thumb's, at its speed over the stone;
        /// lifted, it classifies the stroke as an oval when its path encloses at least half the
        /// area of a circle of that length, else as a linear scrub. Returns the speed in mm/s.
        /// </summary>
        private float Rub(float dt)
        {
            Vector3 local = stoneVisual.InverseTransformPoint(thumbTip.position);
            float depthMm = (0.5f / local.magnitude - 1f) * Vector3.Distance(thumbTip.position, stoneVisual.position) * 1000f;
            float pressureN = Thumb.ComputePressure(depthMm);
            if (depthMm < 0f)
            {
                if (_strokeSec >= 0f && _strokeLen > 0f)
                {
                    bool oval = 4f * Mathf.PI * Mathf.Abs(_strokeArea) >= 0.5f * _strokeLen * _strokeLen;
                    Thumb.ClassifyStroke(oval, !oval, _strokeSec);
                }
                _strokeSec = -1f;
                return 0f;
            }

            Vector3 onStone = Vector3.Scale(local * (0.5f / local.magnitude), stoneVisual.lossyScale);
            float speedMmS = 0f;
            if (_strokeSec < 0f)
            {
                _strokeSec = _strokeLen = _strokeArea = 0f;
                _strokeStart = onStone;
            }
            else
            {
                float stepMm = Vector3.Distance(onStone, _lastOnStone) * 1000f;
                speedMmS = stepMm / dt;
                _strokeSec += dt;
                _strokeLen += stepMm;
                Vector3 a = (_lastOnStone - _strokeStart) * 1000f, b = (onStone - _strokeStart) * 1000f;
                _strokeArea += 0.5f * (a.x * b.z - b.x * a.z);
            }
            _lastOnStone = onStone;

            float phiDeg = Mathf.Asin(Mathf.Clamp(local.y / local.magnitude, -1f, 1f)) * Mathf.Rad2Deg;
            float lambdaDeg = Mathf.Repeat(Mathf.Atan2(local.z, local.x) * Mathf.Rad2Deg, 360f);
            int gx = Mathf.FloorToInt(lambdaDeg / 360f * AbrasionField.Width) % AbrasionField.Width;
            int gy = Mathf.Clamp(Mathf.FloorToInt((phiDeg + 90f) / 180f * AbrasionField.Height), 0, AbrasionField.Height - 1);
            Field.Hardness[gx, gy] = Thumb.HardnessH;
            Field.ApplyAbrasion(gx, gy, pressureN, speedMmS, Thumb.SFactor, dt);
            return speedMmS;
        }
    }
}
