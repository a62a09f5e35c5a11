/*
 * Unity component that owns one instance of each pinball subsystem. Its per-frame work only counts
 * down the tray's reseat window and copies the ball transform's position into the prop tracker.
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

        private void Update()
        {
            float dt = Time.deltaTime;
            TrayFrame.Step(dt);
            if (ballTransform != null)
            {
                // SetPose also resets the ghost to this position and marks the ball tracked, so
                // the tracker reads as tracked on every frame the transform is set. Velocity is
                // passed as zero here.
                PropTracker.SetPose(ballTransform.position, Vector3.zero);
            }
        }
    }
}
