/*
 * Unity component that owns one instance of each scrub subsystem. Each frame it steps the timeline
 * with the current pinch-hold state, then sets the dial angle from the timeline's time.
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

        private void Update()
        {
            float dt = Time.deltaTime;
            // The step runs first so edge resistance can pull T back toward 0–5000 before the dial
            // reads it. The angle is not wrapped, so 2500 ms gives 900 degrees.
            Timeline.Step(dt, PinchModel.IsHoldValid);
            
            // Map t in ms to dial degrees (1000 ms = 360 degrees)
            ChronoDial.DialAngleDeg = Timeline.T * 0.36f;
        }
    }
}
