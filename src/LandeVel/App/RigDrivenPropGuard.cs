/*
 * Records a prop's pose very early each frame and puts it back in Update, so moves made by scripts
 * running between execution order -1000 and 10 are undone. Awake adds the snapshot component,
 * which calls CapturePreRig every frame; until its first Update, nothing is restored. Once drift
 * activates the guard it stays active, and a prop that has ever been grabbed is always restored.
 */
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>
    /// Records the prop's pose early each frame (via <see cref="RigDrivenPropSnapshot"/>)
    /// and restores it in Update, undoing moves made by scripts that ran in between.
    /// The guard switches on once the prop has drifted past the threshold, and also
    /// applies whenever the attached <see cref="GrabInteractable"/> has ever been grabbed.
    /// </summary>
    [DefaultExecutionOrder(10)]
    public sealed class RigDrivenPropGuard : MonoBehaviour
    {
        public GrabInteractable Grab;
        public Rigidbody Body;
        public float DriftThresholdMeters = 0.04f;

        private Vector3 _pre;
        private Quaternion _preRot = Quaternion.identity;
        private bool _hasPre;
        private bool _guardActive;
        private int _undoCount;

        public bool GuardActive => _guardActive;
        public int UndoCount => _undoCount;

        private void Awake()
        {
            var snap = gameObject.AddComponent<RigDrivenPropSnapshot>();
            snap.Guard = this;
        }

        internal void CapturePreRig()
        {
            _pre = transform.position;
            _preRot = transform.rotation;
            _hasPre = true;
        }

        private void Update()
        {
            if (!_hasPre) return;
            // Thresholds below 2 cm are raised to 2 cm; with the default 0.04, a prop found 5 cm
            // from its recorded pose turns the guard on for good.
            if (!_guardActive && Vector3.Distance(transform.position, _pre)
                > Mathf.Max(0.02f, DriftThresholdMeters))
                _guardActive = true;
            bool held = Grab != null && Grab.HasEverGrabbed;
            if (_guardActive || held)
            {
                // Only frames where the pose actually differed are counted, though the pose is
                // written back on every guarded frame.
                if (transform.position != _pre || transform.rotation != _preRot)
                    _undoCount++;
                transform.SetPositionAndRotation(_pre, _preRot);
            }
        }
    }

    /// <summary>Runs early each frame to record the pose the guard restores.</summary>
    [DefaultExecutionOrder(-1000)]
    public sealed class RigDrivenPropSnapshot : MonoBehaviour
    {
        public RigDrivenPropGuard Guard;
        private void Update()
        {
            if (Guard != null) Guard.CapturePreRig();
        }
    }
}
