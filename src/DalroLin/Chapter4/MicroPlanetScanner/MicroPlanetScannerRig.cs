/*
 * Holds the state for scanning a miniature planet anchored on a tracked marble. PropTracker fits
 * or receives the marble pose, and the rig places a scaled Moon hologram at the marble centre and
 * projects the fingertip offset. LockAccumulator turns sustained fingertip proximity into periodic
 * purge events, while MoonState and FeedbackDirector keep corruption, score, purge chain and
 * particles. MicroPlanetScannerRig fixes the per-frame order: session step, marble pose and spin,
 * hologram placement, fingertip projection, then the scan: lock, purge, burrow and waves while the
 * session is in Survey.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.MicroPlanetScanner
{
    public class FeedbackDirector
    {
        public int ActiveParticles { get; private set; }
        public int ParticleBudget => MicroPlanetScannerConfig.MaxParticleBudget;

        /// <summary>
        /// Spawns scanning particles within a budget of 800.
        /// </summary>
        public void SpawnEmbers(int count)
        {
            // The count saturates at the 800 budget.
            ActiveParticles = Mathf.Min(ParticleBudget, ActiveParticles + count);
        }

        public void DecayParticles(float dt)
        {
            // The result is truncated to an integer, so any positive dt below one second removes
            // at least one particle. For example, 500 with dt 0.005 gives 499.5, which becomes
            // 499.
            ActiveParticles = Mathf.Max(0, (int)(ActiveParticles - 100.0f * dt));
        }

        public void Reset()
        {
            ActiveParticles = 0;
        }
    }

    public class HologramRenderer
    {
        public float ScaleFactor => MicroPlanetScannerConfig.MoonScaleFactor; // Moon is 30 mm; marble is 8 mm.

        /// <summary>
        /// Maps the marble's surface position to the Moon's hologram position, keeping the 8 mm marble as the anchor.
        /// </summary>
        public Vector3 TransformPropToVirtual(Vector3 propPoint, Vector3 marbleCenter)
        {
            // Offsets from the marble centre are scaled by 3.75 about that centre. For example,
            // with centre (0,0,0), the point (8,0,0) maps to (30,0,0).
            return ((propPoint - marbleCenter) * ScaleFactor) + marbleCenter;
        }

        public Vector3 GetCoreVirtualPosition(Vector3 marbleCenter)
        {
            return marbleCenter;
        }
    }

    /// <summary>
    /// Accumulates scan contact time. Once the lock reaches the 0.4-second budget a purge is triggered and the lock resets.
    /// </summary>
    public class LockAccumulator
    {
        public float LockTimeSec { get; private set; }
        public bool PurgeTriggered { get; private set; }

        public void Reset()
        {
            LockTimeSec = 0.0f;
            PurgeTriggered = false;
        }

        /// <summary>
        /// PurgeTriggered is cleared on every call, so it is true only on the step that fires. Near
        /// contact (under 8 mm) adds dt; otherwise lock time drains at 1.5 times real time. For
        /// example, at 60 fps it fires after 24 near frames, where the epsilon catches a sum of
        /// 0.39999. A 0.3 s lock drains in 0.2 s once the fingertip leaves.
        /// </summary>
        public bool Step(float distanceMm, float dt)
        {
            PurgeTriggered = false;

            if (distanceMm < MicroPlanetScannerConfig.LockDistanceGateMm)
            {
                LockTimeSec = Mathf.Min(MicroPlanetScannerConfig.LockDurationSec, LockTimeSec + dt);
            }
            else
            {
                LockTimeSec = Mathf.Max(0.0f, LockTimeSec - (1.5f * dt));
            }

            if (LockTimeSec >= MicroPlanetScannerConfig.LockDurationSec - 0.0001f)
            {
                PurgeTriggered = true;
                LockTimeSec = 0.0f;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Unity glue component tying together marble tracking, hologram placement,
    /// fingertip scanning, Moon health and session flow.
    /// </summary>
    public class MicroPlanetScannerRig : MonoBehaviour
    {
        /// <summary>
        /// These systems are created with the component and shared by reference for the whole
        /// session.
        /// </summary>
        [Header("Core Systems")]
        public readonly PropTracker PropTracker = new PropTracker();
        public readonly TripodGate TripodGate = new TripodGate();
        public readonly RollFusion RollFusion = new RollFusion();
        public readonly ScannerProjector ScannerProjector = new ScannerProjector();
        public readonly LockAccumulator LockAccumulator = new LockAccumulator();
        public readonly WormField WormField = new WormField();
        public readonly MoonState MoonState = new MoonState();
        public readonly HologramRenderer HologramRenderer = new HologramRenderer();
        public readonly WaveDirector WaveDirector = new WaveDirector();
        public readonly FeedbackDirector FeedbackDirector = new FeedbackDirector();
        public readonly SessionFSM SessionFSM = new SessionFSM();

        [Header("Transforms")]
        [SerializeField] private Transform marbleTransform;
        [SerializeField] private Transform moonHologramTransform;
        [SerializeField] private Transform rightIndexTipTransform;
        [SerializeField] private Transform rightThumbTipTransform;
        [SerializeField] private Transform[] rightFingerTips;

        /// <summary>
        /// How fast a worm burrows towards the core; the folder gives the 30 mm depth but not the
        /// pace, so a worm left alone strikes the core every 10 s.
        /// </summary>
        private const float BurrowRateMmS = 3f;
        private readonly float[] _tripodMm = new float[3];
        private Quaternion _lastRotation = Quaternion.identity;
        private float _tripodAgeSec;

        private void Start()
        {
            if (marbleTransform != null) _lastRotation = marbleTransform.rotation;
            SessionFSM.TransitionTo(SessionPhase.Survey);
            SpawnWave();
        }

        private void SpawnWave()
        {
            for (int i = 0; i < WaveDirector.QuotaForWave; i++) WormField.SpawnWorm(Random.onUnitSphere);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            // The session steps before any pose is read this frame.
            SessionFSM.Step(dt);
            FeedbackDirector.DecayParticles(dt);

            // Update marble runtime pose
            if (marbleTransform != null)
            {
                // Each frame's pose marks the prop tracked, whatever the last sphere fit reported.
                PropTracker.SetPose(marbleTransform.position, marbleTransform.rotation);
            }

            // The marble's turn since last frame is its spin, which RollFusion integrates.
            if (marbleTransform != null && dt > 0f)
            {
                (marbleTransform.rotation * Quaternion.Inverse(_lastRotation)).ToAngleAxis(out float deg, out Vector3 axis);
                _lastRotation = marbleTransform.rotation;
                if (deg > 180f) deg -= 360f;
                RollFusion.Step(axis * (deg / dt), dt);
            }

            // Update mirrored Moon hologram position and roll fusion rotation
            if (moonHologramTransform != null && marbleTransform != null)
            {
                // The hologram sits on the marble centre, takes RollFusion's rotation and is
                // scaled to 3.75 times the marble.
                moonHologramTransform.position = HologramRenderer.GetCoreVirtualPosition(marbleTransform.position);
                moonHologramTransform.rotation = RollFusion.IntegratedRotation;
                moonHologramTransform.localScale = marbleTransform.localScale * HologramRenderer.ScaleFactor;
            }

            // Project fingertip offset to compute scanner intersection with marble
            if (rightIndexTipTransform != null && marbleTransform != null)
            {
                // The offset is the fingertip relative to the marble centre, turned into the
                // marble's own frame and given in mm.
                Vector3 tipOffsetMm = Quaternion.Inverse(marbleTransform.rotation) * (rightIndexTipTransform.position - marbleTransform.position) * 1000f;
                ScannerProjector.ProjectTip(tipOffsetMm);
                if (SessionFSM.CurrentPhase == SessionPhase.Survey) Scan(dt);
            }
        }

        /// <summary>
        /// The fingertip within the lock gate of the marble's surface builds the lock, 1.5 times as
        /// fast while the index, thumb and middle tips hold a tripod; each full lock purges the
        /// worm nearest the aim. Worms burrow meanwhile. A wave's quota of purges spawns the next
        /// wave, the fifth completes the session, and a destroyed Moon fails it.
        /// </summary>
        private void Scan(float dt)
        {
            Vector3 c = marbleTransform.position;
            float radiusMm = marbleTransform.lossyScale.x * 500f;
            Vector3 a = rightIndexTipTransform.position - c;
            Transform middle = rightFingerTips != null && rightFingerTips.Length > 3 ? rightFingerTips[3] : null;
            bool locked = false;
            if (rightThumbTipTransform != null && middle != null)
            {
                Vector3 b = rightThumbTipTransform.position - c, m = middle.position - c;
                _tripodMm[0] = a.magnitude * 1000f - radiusMm;
                _tripodMm[1] = b.magnitude * 1000f - radiusMm;
                _tripodMm[2] = m.magnitude * 1000f - radiusMm;
                // A contact's age runs while all three tips are inside the release gate.
                float farMm = Mathf.Max(_tripodMm[0], Mathf.Max(_tripodMm[1], _tripodMm[2]));
                _tripodAgeSec = farMm < MicroPlanetScannerConfig.TripodDistReleaseMm ? _tripodAgeSec + dt : 0f;
                float minAngle = Mathf.Min(Vector3.Angle(a, b), Mathf.Min(Vector3.Angle(b, m), Vector3.Angle(a, m)));
                locked = TripodGate.Step(_tripodMm, minAngle, _tripodAgeSec) == TripodState.Locked;
            }
            if (LockAccumulator.Step(a.magnitude * 1000f - radiusMm, locked ? dt * MicroPlanetScannerConfig.LockDrainMultiplier : dt))
            {
                WormInstance target = null;
                float best = float.MaxValue;
                foreach (var w in WormField.ActiveWorms)
                {
                    float off = Vector3.Angle(ScannerProjector.AimDirection, w.PositionOnMoon);
                    if (!w.IsPurged && off < best) { best = off; target = w; }
                }
                if (target != null)
                {
                    WormField.PurgeWorm(target, MoonState);
                    WaveDirector.RecordPurge();
                    FeedbackDirector.SpawnEmbers(100);
                    if (WaveDirector.WaveComplete)
                    {
                        if (WaveDirector.AdvanceWave()) SpawnWave();
                        else SessionFSM.TransitionTo(SessionPhase.Completed);
                    }
                }
            }
            foreach (var w in WormField.ActiveWorms) WormField.StepWormBurrow(w, BurrowRateMmS * dt, MoonState);
            if (MoonState.IsDestroyed) SessionFSM.TransitionTo(SessionPhase.Failed);
        }
    }

    /// <summary>
    /// Tracks Moon corruption and planetary health.
    /// Destruction occurs at 100 corruption. Purge success heals corruption by 10 per successful purge cycle.
    /// </summary>
    public class MoonState
    {
        public int Corruption { get; private set; }
        public int Score { get; private set; }
        public int PurgeChain { get; private set; }

        /// <summary>
        /// The clamp lets corruption reach exactly 100, so five default hits of 20 destroy the
        /// Moon.
        /// </summary>
        public bool IsDestroyed => Corruption >= 100;

        public void ApplyCoreHit(int amount = 20)
        {
            Corruption = Mathf.Clamp(Corruption + amount, 0, 100);
            // A core hit also ends the purge chain.
            PurgeChain = 0;
        }

        public void HealCorruption(int amount = 10)
        {
            Corruption = Mathf.Clamp(Corruption - amount, 0, 100);
            // The chain grows even when corruption is already 0.
            PurgeChain++;
        }

        public void AddScore(int baseScore)
        {
            // Scoring reads the chain, so HealCorruption must run before AddScore for a purge to
            // earn its bonus. For example, after three heals, AddScore(100) gives 100 + 2·50 =
            // 200.
            int bonus = PurgeChain > 1 ? (PurgeChain - 1) * 50 : 0;
            Score += baseScore + bonus;
        }

        public void Reset()
        {
            Corruption = 0;
            Score = 0;
            PurgeChain = 0;
        }
    }

    /// <summary>
    /// Tracks marble sphere fitting.
    /// Radius must evaluate within 8.0 +/- 0.12mm and RMS error <= 0.35mm.
    /// </summary>
    public class PropTracker
    {
        public float MeasuredRadiusMm { get; private set; } = MicroPlanetScannerConfig.MarbleRadiusMm;
        public bool IsTracked { get; private set; }
        public float RmsErrorMm { get; private set; }
        public Vector3 PropCenter { get; private set; } = Vector3.zero;
        public Quaternion PropRotation { get; private set; } = Quaternion.identity;

        private readonly List<Vector3> _points = new List<Vector3>();

        public void AddSamplePoint(Vector3 point)
        {
            _points.Add(point);
            // The list is never cleared here, so from 60 points on, every new point refits the
            // whole growing set.
            if (_points.Count >= 60)
            {
                FitSphere();
            }
        }

        /// <summary>
        /// The fit takes the least-squares centre, the mean distance from it as radius and the RMS
        /// deviation.
        /// Acceptance is fixed at 7.88 to 8.12 mm with an RMS of 0.35 mm or less; expectedRadiusMm
        /// is used only in the fallbacks. Null or empty input reports tracked.
        /// </summary>
        public bool FitSphere(Vector3[] samples, float expectedRadiusMm = MicroPlanetScannerConfig.MarbleRadiusMm)
        {
            if (samples == null || samples.Length == 0)
            {
                MeasuredRadiusMm = expectedRadiusMm;
                RmsErrorMm = 0.0f;
                IsTracked = true;
                return true;
            }

            // The centroid of the point cloud is the origin of the centre solve below
            Vector3 centroid = Vector3.zero;
            for (int i = 0; i < samples.Length; i++)
            {
                centroid += samples[i];
            }
            centroid /= samples.Length;
            // The centre solves the least-squares sphere about the centroid, M·c = Σ q·|q|²/2 with
            // q each sample's offset and M their scatter, so samples from one side of the marble
            // still find its centre; samples with no spread in some direction keep the centroid.
            Vector3 m0 = Vector3.zero;
            Vector3 m1 = Vector3.zero;
            Vector3 m2 = Vector3.zero;
            Vector3 b = Vector3.zero;
            for (int i = 0; i < samples.Length; i++)
            {
                Vector3 q = samples[i] - centroid;
                m0 += q * q.x;
                m1 += q * q.y;
                m2 += q * q.z;
                b += q * (q.sqrMagnitude * 0.5f);
            }
            float det = Vector3.Dot(m0, Vector3.Cross(m1, m2));
            float spread = m0.x + m1.y + m2.z;
            if (Mathf.Abs(det) > 1e-4f * spread * spread * spread)
            {
                centroid += new Vector3(Vector3.Dot(b, Vector3.Cross(m1, m2)), Vector3.Dot(b, Vector3.Cross(m2, m0)), Vector3.Dot(b, Vector3.Cross(m0, m1))) / det;
            }
            PropCenter = centroid;

            // Compute mean distance radius to check if it fits within 8.0 +/- 0.12 mm
            float sumRadiusMm = 0.0f;
            for (int i = 0; i < samples.Length; i++)
            {
                sumRadiusMm += Vector3.Distance(samples[i], centroid);
            }
            sumRadiusMm /= samples.Length;
            // A mean radius under 0.1 is taken to be in metres and scaled by 1000, so 0.008
            // becomes 8 mm. PropCenter keeps the samples' own units.
            MeasuredRadiusMm = (sumRadiusMm < 0.1f) ? (sumRadiusMm * 1000.0f) : sumRadiusMm;
            if (MeasuredRadiusMm < 1.0f) MeasuredRadiusMm = expectedRadiusMm;

            // Compute RMS error residuals
            float rms = 0.0f;
            for (int i = 0; i < samples.Length; i++)
            {
                // Residuals use the same metre-to-millimetre rule, so they are measured in the
                // same units as MeasuredRadiusMm.
                float d = ((sumRadiusMm < 0.1f) ? (Vector3.Distance(samples[i], centroid) * 1000.0f) : Vector3.Distance(samples[i], centroid)) - MeasuredRadiusMm;
                rms += d * d;
            }
            RmsErrorMm = Mathf.Sqrt(rms / samples.Length);

            IsTracked = (MeasuredRadiusMm >= MicroPlanetScannerConfig.MarbleRadiusMinMm && MeasuredRadiusMm <= MicroPlanetScannerConfig.MarbleRadiusMaxMm && RmsErrorMm <= MicroPlanetScannerConfig.SphereFitRmsMaxMm);
            return IsTracked;
        }

        private void FitSphere()
        {
            FitSphere(_points.ToArray(), MicroPlanetScannerConfig.MarbleRadiusMm);
        }

        public void SetPose(Vector3 pos, Quaternion rot)
        {
            // Setting a pose marks the prop tracked regardless of any fit.
            PropCenter = pos;
            PropRotation = rot;
            IsTracked = true;
        }
    }
}
