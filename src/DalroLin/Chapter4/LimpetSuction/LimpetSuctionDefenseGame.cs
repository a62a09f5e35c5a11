/*
 * Covers the limpet game: a rim check for a radius near 22, and a seal detector that needs firm,
 * level, tight contact held for a moment. SealDetector uses separate make and break thresholds so
 * the seal does not flicker: it forms after 0.25 s of force at least 6, tilt at most 4° and gap at
 * most 1.5, and breaks only when force drops under 4, tilt passes 7° or the gap passes 2.
 * WaveDynamics gives how far the shell shifts under a wave and flags presses of 12 or more as
 * costing one integrity. LimpetRig feeds them from the palm's press on the shell and the shell's
 * pose each frame.
 */
using UnityEngine;

namespace DalroLin.Chapter4.LimpetSuction
{
    public class PropShell
    {
        public static bool FitGeometry(Vector3[] rimPoints, out float R, out float rimPlaneTiltDeg)
        {
            if (rimPoints == null || rimPoints.Length < 4) {
                R = 0f; rimPlaneTiltDeg = 90f;
                return false;
            }
            float sumR = 0f;
            for (int i = 0; i < rimPoints.Length; i++) {
                sumR += Mathf.Sqrt(rimPoints[i].x * rimPoints[i].x + rimPoints[i].z * rimPoints[i].z);
            }
            R = sumR / rimPoints.Length;
            // The rim plane's normal comes from its two diagonals; points 0..3 run from the
            // shell's +X to its +Z, −X and −Z, so an upright rim gives +Y and a tilt of 0.
            rimPlaneTiltDeg = Vector3.Angle(Vector3.up, Vector3.Cross(rimPoints[1] - rimPoints[3], rimPoints[0] - rimPoints[2]));
            return Mathf.Abs(R - LimpetSuctionConfig.OuterRadiusMm) < 0.5f && rimPlaneTiltDeg < 1.5f;
        }
    }

    public class SealDetector
    {
        public float DwellSec   = 0f;
        public bool  IsSealed   = false;

        public void Step(float forceN, float tiltDeg, float rimGapMm, float dt)
        {
            if (forceN >= LimpetSuctionConfig.MinSealForceN && tiltDeg <= LimpetSuctionConfig.MaxSealTiltDeg && rimGapMm <= LimpetSuctionConfig.MaxSealGapMm)
            {
                DwellSec += dt;
                if (DwellSec >= LimpetSuctionConfig.SealDwellSec)
                {
                    IsSealed = true;
                }
            }
            else
            {
                // Leaving the make band always restarts the dwell timer, even while the seal
                // holds. For example, a force of 5 keeps an existing seal but resets dwell, so
                // re-sealing after a later break takes a fresh 0.25 s.
                DwellSec = 0f;
                if (forceN < 4.0f || tiltDeg > 7.0f || rimGapMm > 2.0f)
                {
                    IsSealed = false;
                }
            }
        }
    }

    public class WaveDynamics
    {
        public static float ComputeWaveDisplacementMm(bool isSealed, float waveForceN, float durationSec)
        {
            if (isSealed)
            {
                // A sealed shell shifts 0.45 mm under a wave, and an unsealed one shifts 40 mm.
                return 0.45f;
            }
            return 40f;
        }

        public static bool CheckOverpress(float forceN, out int integrityLoss)
        {
            if (forceN >= LimpetSuctionConfig.OverpressLimitN)
            {
                integrityLoss = 1;
                return true;
            }
            integrityLoss = 0;
            return false;
        }
    }

    public class LimpetRig : MonoBehaviour
    {
        [Header("Transforms")]
        public Transform ShellTransform;
        public Transform ReefTransform;
        public Transform PalmTransform;

        [Header("State")]
        public SealDetector Seal = new SealDetector();
        public int DislodgedCount = 0;
        public int ConsumedAlgaeCells = 0;
        public int Integrity = 3;
        public bool IsPaused = false;

        // A wave of WaveForceN strikes every WavePeriodSec; the folder gives its force but not its
        // timing.
        const float WaveForceN = 10f, WavePeriodSec = 5f;
        static readonly Vector3[] RimLocal = { new Vector3(0.5f, 0f, 0f), new Vector3(0f, 0f, 0.5f), new Vector3(-0.5f, 0f, 0f), new Vector3(0f, 0f, -0.5f) };
        readonly Vector3[] _rim = new Vector3[4];
        float _restY = float.MaxValue, _waveClock;
        bool _overpressed;

        /// <summary>
        /// The palm's depth inside the shell presses it at 1 N per mm; the tilt comes from the rim
        /// fit and the gap from how far the shell sits above the lowest point it has rested at.
        /// Each press that crosses the overpress limit costs integrity, and each wave dislodges an
        /// unsealed shell. The round ends when integrity runs out.
        /// </summary>
        void Update()
        {
            if (IsPaused || Integrity <= 0 || ShellTransform == null) return;
            float dt = Time.deltaTime;
            float force = PalmTransform == null ? 0f
                : Mathf.Max(0f, ShellTransform.lossyScale.x * 500f - Vector3.Distance(PalmTransform.position, ShellTransform.position) * 1000f);
            for (int i = 0; i < 4; i++) _rim[i] = (ShellTransform.TransformPoint(RimLocal[i]) - ShellTransform.position) * 1000f;
            PropShell.FitGeometry(_rim, out _, out float tiltDeg);
            float y = ShellTransform.localPosition.y;
            _restY = Mathf.Min(_restY, y);
            Seal.Step(force, tiltDeg, (y - _restY) * 1000f, dt);

            bool over = WaveDynamics.CheckOverpress(force, out int loss);
            if (over && !_overpressed) Integrity = Mathf.Max(0, Integrity - loss);
            _overpressed = over;

            _waveClock += dt;
            if (_waveClock < WavePeriodSec) return;
            _waveClock = 0f;
            if (WaveDynamics.ComputeWaveDisplacementMm(Seal.IsSealed, WaveForceN, dt) > LimpetSuctionConfig.DislodgeThresholdMm) DislodgedCount++;
        }
    }
}
