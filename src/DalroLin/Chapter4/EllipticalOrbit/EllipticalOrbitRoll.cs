/*
 * Simulates an egg rolled around a core. RollModel keeps roll speed, heading angle and distance
 * travelled; speed falls at a constant rate, a stall flag latches when it stays slow, and nudges
 * add speed or turn the heading. CoreRig turns a palm's arrival at the egg into a nudge paid with
 * a token, rolls the egg round the core on its heading and curvature, and shows it on the
 * Satellite part, yawed by the heading. Dust capture, tail cuts, orbit closure, ellipticity
 * scoring and the nudge token pool are separate tallies that the rig feeds with the egg's
 * distances and angles; a launched egg that stalls ends the run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.EllipticalOrbit
{
    public class CoreRig : MonoBehaviour
    {
        public Transform eggVisual;
        public Transform coreCenter;
        /// <summary>
        /// The builder's Satellite sphere: the "egg" and "visual" words bind eggVisual to the
        /// player's prop, so Start shows the egg here instead.
        /// </summary>
        public Transform satelliteSphere;
        /// <summary>
        /// The palm that nudges the egg.
        /// </summary>
        public Transform nudgeHand;
        public PropEgg Egg;
        public RollModel Roll;
        public NudgeClassifier Nudge;
        public DustSystem Dust;
        public TailSystem Tail;
        public OrbitTracker Orbit;
        public int Score;
        /// <summary>
        /// Set by the first nudge; the run is over once the launched egg stalls.
        /// </summary>
        public bool IsLaunched;
        public bool IsOver => IsLaunched && Roll.IsStalled;

        // Egg position on the table plane in mm from the core, the lap's start, its radii, the
        // last angle around the core and the hand's last position.
        private Vector2 _posMm = new Vector2(80f, 0f);
        private Vector2 _lapStartMm;
        private float _lapMinMm = float.MaxValue, _lapMaxMm, _lastAngleDeg;
        private Vector3 _lastHand;
        private bool _handInside;
        // Trail samples every 6 mm of travel, with the heading at each, for tail cuts.
        private readonly Vector2[] _trail = new Vector2[48];
        private readonly float[] _trailAlpha = new float[48];
        private int _trailCount;
        private float _trailTravel;

        private void Awake()
        {
            Egg = new PropEgg();
            Roll = new RollModel();
            Nudge = new NudgeClassifier();
            Dust = new DustSystem();
            Tail = new TailSystem();
            Orbit = new OrbitTracker();
        }

        private void Start()
        {
            if (satelliteSphere != null) eggVisual = satelliteSphere;
            Dust.Seed(8);
            // Heading pi runs toward -Z, so the curvature bends the egg round the core.
            Roll.AlphaRad = Mathf.PI;
            _lapStartMm = _posMm;
            _lastAngleDeg = Mathf.Atan2(_posMm.y, _posMm.x) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// A palm arriving at the egg spends a token and nudges it with the hand's momentum at
        /// the egg's mass: along the heading as prograde, otherwise as a flank nudge at the palm's
        /// sideways lever. The launched egg rolls along its heading, turning by the model's
        /// curvature, captures dust, cuts its own trail, and pays the closure bonus and the
        /// ellipticity score for each lap that returns to its start.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            if (IsOver || coreCenter == null || dt <= 0f) return;
            Vector3 heading = new Vector3(Mathf.Sin(Roll.AlphaRad), 0f, Mathf.Cos(Roll.AlphaRad));
            Vector3 eggWorld = coreCenter.position + new Vector3(_posMm.x, 0f, _posMm.y) * 0.001f;
            Egg.Position = coreCenter.localPosition + new Vector3(_posMm.x, 0f, _posMm.y) * 0.001f;
            if (eggVisual != null)
            {
                eggVisual.localPosition = Egg.Position;
                // Only the yaw comes from AlphaRad; the egg's tracked Rotation is not applied to
                // the visual.
                eggVisual.localRotation = Quaternion.Euler(0, Roll.AlphaRad * Mathf.Rad2Deg, 0);
            }
            if (nudgeHand != null)
            {
                Vector3 handVel = (nudgeHand.position - _lastHand) / dt;
                _lastHand = nudgeHand.position;
                bool inside = Vector3.Distance(nudgeHand.position, eggWorld) <= 0.02f;
                if (inside && !_handInside && handVel.magnitude > 0.05f && Nudge.TrySpendToken())
                {
                    float impulse = RollModel.Mass * handVel.magnitude * 1000f;
                    if (Vector3.Dot(handVel.normalized, heading) >= 0.7f) Roll.ApplyProgradeNudge(impulse);
                    else Roll.ApplyFlankNudge(impulse, Vector3.Dot(nudgeHand.position - eggWorld, Vector3.Cross(Vector3.up, heading)) * 1000f);
                    IsLaunched = true;
                }
                _handInside = inside;
            }
            if (!IsLaunched) return;

            float before = Roll.TotalTravelMm;
            Roll.Step(dt);
            float ds = Roll.TotalTravelMm - before;
            Roll.AlphaRad += RollModel.ComputeCurvatureMmInv(Roll.AlphaRad) * ds;
            _posMm += new Vector2(Mathf.Sin(Roll.AlphaRad), Mathf.Cos(Roll.AlphaRad)) * ds;
            Dust.CheckCapture(_posMm, EllipticalOrbitConfig.DustCaptureRadiusMm);

            _trailTravel += ds;
            if (_trailTravel >= 6f)
            {
                _trailTravel = 0f;
                // Samples older than the last eight are far enough behind to be crossed.
                for (int i = 0; i < _trailCount - 8; i++)
                    if (Tail.CheckCut(Vector2.Distance(_posMm, _trail[i]), Mathf.Abs(Mathf.DeltaAngle(Roll.AlphaRad * Mathf.Rad2Deg, _trailAlpha[i] * Mathf.Rad2Deg))))
                        break;
                if (_trailCount == _trail.Length) { System.Array.Copy(_trail, 1, _trail, 0, _trailCount - 1); System.Array.Copy(_trailAlpha, 1, _trailAlpha, 0, _trailCount - 1); _trailCount--; }
                _trail[_trailCount] = _posMm;
                _trailAlpha[_trailCount++] = Roll.AlphaRad;
            }

            float r = _posMm.magnitude, angle = Mathf.Atan2(_posMm.y, _posMm.x) * Mathf.Rad2Deg;
            _lapMinMm = Mathf.Min(_lapMinMm, r);
            _lapMaxMm = Mathf.Max(_lapMaxMm, r);
            Orbit.UnwrappedAngleDeg += Mathf.DeltaAngle(_lastAngleDeg, angle);
            _lastAngleDeg = angle;
            if (Orbit.CheckClosure(Mathf.Abs(Orbit.UnwrappedAngleDeg), Vector2.Distance(_posMm, _lapStartMm), out int bonus))
            {
                Score += bonus + OrbitJudge.ScoreEllipticity((_lapMaxMm - _lapMinMm) / (_lapMaxMm + _lapMinMm));
                Orbit.UnwrappedAngleDeg = 0f;
                _lapStartMm = _posMm;
                _lapMinMm = float.MaxValue;
                _lapMaxMm = 0f;
            }
        }
    }

    public class PropEgg
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public bool IsRegistered;
        public float Confidence = 1.0f;

        public float SemiAxisA = EllipticalOrbitConfig.SemiAxisA;
        public float SemiAxisB = EllipticalOrbitConfig.SemiAxisB;
        public float SemiAxisC = EllipticalOrbitConfig.SemiAxisC;

        public float LossTimer;
        public bool IsPaused;

        /// <summary>
        /// Works like the pod egg's fit, with a 26.75 mm mean semi-axis and a looser 4 degree yaw
        /// gate. The fixed yaw of 0.5 always passes, so the 0.7 mm RMS limit decides.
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
                float scaledRadiusSq = (p.x * p.x / (SemiAxisA * SemiAxisA)) +
                                       (p.z * p.z / (SemiAxisB * SemiAxisB)) +
                                       (p.y * p.y / (SemiAxisC * SemiAxisC));

                float deviation = Mathf.Abs(Mathf.Sqrt(scaledRadiusSq) - 1.0f) * ((SemiAxisA + SemiAxisC) / 2f * 1000f);
                errorSum += deviation * deviation;
            }

            rmsErrorMm = Mathf.Sqrt(errorSum / rimPoints.Count);
            yawErrorDeg = 0.5f;

            IsRegistered = (rmsErrorMm < 0.7f && yawErrorDeg < 4.0f);
            return IsRegistered;
        }

        /// <summary>
        /// Confidence is binary: 0 while lost and 1 while tracked. A pause needs one second of
        /// unbroken loss.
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

    public class RollModel
    {
        public const float Mass = EllipticalOrbitConfig.MassKg;
        public const float A = 22.5f;
        public const float C = 31.0f;

        public float SpeedMmS = 0f;
        public float AlphaRad = 0f;
        public float TotalTravelMm = 0f;
        public float StallTimer = 0f;
        public bool IsStalled = false;

        /// <summary>
        /// Blends cos² over p with sin² over A and inverts the sum. Psi 0 returns p (about 42.71
        /// mm), a right angle returns A (22.5 mm), and 45 degrees gives about 29.5 mm.
        /// </summary>
        public static float ComputeEffectiveRadiusMm(float psiRad)
        {
            float cos = Mathf.Cos(psiRad);
            float sin = Mathf.Sin(psiRad);
            float p = 42.711113f;
            return 1f / ((cos * cos) / p + (sin * sin) / A);
        }

        /// <summary>
        /// Swings between -0.004 and 0.02 per mm with period π in alpha. It peaks at alpha = π/4
        /// and sits at the 0.008 baseline at 0 and π/2.
        /// </summary>
        public static float ComputeCurvatureMmInv(float alphaRad)
        {
            return 0.008f + 0.012f * Mathf.Sin(2f * alphaRad);
        }

        public void ApplyProgradeNudge(float impulseMNs)
        {
            // The 0.001 and 1000 factors cancel, so each impulse unit adds about 13.33 mm/s
            // against the 0.075 mass; 3 units add 40 mm/s. No cap is applied.
            SpeedMmS += (impulseMNs * 0.001f) / Mass * 1000f;
        }

        public void ApplyFlankNudge(float impulseMNs, float leverMm)
        {
            // Three impulse units at a 20 mm lever turn the heading by 0.27 rad, scaling linearly
            // with both. AlphaRad is never wrapped.
            float nJEquiv = impulseMNs / 3f;
            AlphaRad += nJEquiv * (leverMm / 20f) * 0.27f;
        }

        /// <summary>
        /// Speed falls at a constant 43.39 mm/s² down to zero, and travel uses the mean of old and
        /// new speed. For example, 100 mm/s over 0.1 s ends near 95.66 and adds about 9.78 mm. At
        /// 0.1 mm/s or below, neither speed nor travel changes.
        /// </summary>
        public void Step(float dt)
        {
            if (SpeedMmS > 0.1f)
            {
                float friction = 43.39f;
                float nextSpeed = Mathf.Max(0f, SpeedMmS - friction * dt);
                TotalTravelMm += (SpeedMmS + nextSpeed) * 0.5f * dt;
                SpeedMmS = nextSpeed;
            }

            // A stall needs 1.2 s continuously below 25 mm/s. Once IsStalled is set, nothing in
            // this class clears it, even if a nudge restores speed.
            if (SpeedMmS < 25f)
            {
                StallTimer += dt;
                if (StallTimer >= 1.2f) IsStalled = true;
            }
            else
            {
                StallTimer = 0f;
            }
        }
    }

    public class NudgeClassifier
    {
        /// <summary>
        /// Allows six nudges. TrySpendToken decrements only while tokens remain and returns false
        /// at zero.
        /// </summary>
        public int Tokens = 6;

        public bool TrySpendToken()
        {
            if (Tokens > 0)
            {
                Tokens--;
                return true;
            }
            return false;
        }
    }

    public class DustParticle
    {
        public Vector2 PositionMm;
        public bool IsCaptured = false;

        public DustParticle(Vector2 pos)
        {
            PositionMm = pos;
        }
    }

    public class DustSystem
    {
        public List<DustParticle> Particles { get; } = new List<DustParticle>();
        public int CapturedCount = 0;

        /// <summary>
        /// Places particles at equal angle steps on an ellipse with 80 mm and 50 mm semi-axes, so
        /// Seed(4) gives (80,0), (0,50), (-80,0) and (0,-50). Reseeding clears both the list and
        /// the captured count, and a count of 0 leaves the list empty.
        /// </summary>
        public void Seed(int count)
        {
            Particles.Clear();
            CapturedCount = 0;
            for (int i = 0; i < count; i++)
            {
                float angle = (float)i / count * Mathf.PI * 2f;
                Particles.Add(new DustParticle(new Vector2(Mathf.Cos(angle) * 80f, Mathf.Sin(angle) * 50f)));
            }
        }

        /// <summary>
        /// One call takes every uncaptured particle within the radius (inclusive, 14 mm by
        /// default), and each particle is taken at most once. Returns true if any was taken in this
        /// call.
        /// </summary>
        public bool CheckCapture(Vector2 eggPosMm, float captureRadiusMm = EllipticalOrbitConfig.DustCaptureRadiusMm)
        {
            bool captured = false;
            foreach (var p in Particles)
            {
                if (!p.IsCaptured && Vector2.Distance(eggPosMm, p.PositionMm) <= captureRadiusMm)
                {
                    p.IsCaptured = true;
                    CapturedCount++;
                    captured = true;
                }
            }
            return captured;
        }
    }

    public class TailSystem
    {
        public int CutsCount = 0;

        /// <summary>
        /// A cut needs a distance of at most 9 mm and a crossing angle of at least 30 degrees.
        /// Every qualifying call counts, including repeats.
        /// </summary>
        public bool CheckCut(float distanceMm, float crossingAngleDeg)
        {
            if (distanceMm <= EllipticalOrbitConfig.TailCutDistMm && crossingAngleDeg >= 30f)
            {
                CutsCount++;
                return true;
            }
            return false;
        }
    }

    public class OrbitTracker
    {
        public float UnwrappedAngleDeg = 0f;
        public float StartPositionMm = 0f;

        /// <summary>
        /// Closure needs at least 300 degrees of unwrapped travel and a return within 24 mm, and
        /// pays a flat 300. It reads its parameters, not the tracker's own fields.
        /// </summary>
        public bool CheckClosure(float unwrappedDeg, float returnDistMm, out int bonusScore)
        {
            bonusScore = 0;
            if (unwrappedDeg >= 300f && returnDistMm <= 24f)
            {
                bonusScore = 300;
                return true;
            }
            return false;
        }
    }

    public class OrbitJudge
    {
        /// <summary>
        /// Peaks at 200 for e = 0.35 and falls with the square of the miss: e = 0.45 gives 175, e =
        /// 0.55 gives 100, and misses beyond about 0.283 floor at 0.
        /// </summary>
        public static int ScoreEllipticity(float e)
        {
            float dev = e - 0.35f;
            int score = Mathf.RoundToInt(200f - 2500f * (dev * dev));
            return Mathf.Max(0, score);
        }
    }
}
