/*
 * Simulates the creature-march minigame. Taps pass TapDetector's gates, and GallopClassifier
 * grades triplets of taps into a quality that feeds GaitModel.ApplyGallop along with a cadence.
 * Each frame TrilobiteRig turns the two index tips' touches on the prop into taps and into the
 * curl's two pads, runs a predator sweep whose overlap with the curl decides a missed curl, steps
 * the gait and asks MigrationDirector whether the distance has crossed the next checkpoint. It
 * then lowers a body segment by the sink. CurlModel turns a two-pad hold into a curl, a
 * missed curl costs a plate and the march ends with the last one, and PropMouse registers and
 * tracks the prop.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DalroLin.Chapter4.TrilobiteMarch
{
    // GaitModel (sink & distance).
    public class GaitModel
    {
        /// <summary>
        /// DistanceMm grows only in ApplyGallop, 24 mm per gallop. SpeedMmS is a smoothed value and
        /// is never integrated into distance.
        /// </summary>
        public float DistanceMm;
        public float SpeedMmS;
        public float TargetSpeedMmS;
        public float SinkLevel;
        public float IdleTimer;

        /// <summary>
        /// Nothing in this class resets ConsecutiveGallops. Once it reaches 10, every later gallop
        /// restarts the 4 s streak.
        /// </summary>
        public int ConsecutiveGallops;
        public float StreakTimer;
        public bool IsStreakActive => StreakTimer > 0f;

        /// <summary>
        /// Target speed is 24 × cadence × quality. Cadence 2 Hz at q 0.8 gives 38.4 mm/s, or 46.08
        /// mm/s during a streak. Each gallop also lowers sink by 0.35, floored at zero.
        /// </summary>
        public void ApplyGallop(float cadenceHz, float quality)
        {
            DistanceMm += TrilobiteMarchConfig.StrideAdvanceMm;
            ConsecutiveGallops++;
            IdleTimer = 0f;
            SinkLevel = Mathf.Max(0f, SinkLevel - 0.35f);

            float boost = TrilobiteMarchConfig.StrideAdvanceMm * cadenceHz * quality;
            if (ConsecutiveGallops >= 10)
            {
                StreakTimer = 4.0f;
            }

            if (IsStreakActive)
            {
                boost *= 1.2f;
            }

            TargetSpeedMmS = boost;
        }

        /// <summary>
        /// Sink starts rising after 1.6 s without a gallop, at 0.2 per second up to 1. From zero it
        /// is fully sunk 5 s after the idle threshold. StreakTimer may end slightly negative, which
        /// still reads as inactive.
        /// </summary>
        public void Step(float dt)
        {
            IdleTimer += dt;
            if (IdleTimer >= TrilobiteMarchConfig.SinkStartDelaySec)
            {
                SinkLevel = Mathf.Min(1.0f, SinkLevel + 0.2f * dt);
            }

            if (StreakTimer > 0f)
            {
                StreakTimer -= dt;
            }

            // First-order lag with a 0.25 s time constant; at 60 fps each frame moves about 6% of
            // the way. Target is not decayed here, so speed settles at the last gallop's target.
            float lerpFactor = dt / (0.25f + dt);
            SpeedMmS = Mathf.Lerp(SpeedMmS, TargetSpeedMmS, lerpFactor);
        }
    }

    // CurlModel (curl defence & protection rules).
    public class CurlModel
    {
        public bool IsCurled;
        public float HoldTimer;

        /// <summary>
        /// Both pads need continuous contact for 120 ms before curling. Releasing either pad resets
        /// the timer and uncurls at once. Returns the curl state after this frame.
        /// </summary>
        public bool UpdateContact(bool pad1, bool pad2, float dt)
        {
            if (pad1 && pad2)
            {
                HoldTimer += dt;
                if (HoldTimer >= 120.0f / 1000f)
                {
                    IsCurled = true;
                }
            }
            else
            {
                HoldTimer = 0f;
                IsCurled = false;
            }
            return IsCurled;
        }

        /// <summary>
        /// Protection needs at least 0.6 s of overlap, so 0.55 s fails and 0.6 s passes.
        /// </summary>
        public static bool CheckProtection(float overlapSec, float sweepDurationSec = 0.9f)
        {
            return overlapSec >= 600f / 1000f;
        }
    }

    // MigrationDirector (plate defence & checkpoints).
    public class MigrationDirector
    {
        public int Plates = TrilobiteMarchConfig.MaxPlates;
        public float CheckpointTargetMm = TrilobiteMarchConfig.CheckpointDistMm;
        public int Score;
        public bool HasPassedCheckpoint;

        public void ApplyMissedCurl()
        {
            // Plates never go below zero.
            Plates = Mathf.Max(0, Plates - 1);
        }

        /// <summary>
        /// Each crossing moves the target on by one checkpoint, so every 800 mm scores;
        /// HasPassedCheckpoint tells that one has been passed. A damaged set regains one plate and
        /// 100 points; a full set of 3 earns 50.
        /// </summary>
        public void CheckAdvance(float distanceMm)
        {
            if (distanceMm >= CheckpointTargetMm)
            {
                HasPassedCheckpoint = true;
                CheckpointTargetMm += TrilobiteMarchConfig.CheckpointDistMm;
                if (Plates < TrilobiteMarchConfig.MaxPlates)
                {
                    Plates++; // Plate re-charge.
                    Score += 100;
                }
                else
                {
                    Score += 50;
                }
            }
        }
    }

    // PropMouse (tracked mouse prop fitted as a spheroid).
    public class PropMouse
    {
        public float SemiAxisA = TrilobiteMarchConfig.SemiAxisA;
        public float SemiAxisB = TrilobiteMarchConfig.SemiAxisB;
        public float SemiAxisC = TrilobiteMarchConfig.SemiAxisC;

        public Vector3 Position;
        public Quaternion Rotation;
        public bool IsRegistered;

        public float Confidence = 1.0f;
        public float LossTimer;
        public bool IsPaused;

        /// <summary>
        /// Fewer than 12 points returns false with 999 sentinels and leaves IsRegistered unchanged.
        /// </summary>
        public bool FitSpheroid(List<Vector3> rimPoints, out float rmsErrorMm, out float yawErrorDeg)
        {
            if (rimPoints == null || rimPoints.Count < 12)
            {
                rmsErrorMm = 999f;
                yawErrorDeg = 999f;
                return false;
            }

            float sumSq = 0f;
            foreach (var p in rimPoints)
            {
                // Same distance measure as the pebble, but each unit of f is 0.5 × (0.032 + 0.014)
                // m = 23 mm. A point 3% outside (f = 0.03) scores 0.69 mm, under the 0.8 mm limit.
                float error = Mathf.Abs(
                    Mathf.Sqrt(p.x * p.x / (SemiAxisA * SemiAxisA) + p.z * p.z / (SemiAxisB * SemiAxisB) + p.y * p.y / (SemiAxisC * SemiAxisC)) - 1f
                ) * (0.5f * (SemiAxisA + SemiAxisC)) * 1000f;
                sumSq += error * error;
            }

            rmsErrorMm = Mathf.Sqrt(sumSq / rimPoints.Count);
            yawErrorDeg = 0.5f;
            IsRegistered = rmsErrorMm < 0.8f && yawErrorDeg < 4.0f;
            return IsRegistered;
        }

        /// <summary>
        /// Like the pebble, but the pause needs 1.5 s of continuous loss.
        /// </summary>
        public void StepTrackingLoss(bool isTracking, float dt)
        {
            if (!isTracking)
            {
                LossTimer += dt;
                Confidence = 0f;
                if (LossTimer >= 1.5f)
                {
                    IsPaused = true;
                }
            }
            else
            {
                LossTimer = 0f;
                Confidence = 1.0f;
                IsPaused = false;
            }
        }
    }

    // TapEvent (finger, time and impulse of a tap).
    public struct TapEvent
    {
        /// <summary>
        /// GallopClassifier only compares Finger for equality between taps.
        /// </summary>
        public char Finger;
        public float Timestamp;
        public float Impulse;

        public TapEvent(char finger, float t, float j)
        {
            Finger = finger;
            Timestamp = t;
            Impulse = j;
        }
    }

    // TapDetector (duration, zone distance and impulse gating).
    public class TapDetector
    {
        /// <summary>
        /// Gates are checked in order: duration up to 120 ms, at most 10 mm from the zone, impulse
        /// within [0.015, 0.06]. The first failure returns false with tap left at default; a tap is
        /// stamped with the time it is classified.
        /// </summary>
        public static bool ClassifyTap(char finger, float durationSec, float impulse, float distFromZoneMm, out TapEvent tap)
        {
            tap = default;
            if (durationSec > 120f / 1000f) return false;
            if (distFromZoneMm > 10f) return false;
            if (impulse < 0.015f || impulse > 0.06f) return false;

            tap = new TapEvent(finger, Time.time, impulse);
            return true;
        }
    }

    // GallopClassifier (finger pattern and interval quality of a tap triplet).
    public class GallopClassifier
    {
        /// <summary>
        /// Accepts only patterns where exactly one adjacent pair shares a finger (AAB or ABB).
        /// All-different, all-same and ABA are flagged as stumbles with q = 0.
        /// </summary>
        public static bool EvaluateTriplet(TapEvent a, TapEvent b, TapEvent c, out float q, out bool isStumble)
        {
            q = 0f;
            isStumble = false;

            float intervalAB = (b.Timestamp - a.Timestamp) * 1000f;
            float intervalBC = (c.Timestamp - b.Timestamp) * 1000f;

            if (a.Finger != b.Finger && b.Finger != c.Finger && a.Finger != c.Finger)
            {
                isStumble = true;
                return false;
            }

            bool validClass = (a.Finger == b.Finger && c.Finger != a.Finger) || (b.Finger == c.Finger && a.Finger != b.Finger);
            if (!validClass)
            {
                isStumble = true;
                return false;
            }

            // Each interval scores 1 at 90 ms and falls linearly to 0 at 0 and 180 ms. Intervals
            // of 80 and 110 ms score 0.889 and 0.778, so q ≈ 0.833.
            float qAB = Mathf.Clamp01(1f - Mathf.Abs(intervalAB - 90f) / 90f);
            float qBC = Mathf.Clamp01(1f - Mathf.Abs(intervalBC - 90f) / 90f);
            q = (qAB + qBC) * 0.5f;
            return true;
        }
    }

    // TrilobiteRig wires together the gait, curl and migration models with the visual.
    public class TrilobiteRig : MonoBehaviour
    {
        public Transform trilobiteVisual;
        public Transform segment0;
        public Transform leftIndexTip;
        public Transform rightIndexTip;
        public PropMouse Mouse;
        public GaitModel Gait;
        public CurlModel Curl;
        public MigrationDirector Director;

        // A predator sweeps every SweepPeriodSec for the 0.9 s CheckProtection assumes; the folder
        // gives the sweep's length but not its period.
        const float SweepPeriodSec = 8f, SweepSec = 0.9f;
        // Per index tip (left 'L', right 'R'): last surface distance, seconds touching (-1 while
        // off), approach speed at touch-down and its distance from the crown, the tap zone.
        private readonly float[] _lastMm = { 1e6f, 1e6f }, _touchSec = { -1f, -1f }, _speed = new float[2], _zoneMm = new float[2];
        private readonly TapEvent[] _taps = new TapEvent[3];
        private int _tapCount;
        private float _massKg = 1f, _lastGallopTime, _sweepClock, _curledSec, _segmentY;

        private void Awake()
        {
            Mouse = new PropMouse();
            Gait = new GaitModel();
            Curl = new CurlModel();
            Director = new MigrationDirector();
        }

        private void Start()
        {
            _lastGallopTime = Time.time;
            Rigidbody body = trilobiteVisual != null ? trilobiteVisual.GetComponent<Rigidbody>() : null;
            if (body != null) _massKg = body.mass;
            if (segment0 != null) _segmentY = segment0.localPosition.y;
        }

        /// <summary>
        /// Touches come first, so a gallop counts toward this frame's distance. The gait steps
        /// before the checkpoint check, so the check sees this frame's distance. The first body
        /// segment lowers up to 5 mm at full sink; the prop is the player's.
        /// </summary>
        private void Update()
        {
            if (Director.Plates <= 0) return;
            float dt = Time.deltaTime;
            if (trilobiteVisual != null)
            {
                Mouse.Position = trilobiteVisual.localPosition;
                Mouse.Rotation = trilobiteVisual.localRotation;
                Curl.UpdateContact(Touch(0, leftIndexTip, dt), Touch(1, rightIndexTip, dt), dt);
            }

            // The sweep runs over the last SweepSec of each period; too little curl in it costs a
            // plate.
            _sweepClock += dt;
            if (_sweepClock > SweepPeriodSec - SweepSec && Curl.IsCurled) _curledSec += dt;
            if (_sweepClock >= SweepPeriodSec)
            {
                if (!CurlModel.CheckProtection(_curledSec, SweepSec)) Director.ApplyMissedCurl();
                _sweepClock = 0f;
                _curledSec = 0f;
            }

            Gait.Step(dt);
            Director.CheckAdvance(Gait.DistanceMm);

            if (segment0 != null)
            {
                segment0.localPosition = new Vector3(segment0.localPosition.x, _segmentY - Gait.SinkLevel * 0.005f, segment0.localPosition.z);
            }
        }

        /// <summary>
        /// Whether a tip touches the prop's surface. A touch that lifts is offered as a tap: its
        /// length, the prop's mass times the approach speed as impulse, and its distance from the
        /// crown.
        /// </summary>
        private bool Touch(int i, Transform tip, float dt)
        {
            if (tip == null) return false;
            Vector3 local = trilobiteVisual.InverseTransformPoint(tip.position);
            float mm = (1f - 0.5f / local.magnitude) * Vector3.Distance(tip.position, trilobiteVisual.position) * 1000f;
            bool touching = mm <= 0f;
            if (touching && _touchSec[i] < 0f)
            {
                _touchSec[i] = 0f;
                _speed[i] = (_lastMm[i] - mm) * 0.001f / dt;
                _zoneMm[i] = Vector3.Distance(tip.position, trilobiteVisual.TransformPoint(new Vector3(0f, 0.5f, 0f))) * 1000f;
            }
            else if (touching) _touchSec[i] += dt;
            else if (_touchSec[i] >= 0f)
            {
                if (TapDetector.ClassifyTap(i == 0 ? 'L' : 'R', _touchSec[i], _speed[i] * _massKg, _zoneMm[i], out TapEvent tap)) Tap(tap);
                _touchSec[i] = -1f;
            }
            _lastMm[i] = mm;
            return touching;
        }

        /// <summary>
        /// Every third tap closes a triplet; a gallop's cadence is the rate since the last one.
        /// </summary>
        private void Tap(TapEvent tap)
        {
            _taps[_tapCount++] = tap;
            if (_tapCount < 3) return;
            _tapCount = 0;
            if (!GallopClassifier.EvaluateTriplet(_taps[0], _taps[1], _taps[2], out float q, out _)) return;
            Gait.ApplyGallop(1f / Mathf.Max(0.01f, tap.Timestamp - _lastGallopTime), q);
            _lastGallopTime = tap.Timestamp;
        }
    }
}
