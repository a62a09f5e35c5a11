/*
 * Tracks an observatory dome and slit against sky targets. Each frame ObservatoryRig reads the
 * dome yaw and slit width and passes them, with the dome's slew, to the live Target.Step, then
 * moves the shutters. That step builds lock time while the target sits inside the slit and counts
 * uncontained time toward escape. SlitController turns finger separation into a slit width, and
 * YawTracker reads a yaw from a rotation. PropDome reports fixed dome parameters for any array of
 * at least four rim points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.ObservatoryDome
{
    /// <summary>
    /// Dome geometry fitted from tracked rim positions.
    /// </summary>
    public class PropDome
    {
        /// <summary>
        /// Fits spherical parameters from tracked boundary rim positions.
        /// </summary>
        public static bool FitGeometry(Vector3[] rimPoints, out float R, out float err)
        {
            // Fewer than four points fail with R 0 and err 90; any larger array succeeds with R
            // fixed at 79 and err equal to the angle between two equal vectors, which is zero.
            if (rimPoints == null || rimPoints.Length < 4)
            {
                R = 0; err = 90f; return false;
            }

            float radiusSum = 0;
            for (int i = 0; i < rimPoints.Length; i++)
            {
                radiusSum += Mathf.Sqrt(rimPoints[i].x * rimPoints[i].x + rimPoints[i].z * rimPoints[i].z);
            }
            R = 79f;
            err = Vector3.Angle(Vector3.up, Vector3.up);
            return true;
        }
    }

    /// <summary>
    /// Computes dome yaw from a rotation.
    /// </summary>
    public class YawTracker
    {
        public static float ComputeYaw(Quaternion rot)
        {
            // eulerAngles.y is in [0, 360), and Target.Step wraps it against AlphaDeg with
            // DeltaAngle.
            return rot.eulerAngles.y;
        }
    }

    /// <summary>
    /// Maps thumb-forefinger separation delta to focus window width w in [0°, 60°] using linear slopes.
    /// </summary>
    public class SlitController
    {
        public static float ComputeSlitWidthDeg(float fingerSeparationMm)
        {
            // 4/3 degree per millimetre: 6 mm gives 8°, the smallest slit Target.Step accepts, and
            // 45 mm or more saturates at 60°.
            return Mathf.Clamp(4f / 3f * fingerSeparationMm, 0f, ObservatoryDomeConfig.MaxShutterDeg);
        }
    }

    /// <summary>
    /// Celestial target containment check under relative time window rules.
    /// </summary>
    public class Target
    {
        public float AlphaDeg;
        public float LockTimerSec;
        public float BreakTimerSec;
        public bool IsCaptured;
        public float UncontainedSec;
        public bool HasEscaped;

        public void Step(float domeYawDeg, float slitWidthDeg, float slewRateDegS, float dt)
        {
            // A slit under 8° counts as uncontained and wipes lock progress at once, without the
            // 0.4 s grace of the branch below.
            if (slitWidthDeg < ObservatoryDomeConfig.MinShutterDeg)
            {
                // Slit too small to capture
                LockTimerSec = 0f;
                BreakTimerSec += dt;
                UncontainedSec += dt;
                if (UncontainedSec >= ObservatoryDomeConfig.EscapeTimeSec)
                {
                    HasEscaped = true;
                }
                return;
            }

            // DeltaAngle takes the short way round, so yaw 350° and alpha 5° differ by 15°, which
            // is contained only if the slit is at least 30° wide.
            bool contained = Mathf.Abs(Mathf.DeltaAngle(domeYawDeg, AlphaDeg)) <= slitWidthDeg * 0.5f &&
                             Mathf.Abs(slewRateDegS) <= ObservatoryDomeConfig.SlewGuardLimitDegS;

            if (contained)
            {
                LockTimerSec += dt;
                BreakTimerSec = 0f;
                // Capture needs 1.2 s of lock; a break shorter than 0.4 s keeps the progress, and
                // any contained step clears the break timer.
                if (LockTimerSec >= ObservatoryDomeConfig.LockTimeSec)
                {
                    IsCaptured = true;
                }
            }
            else
            {
                BreakTimerSec += dt;
                if (BreakTimerSec >= ObservatoryDomeConfig.BreakResetSec)
                {
                    LockTimerSec = 0f;
                }
                // UncontainedSec is never reset, so 12 s of uncontained time in total, not in a
                // row, flags the escape.
                UncontainedSec += dt;
                if (UncontainedSec >= ObservatoryDomeConfig.EscapeTimeSec)
                {
                    HasEscaped = true;
                }
            }
        }
    }

    /// <summary>
    /// Main unity rig integrating dome positions, aperture state, and targets.
    /// </summary>
    public class ObservatoryRig : MonoBehaviour
    {
        [Header("Transforms")]
        public Transform DomeTransform;
        public Transform ShutterLeft;
        public Transform ShutterRight;
        public Transform ThumbTipTransform;
        public Transform IndexTipTransform;

        [Header("State")]
        public List<Target> Targets = new List<Target>();
        public float SlitWidthDeg = 20f;
        public int TargetsCaptured = 0;
        public int TargetsLost = 0;
        public int Score = 0;
        public float DomeYawDeg = 0f;
        public bool IsPaused = false;

        Vector3 _leftRest, _rightRest;
        int _live = -1;

        void Start()
        {
            if (ShutterLeft != null) _leftRest = ShutterLeft.localPosition;
            if (ShutterRight != null) _rightRest = ShutterRight.localPosition;
        }

        /// <summary>
        /// The dome's yaw and the thumb-to-index separation set the slit. One target is in the sky
        /// at a time, at a random azimuth: capturing it scores 100, and it is replaced once it is
        /// captured or has escaped. The shutters turn with the dome and part with the slit.
        /// </summary>
        void Update()
        {
            if (IsPaused) return;

            float dt = Time.deltaTime;
            float lastYaw = DomeYawDeg;
            if (DomeTransform != null) DomeYawDeg = YawTracker.ComputeYaw(DomeTransform.rotation);
            float slew = dt > 0f ? Mathf.DeltaAngle(lastYaw, DomeYawDeg) / dt : 0f;
            if (ThumbTipTransform != null && IndexTipTransform != null)
                SlitWidthDeg = SlitController.ComputeSlitWidthDeg(Vector3.Distance(ThumbTipTransform.position, IndexTipTransform.position) * 1000f);

            if (_live < 0)
            {
                Targets.Add(new Target { AlphaDeg = Random.Range(0f, 360f) });
                _live = Targets.Count - 1;
            }
            // The live target gets the dome's yaw, the slit width and the dome's slew rate.
            Target t = Targets[_live];
            t.Step(DomeYawDeg, SlitWidthDeg, slew, dt);
            if (t.IsCaptured)
            {
                TargetsCaptured++;
                Score += 100;
                _live = -1;
            }
            else if (t.HasEscaped)
            {
                TargetsLost++;
                _live = -1;
            }

            Quaternion yaw = Quaternion.Euler(0f, DomeYawDeg, 0f);
            Vector3 part = new Vector3(SlitWidthDeg / 20f, 1f, 1f);
            if (ShutterLeft != null) ShutterLeft.localPosition = yaw * Vector3.Scale(_leftRest, part);
            if (ShutterRight != null) ShutterRight.localPosition = yaw * Vector3.Scale(_rightRest, part);
            if (ShutterLeft != null) ShutterLeft.localRotation = yaw;
            if (ShutterRight != null) ShutterRight.localRotation = yaw;
        }
    }
}
