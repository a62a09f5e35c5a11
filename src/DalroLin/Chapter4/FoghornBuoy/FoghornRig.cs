/*
 * A Unity component that owns one FoghornSimulation, feeds it the hand torque and palm-pause flag
 * every frame, and tilts the buoy model from the resulting pendulum angle.
 */
using UnityEngine;

namespace DalroLin.Chapter4.FoghornBuoy
{
    /// <summary>
    /// Unity runtime MonoBehaviour mapping FoghornSimulation to spatial transforms.
    /// </summary>
    public class FoghornRig : MonoBehaviour
    {
        [field: Header("State")]
        public FoghornSimulation Simulation { get; private set; }

        [Header("Model References")]
        [SerializeField] private Transform buoyTransform;
        [SerializeField] private Transform beaconLantern;

        /// <summary>
        /// Other scripts set this value, and the rig passes it straight into Step each frame, so a
        /// value left set keeps pushing the buoy.
        /// </summary>
        public float HandPressTorqueNm;
        public bool PalmCoverPause;

        private void Awake()
        {
            Simulation = new FoghornSimulation();
        }

        private void Update()
        {
            if (Simulation == null) return;

            Simulation.Step(Time.deltaTime, HandPressTorqueNm, PalmCoverPause);

            if (buoyTransform != null)
            {
                // The model shows three times the simulated angle, so 5 degrees of tilt in the
                // simulation appears as 15 degrees about local X.
                float angleDeg = Simulation.Pendulum.ThetaDeg * 3f; // 3x buoyancy amplitude magnification
                buoyTransform.localRotation = Quaternion.Euler(angleDeg, 0f, 0f);
            }
        }
    }
}
