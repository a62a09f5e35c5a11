/*
 * A Unity component that owns one FoghornSimulation and its swell, turns palms pressing on the
 * buoy into hand torque (paired presses on opposite sides sound the foghorn), a palm over the
 * beacon into the pause flag and the buoy's drift into its slide offset, feeds them to the
 * simulation every frame, and tilts the beacon from the resulting pendulum angle.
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
        [SerializeField] private Transform leftPalmTransform;
        [SerializeField] private Transform rightPalmTransform;
        /// <summary>
        /// Press force per millimetre a palm sinks into the buoy's surface.
        /// </summary>
        [SerializeField] private float pressNPerMm = 0.25f;

        /// <summary>
        /// Rebuilt each frame from the palms on the buoy, and passed straight into Step.
        /// </summary>
        public float HandPressTorqueNm;
        public bool PalmCoverPause;

        private Vector3 _home;
        private bool _pressingLeft, _pressingRight;
        private float _lastPressTime = -1f, _lastPressForceN;
        private CardinalSector _lastPressSector;

        private void Awake()
        {
            Simulation = new FoghornSimulation();
        }

        private void Start()
        {
            if (buoyTransform != null) _home = buoyTransform.localPosition;
        }

        private void Update()
        {
            if (Simulation == null) return;

            HandPressTorqueNm = 0f;
            PalmCoverPause = false;
            if (buoyTransform != null)
            {
                Press(leftPalmTransform, ref _pressingLeft);
                Press(rightPalmTransform, ref _pressingRight);
                Vector3 drift = buoyTransform.localPosition - _home;
                Simulation.ApplySlideOffset(new Vector2(drift.x, drift.z) * 1000f);
            }
            Simulation.Step(Time.deltaTime, HandPressTorqueNm, PalmCoverPause);

            // The buoy is the player's prop, so the tilt shows on the beacon.
            if (beaconLantern != null)
            {
                // The model shows three times the simulated angle, so 5 degrees of tilt in the
                // simulation appears as 15 degrees about local X.
                float angleDeg = Simulation.Pendulum.ThetaDeg * 3f; // 3x buoyancy amplitude magnification
                beaconLantern.localRotation = Quaternion.Euler(angleDeg, 0f, 0f);
            }
        }

        /// <summary>
        /// A palm within 3 cm of the beacon covers it. A palm sunk into the dome presses on the
        /// cardinal side it is on (+Z North, +X East) with a force from its depth; the first such
        /// palm raises the swell. A press that reaches the horn's 1.5 N is offered to
        /// TriggerFoghorn with the previous one until the storm has failed.
        /// </summary>
        private void Press(Transform palm, ref bool pressing)
        {
            if (palm == null) return;
            if (beaconLantern != null && Vector3.Distance(palm.position, beaconLantern.position) <= 0.03f) PalmCoverPause = true;
            Vector3 d = palm.position - buoyTransform.position;
            float depthMm = buoyTransform.lossyScale.x * 500f - d.magnitude * 1000f;
            if (depthMm <= 0f || d.y < 0f)
            {
                pressing = false;
                return;
            }
            if (Simulation.CurrentSwell == null) Simulation.CurrentSwell = new SwellEvent();
            var sector = Mathf.Abs(d.z) >= Mathf.Abs(d.x) ? (d.z > 0f ? CardinalSector.North : CardinalSector.South)
                : (d.x > 0f ? CardinalSector.East : CardinalSector.West);
            float forceN = depthMm * pressNPerMm;
            HandPressTorqueNm += FoghornSimulation.ComputePressTorque(sector, forceN, Simulation.Pendulum.ThetaDeg);
            bool hard = forceN >= 1.5f;
            if (hard && !pressing && !Simulation.StormFailed)
            {
                Simulation.TriggerFoghorn(_lastPressSector, sector, Time.time - _lastPressTime, _lastPressForceN, forceN);
                _lastPressTime = Time.time;
                _lastPressSector = sector;
                _lastPressForceN = forceN;
            }
            pressing = hard;
        }
    }
}
