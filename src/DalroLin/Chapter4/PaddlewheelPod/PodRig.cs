/*
 * Moves a pod up and down by spin. Strokes on the egg raise a spin value that decays every frame.
 * While spin stays above 2 it sets a capped ascent speed and drains steam, and the pod model takes
 * both along with the frame time. PodRig builds every model in Awake. Each Update then decays
 * spin, reads ascent and drain from the decayed value, steps the pod and places both wheels from
 * lateral position and depth in millimetres. Before that it feeds the egg's pose, steers by the
 * egg's roll, turns palm passes over the egg into strokes and reads the pinch from the fingertips.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.PaddlewheelPod
{
    public class PodRig : MonoBehaviour
    {
        public Transform podVisual;
        public Transform leftPalmTransform;
        public Transform rightPalmTransform;
        public Transform thumbTipTransform;
        public Transform indexTipTransform;
        public Transform wheelLTransform;
        public Transform wheelRTransform;
        public PropEgg Egg;
        public PinchModel Pinch;
        public SpinModel Spin;
        public SteerModel Steer;
        public PodModel Pod;

        // Per palm (left 0, right 1): path length (mm) and time (s) on the egg during a stroke,
        // and last position.
        private readonly float[] _strokeMm = new float[2], _strokeSec = new float[2];
        private readonly Vector3[] _lastPalm = new Vector3[2];
        // Where the builder set each wheel; the pod's offset is added to it.
        private Vector3 _wheelLHome;
        private Vector3 _wheelRHome;

        private void Awake()
        {
            Egg = new PropEgg();
            Pinch = new PinchModel();
            Spin = new SpinModel();
            Steer = new SteerModel();
            Pod = new PodModel();
        }

        private void Start()
        {
            if (wheelLTransform != null) _wheelLHome = wheelLTransform.localPosition;
            if (wheelRTransform != null) _wheelRHome = wheelRTransform.localPosition;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            // The egg is tracked while its prop exists; its roll steers, each palm's pass over its
            // equator is a stroke, and the thumb-to-index span is the pinch across it.
            Egg.StepTrackingLoss(podVisual != null, dt);
            if (podVisual != null)
            {
                Egg.Position = podVisual.position;
                Egg.Rotation = podVisual.rotation;
                Steer.Step(Vector3.Angle(Vector3.up, podVisual.up) * Mathf.Sign(podVisual.up.x), dt);
                Stroke(leftPalmTransform, 0, dt);
                Stroke(rightPalmTransform, 1, dt);
                if (thumbTipTransform != null && indexTipTransform != null)
                    Pinch.UpdatePinch(Vector3.Distance(thumbTipTransform.position, indexTipTransform.position) * 1000f, dt);
            }
            if (Egg.IsPaused) return;

            // Spin decays before ascent and drain are read, so both use this frame's decayed value
            // rather than last frame's.
            Spin.Step(dt);

            float targetAscent = Spin.ComputeAscentSpeed(Pod.Steam, Pod.IsInKelp);
            float drainRate = Spin.ComputeSteamDrain(dt);

            Pod.Step(targetAscent, drainRate, dt);

            if (wheelLTransform != null && wheelRTransform != null)
            {
                // Millimetres become metres: lateral position maps to x and depth to negative y,
                // so 150 mm lateral at 40 mm depth moves each wheel by (0.15, -0.04, 0); the egg
                // is the player's.
                Vector3 offset = new Vector3(Steer.LateralPosMm * 0.001f, -Pod.DepthMm * 0.001f, 0f);
                wheelLTransform.localPosition = _wheelLHome + offset;
                wheelRTransform.localPosition = _wheelRHome + offset;
            }
        }

        /// <summary>
        /// A palm inside the egg's equatorial radius is on the egg; when it leaves, the stroke's
        /// mean speed and duration spin the wheels.
        /// </summary>
        private void Stroke(Transform palm, int i, float dt)
        {
            if (palm == null) return;
            Vector3 p = palm.position;
            if (Vector3.Distance(p, podVisual.position) * 1000f <= podVisual.lossyScale.x * 500f)
            {
                if (_strokeSec[i] > 0f) _strokeMm[i] += Vector3.Distance(p, _lastPalm[i]) * 1000f;
                _strokeSec[i] += dt;
            }
            else if (_strokeSec[i] > 0f)
            {
                Spin.ApplyEquatorialStroke(_strokeMm[i] / _strokeSec[i], _strokeSec[i]);
                _strokeMm[i] = _strokeSec[i] = 0f;
            }
            _lastPalm[i] = p;
        }
    }

    public class PropEgg
    {
        public Vector3 Position = Vector3.zero;
        public Quaternion Rotation;
        public bool IsRegistered = false;
        public float Confidence = 1.0f;
        
        public float SemiAxisA = PaddlewheelPodConfig.SemiAxisA;
        public float SemiAxisB = PaddlewheelPodConfig.SemiAxisB;
        public float SemiAxisC = PaddlewheelPodConfig.SemiAxisC;

        public float LossTimer = 0f;
        public bool IsPaused = false;

        /// <summary>
        /// Each rim point is read as already centred on the egg, with y along the long axis, and
        /// scaled into the unit sphere. Its radial miss is converted to millimetres using the mean
        /// of SemiAxisA and SemiAxisC (29.5 mm), so a point at normalised radius 1.02 misses by
        /// 0.59 mm. A null list or fewer than 12 points fails with both errors at 999. The yaw
        /// output is a fixed 0.5, so the RMS error alone decides registration.
        /// </summary>
        public bool FitSpheroid(List<Vector3> rimPoints, out float rmsErrorMm, out float yawErrorDeg)
        {
            if (rimPoints == null || rimPoints.Count < 12)
            {
                rmsErrorMm = 999f;
                yawErrorDeg = 999f;
                return false;
            }

            float errorSum = 0;
            foreach (var p in rimPoints)
            {
                float check = (p.x * p.x / (SemiAxisA * SemiAxisA)) + 
                              (p.z * p.z / (SemiAxisB * SemiAxisB)) + 
                              (p.y * p.y / (SemiAxisC * SemiAxisC));

                float deviation = Mathf.Abs(Mathf.Sqrt(check) - 1.0f) * ((SemiAxisA + SemiAxisC) / 2f * 1000f);
                errorSum += deviation * deviation;
            }

            rmsErrorMm = Mathf.Sqrt(errorSum / rimPoints.Count);
            yawErrorDeg = 0.5f;

            // Registration threshold: controller mode (0.7mm)
            IsRegistered = (rmsErrorMm < 0.7f && yawErrorDeg < 3.0f);
            return IsRegistered;
        }

        /// <summary>
        /// Confidence drops to zero on the first untracked frame, but pausing waits for a full
        /// second of unbroken loss. A single tracked frame clears the timer, the confidence drop
        /// and the pause together.
        /// </summary>
        public void StepTrackingLoss(bool isTracking, float dt)
        {
            if (!isTracking)
            {
                LossTimer += dt;
                Confidence = 0f;
                if (LossTimer >= 1.0f) IsPaused = true;
            }
            else
            {
                LossTimer = 0f;
                Confidence = 1.0f;
                IsPaused = false;
            }
        }
    }

    public class PinchModel
    {
        public PinchState State = PinchState.Released;
        public float SlipTimer = 0f;

        /// <summary>
        /// Bands in millimetres: 65 to 78 arms, above 78 up to 84.5 slips, and anything else
        /// releases. SlipTimer grows only while every frame stays in the slip band, so 80 mm held
        /// for 0.5 s reads 0.5, and any frame outside the band resets it to zero.
        /// </summary>
        public PinchState UpdatePinch(float poleSepMm, float dt)
        {
            if (poleSepMm >= 65f && poleSepMm <= 78f)
            {
                State = PinchState.Armed;
                SlipTimer = 0f;
            }
            else if (poleSepMm > 78f && poleSepMm <= 84.5f)
            {
                State = PinchState.Slip;
                SlipTimer += dt;
            }
            else
            {
                State = PinchState.Released;
                SlipTimer = 0f;
            }
            return State;
        }
    }

    public class SpinModel
    {
        public const float MaxSpin = PaddlewheelPodConfig.MaxSpinRadS;
        public const float Kup = 4.0f;

        public float OmegaS = 0f;

        /// <summary>
        /// A stroke at 300 mm/s lasting 0.1 s adds 1.25, and the gain scales linearly with both, so
        /// 600 mm/s for 0.2 s adds 5. The sum is clamped to 0..18.
        /// </summary>
        public void ApplyEquatorialStroke(float strokeSpeedMmS, float durationSec)
        {
            float gain = 1.25f * (strokeSpeedMmS / 300f) * (durationSec / 0.100f);

            OmegaS = Mathf.Clamp(OmegaS + gain, 0f, MaxSpin);
        }

        /// <summary>
        /// Drag has a linear and a quadratic part. At full spin 18 the loss rate is 9.9 + 1.08 =
        /// 10.98 per second. The Max keeps a large dt from driving spin below zero.
        /// </summary>
        public void Step(float dt)
        {
            float linearTerm = 0.55f * OmegaS;
            float quadraticTerm = 0.06f * OmegaS * OmegaS / MaxSpin;
            OmegaS = Mathf.Max(0f, OmegaS - (linearTerm + quadraticTerm) * dt);
        }

        /// <summary>
        /// With no steam the result is a fixed -24, a sink. Otherwise spin must exceed 2 to climb,
        /// at 4 per unit of spin capped at 72. Spin 10 gives 40, or 30 inside kelp, and spin 18
        /// reaches the cap exactly.
        /// </summary>
        public float ComputeAscentSpeed(float steamLevel, bool isInKelp)
        {
            if (steamLevel <= 0f) return -24f;

            if (OmegaS > 2.0f)
            {
                float ascentLimit = 72f;
                float vDesired = Kup * OmegaS;
                float vEff = Mathf.Min(vDesired, ascentLimit);
                
                if (isInKelp) vEff *= 0.75f;

                return vEff;
            }

            return 0f;
        }

        /// <summary>
        /// The result already includes dt: spin 12 drains 5.5 per second, so at dt 0.02 it returns
        /// 0.11. At spin 2 or below nothing drains, which matches the band where ascent is zero.
        /// </summary>
        public float ComputeSteamDrain(float dt)
        {
            if (OmegaS > 2.0f)
            {
                return 5.5f * (OmegaS / 12f) * dt;
            }
            return 0f;
        }
    }

    public class PodModel
    {
        public float Steam = 100f;
        public bool IsInKelp = false;
        /// <summary>
        /// The pod starts at the foot of the shaft and climbs by spin.
        /// </summary>
        public float DepthMm = PaddlewheelPodConfig.MaxShaftClampMm;

        /// <summary>
        /// Ascent is in mm/s and lifts the pod (depth falls), clamped to the shaft. drainRate
        /// already includes dt, so it comes straight off the steam, which stops at zero.
        /// </summary>
        public void Step(float targetAscent, float drainRate, float dt)
        {
            Steam = Mathf.Max(0f, Steam - drainRate);
            DepthMm = Mathf.Clamp(DepthMm - targetAscent * dt, 0f, PaddlewheelPodConfig.MaxShaftClampMm);
        }
    }

    public class SteerModel
    {
        public float LateralPosMm = 0f;

        /// <summary>
        /// The sign is split off so the sine works on the tilt's magnitude, normalised to 22
        /// degrees. 22 degrees gives 90 mm/s and -11 degrees gives about -45.8 mm/s.
        /// </summary>
        public static float ComputeLateralSpeedMmS(float tiltDeg)
        {
            float sign = Mathf.Sign(tiltDeg);
            float absThetaRad = Mathf.Abs(tiltDeg) * Mathf.Deg2Rad;

            float innerDenom = Mathf.Sin(22f * Mathf.Deg2Rad);
            float vTheta = 90f * (Mathf.Sin(absThetaRad) / innerDenom);

            return sign * vTheta;
        }

        public void Step(float tiltDeg, float dt)
        {
            float vLat = ComputeLateralSpeedMmS(tiltDeg);
            // Lateral position is held within ±300 mm.
            LateralPosMm = Mathf.Clamp(LateralPosMm + (vLat * dt), -300f, 300f);
        }
    }
}
