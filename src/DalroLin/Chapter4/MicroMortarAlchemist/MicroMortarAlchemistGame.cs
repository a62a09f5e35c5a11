/*
 * Covers the mortar game: a rim check for a radius near 15, a linear pestle force, beat scoring,
 * shard grinding and a pour whose flow depends on tilt. The caller feeds a beat score from
 * ScorePhase and a force from ComputeForce into Shard.ApplyGrind. MortarRig's frame loop reads the
 * mortar's tilt, grinds with the fingertip, accumulates poured dose from the current tilt, and
 * EvaluateDose judges that total when the pour ends.
 */
using UnityEngine;

namespace DalroLin.Chapter4.MicroMortarAlchemist
{
    public class PropMortar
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
            // mortar's +X to its +Z, −X and −Z, so an upright rim gives +Y and a tilt of 0.
            rimPlaneTiltDeg = Vector3.Angle(Vector3.up, Vector3.Cross(rimPoints[1] - rimPoints[3], rimPoints[0] - rimPoints[2]));
            return Mathf.Abs(R - MicroMortarConfig.OuterRadiusMm) < 0.5f && rimPlaneTiltDeg < 1.5f;
        }
    }

    public class Pestle
    {
        /// <summary>
        /// The result is never negative: a 3 mm press gives 1.8 and a 4 mm press gives 2.4.
        /// </summary>
        public static float ComputeForce(float penetrationMm)
        {
            // k = 0.6 N/mm linear materials
            return Mathf.Max(0f, penetrationMm * 0.6f);
        }
    }

    public class RhythmClock
    {
        public static float ScorePhase(float phase)
        {
            // An offset under 0.10 in either direction scores full; any other offset scores 0.35
            // and so falls below ApplyGrind's 0.90 bar.
            float delta = Mathf.Abs(phase);
            if (delta < 0.10f) return 1.0f;
            return 0.35f;
        }
    }

    public class Shard
    {
        public float Essence   = 0f;
        public float Impurity  = 0f;
        public bool  IsDissolved = false;

        public void ApplyGrind(float qBeat, float forceN)
        {
            // Force is divided by 0.6 and clamped to 0.3..1.2. A force of 1.8 gives 1.2, so each
            // on-beat stroke adds 8.4 essence and 12 strokes dissolve a fresh shard; each off-beat
            // stroke adds 3 impurity.
            float fNorm = Mathf.Clamp(forceN / 0.6f, 0.3f, 1.2f);
            if (qBeat >= 0.90f)
            {
                Essence += 7f * fNorm;
            }
            else
            {
                Impurity += 3f;
            }
            if (Essence >= 100f)
            {
                IsDissolved = true;
            }
        }
    }

    public class PourController
    {
        public static float ComputeFlowRateGPerS(float tiltDeg)
        {
            // Nothing flows up to 35° of tilt; just past 35° the rate jumps to about 0.52 g/s, and
            // at 90° it reaches 0.9.
            if (tiltDeg <= MicroMortarConfig.MinPourTiltDeg) return 0f;
            return MicroMortarConfig.PourFlowMultiplier * Mathf.Sin(tiltDeg * Mathf.Deg2Rad);
        }

        public static bool EvaluateDose(float doseG, out bool spoiled)
        {
            // A dose of 13 g or more spoils, 8.5 to 11.5 g passes, and a dose between 11.5 and 13
            // g neither passes nor spoils.
            if (doseG >= MicroMortarConfig.SpoilDoseG)
            {
                spoiled = true;
                return false;
            }
            spoiled = false;
            return Mathf.Abs(doseG - MicroMortarConfig.TargetDoseG) <= MicroMortarConfig.DoseToleranceG;
        }
    }

    public class MortarRig : MonoBehaviour
    {
        [Header("Transforms")]
        public Transform MortarTransform;
        public Transform PestleTransform;
        public Transform GolemTransform;
        public Transform IndexTipTransform;

        [Header("State")]
        public Shard CurrentShard = new Shard();
        public float TotalDosePoured = 0f;
        public float TiltDeg = 0f;
        public int ElixirsBrewed = 0;
        public int SpoilsCount = 0;
        public bool IsPaused = false;

        static readonly Vector3[] RimLocal = { new Vector3(0.5f, 0f, 0f), new Vector3(0f, 0f, 0.5f), new Vector3(-0.5f, 0f, 0f), new Vector3(0f, 0f, -0.5f) };
        readonly Vector3[] _rim = new Vector3[4];
        float _lastStroke = -1f, _lastPeriod, _phase, _peakMm;
        bool _pouring;

        /// <summary>
        /// The pestle follows the fingertip. Its press past the mortar's inner surface is one
        /// grinding stroke with the deepest press as its force, and its beat phase is its
        /// interval's drift from the interval before. The tilt comes from the rim fit, and a pour
        /// is judged once the mortar comes back upright: a good or spoiled dose is counted and
        /// emptied, a short one stays to be topped up.
        /// </summary>
        void Update()
        {
            if (IsPaused) return;
            float dt = Time.deltaTime;
            if (MortarTransform != null)
            {
                for (int i = 0; i < 4; i++) _rim[i] = (MortarTransform.TransformPoint(RimLocal[i]) - MortarTransform.position) * 1000f;
                PropMortar.FitGeometry(_rim, out _, out TiltDeg);
                if (PestleTransform != null && IndexTipTransform != null) Grind(IndexTipTransform.position);
            }
            float rho = PourController.ComputeFlowRateGPerS(TiltDeg);
            TotalDosePoured += rho * dt;
            if (_pouring && rho <= 0f)
            {
                bool good = PourController.EvaluateDose(TotalDosePoured, out bool spoiled);
                if (good) ElixirsBrewed++;
                if (spoiled) SpoilsCount++;
                if (good || spoiled) TotalDosePoured = 0f;
            }
            _pouring = rho > 0f;
        }

        void Grind(Vector3 tip)
        {
            PestleTransform.position = tip;
            // In the mortar's unit frame the bowl is the lower half of a 0.5 sphere around the rim
            // centre, so a tip below the rim, inside its circle and past 0.5 presses the bottom.
            Vector3 p = MortarTransform.InverseTransformPoint(tip);
            float penMm = p.y < 0f && p.x * p.x + p.z * p.z < 0.25f ? (p.magnitude - 0.5f) * MortarTransform.lossyScale.x * 1000f : 0f;
            if (penMm > 0f)
            {
                if (_peakMm <= 0f)
                {
                    // The first strokes set the tempo and count as on the beat.
                    float now = Time.time, period = now - _lastStroke;
                    _phase = _lastPeriod > 0f ? period / _lastPeriod - 1f : 0f;
                    _lastPeriod = _lastStroke >= 0f ? period : 0f;
                    _lastStroke = now;
                }
                _peakMm = Mathf.Max(_peakMm, penMm);
                return;
            }
            if (_peakMm <= 0f) return;
            CurrentShard.ApplyGrind(RhythmClock.ScorePhase(_phase), Pestle.ComputeForce(_peakMm));
            _peakMm = 0f;
        }
    }
}
