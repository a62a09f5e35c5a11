/*
 * Unity component that owns one instance of each scrub subsystem. Each frame it reads the pinch on
 * the marble from the fingertips' gaps to its surface, turns the marble's twist about the pinch
 * axis into scrubbing while the hold is valid, steps the timeline and sets the dial angle and the
 * diorama's fragments from the timeline's time. Letting go judges the time against the resonance
 * target: a lock scores and opens the next scenario from time 0, a miss counts a failure and
 * softens the target, and a failed scenario moves on to the next.
 */
using UnityEngine;

namespace DalroLin.Chapter4.ChronoSphereScrub
{
    /// <summary>
    /// Holds the chrono sphere scrub systems and drives the dial from the timeline.
    /// </summary>
    public class ChronoSphereScrubRig : MonoBehaviour
    {
        [Header("Core Systems")]
        public readonly PropMarble PropMarble = new PropMarble();
        public readonly PinchModel PinchModel = new PinchModel();
        public readonly TwistIntegrator TwistIntegrator = new TwistIntegrator();
        public readonly Timeline Timeline = new Timeline();
        public readonly DioramaModel DioramaModel = new DioramaModel();
        public readonly ResonanceJudge ResonanceJudge = new ResonanceJudge();
        public readonly ScenarioDirector ScenarioDirector = new ScenarioDirector();
        public readonly DioramaRig DioramaRig = new DioramaRig();
        public readonly ChronoDial ChronoDial = new ChronoDial();

        [Header("Physical Transforms")]
        [SerializeField] private Transform marbleTransform;
        [SerializeField] private Transform thumbTipTransform;
        [SerializeField] private Transform indexTipTransform;
        [SerializeField] private Transform chronoDialTransform;

        /// <summary>
        /// Base points for a locked scenario, before the perfect bonus.
        /// </summary>
        private const int LockPoints = 500;
        /// <summary>
        /// The judge's starting target and window, which each new scenario starts from.
        /// </summary>
        private const float StartTargetMs = 2500f;
        private const float StartWindowMs = 100f;
        private Quaternion _lastRotation = Quaternion.identity;
        private readonly Transform[] _fragments = new Transform[12];

        private void Start()
        {
            // The board's twelve ticks are the diorama's fragments.
            for (int i = 0; i < _fragments.Length; i++) _fragments[i] = transform.Find("Tick" + i);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            if (marbleTransform != null && thumbTipTransform != null && indexTipTransform != null && dt > 0f)
            {
                // The tips hold the marble when their gaps to its surface, added to the marble's
                // diameter, give a pinch separation.
                float radius = marbleTransform.lossyScale.x * 0.5f;
                float gaps = Mathf.Max(0f, Vector3.Distance(thumbTipTransform.position, marbleTransform.position) - radius)
                    + Mathf.Max(0f, Vector3.Distance(indexTipTransform.position, marbleTransform.position) - radius);
                bool wasHeld = PinchModel.IsHoldValid;
                bool held = PinchModel.EvaluateHold(ChronoSphereScrubConfig.MarbleRadiusMm * 2f + gaps * 1000f);
                if (held && !wasHeld) PropMarble.Register(marbleTransform.position, indexTipTransform.position - thumbTipTransform.position);

                // The twist is the marble's turn since last frame about the pinch axis.
                (marbleTransform.rotation * Quaternion.Inverse(_lastRotation)).ToAngleAxis(out float turn, out Vector3 axis);
                if (turn > 180f) turn -= 360f;
                Timeline.ScrubDegrees(TwistIntegrator.ProcessTwist(turn * Vector3.Dot(axis, PropMarble.HoldAxis) / dt, held) * dt, held);
                if (wasHeld && !held) Judge();
            }
            if (marbleTransform != null) _lastRotation = marbleTransform.rotation;

            // The step runs first so edge resistance can pull T back toward 0–5000 before the dial
            // reads it. The angle is not wrapped, so 2500 ms gives 900 degrees.
            Timeline.Step(dt, PinchModel.IsHoldValid);
            
            // Map t in ms to dial degrees (1000 ms = 360 degrees)
            ChronoDial.DialAngleDeg = Timeline.T * 0.36f;
            if (chronoDialTransform != null) chronoDialTransform.localRotation = Quaternion.Euler(0f, ChronoDial.DialAngleDeg, 0f);

            // Fragments are in millimetres from the board's root, the model's z being their height.
            Vector3[] fragments = DioramaModel.SampleFragments(Timeline.T);
            for (int i = 0; i < _fragments.Length; i++) _fragments[i].localPosition = new Vector3(fragments[i].x, fragments[i].z, fragments[i].y) * 0.001f;
        }

        private void Judge()
        {
            int scenario = ScenarioDirector.CurrentScenario;
            if (ResonanceJudge.TryLock(Timeline.T, out _, out bool isPerfect))
            {
                ScenarioDirector.RecordSuccess(LockPoints, isPerfect);
                Timeline.SetT(0f);
            }
            else
            {
                ResonanceJudge.Configure(ScenarioDirector.RecordFailure(ResonanceJudge.TargetTMs), ResonanceJudge.WindowMs);
            }
            // A scenario that moves on starts again from the judge's starting target and window.
            if (ScenarioDirector.CurrentScenario != scenario) ResonanceJudge.Configure(StartTargetMs, StartWindowMs);
        }
    }
}
