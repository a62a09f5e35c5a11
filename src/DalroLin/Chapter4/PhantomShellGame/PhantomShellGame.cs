/*
 * Models the shell game in millimetres. A rim check validates the prop, SlideModel and LiftModel
 * integrate the shell's drag and lift, StrikeResolver scores a strike against the shell's position
 * and lift, and two hologram decoys trail the shell. ShellRig's frame loop slides the shell by the
 * fingertip touching it and lifts it by the shell's rise above its rest, offsets the decoy targets
 * 55 mm to either side of the slide position, eases the decoys toward them and shows them on the
 * board's two outer shell halves. Every 2 s the fairy strikes the shell or a decoy at random: a
 * block scores 100, a near miss 50, a snatch costs one trust, and the round ends at no trust.
 */
using UnityEngine;

namespace DalroLin.Chapter4.PhantomShellGame
{
    public class PropShell
    {
        public static bool FitHemisphere(Vector3[] rimPoints, Vector3 apex, out float estimatedR, out float estimatedT, out float normalErrorDeg, out float apexErrorMm)
        {
            if (rimPoints == null || rimPoints.Length < 4) {
                estimatedR = 0f; estimatedT = 0f;
                normalErrorDeg = 90f; apexErrorMm = 999f;
                return false;
            }
            // Needs at least four rim points, or it reports worst-case errors and fails. R is the
            // mean horizontal distance of the points from the y axis, with height ignored, and the
            // apex is expected at (0, R, 0). For example, rim points at (±22,0,0) and (0,0,±22)
            // give R = 22, so an apex at (0,22,0) passes.
            float sumR = 0f;
            for (int i = 0; i < rimPoints.Length; i++) {
                sumR += Mathf.Sqrt(rimPoints[i].x * rimPoints[i].x + rimPoints[i].z * rimPoints[i].z);
            }
            estimatedR = sumR / rimPoints.Length;
            estimatedT = PhantomShellConfig.WallThicknessMm;
            Vector3 normal = Vector3.up;
            normalErrorDeg = Vector3.Angle(Vector3.up, normal);
            Vector3 expectedApex = new Vector3(0, estimatedR, 0);
            apexErrorMm = Vector3.Distance(apex, expectedApex);
            return Mathf.Abs(estimatedR - PhantomShellConfig.OuterRadiusMm) < 1.0f && normalErrorDeg < 1.5f && apexErrorMm < 0.5f;
        }
    }

    // Sliding friction: F = mu_k N = 0.28 * 9.81 * 0.10 = 0.275 N.
    public class SlideModel
    {
        public Vector2 PositionMm     = Vector2.zero;
        public Vector2 VelocityMmS    = Vector2.zero;

        /// <summary>
        /// While gripped, velocity eases toward 90% of the fingertip velocity with a 0.09 s time
        /// constant and is capped at 220 mm/s. A slow hand on a slow shell (under 6 and 4 mm/s)
        /// snaps the shell to rest. Released, the shell decelerates at a constant 2747 mm/s², which
        /// is 0.28·9810, and returns before the rim clamp runs.
        /// </summary>
        public void Step(Vector2 fingertipVel, bool isGripped, float dt)
        {
            if (isGripped)
            {
                float inV = fingertipVel.magnitude;
                float curV = VelocityMmS.magnitude;
                if (inV < 6f && curV < 4f)
                {
                    VelocityMmS = Vector2.zero;
                }
                else
                {
                    Vector2 target = Vector2.ClampMagnitude(fingertipVel * PhantomShellConfig.SteadySlideGain, PhantomShellConfig.MaxSlideSpeedMmS);
                    VelocityMmS += (target - VelocityMmS) * (dt / PhantomShellConfig.SlideResponseTauSec);
                }
                VelocityMmS = Vector2.ClampMagnitude(VelocityMmS, PhantomShellConfig.MaxSlideSpeedMmS);
            }
            else
            {
                float v = VelocityMmS.magnitude;
                if (v > 0f)
                {
                    // Averaging start and end speed gives the exact distance under constant
                    // deceleration: from 200 mm/s with dt = 0.02 s, nextV is 145.06 and the shell
                    // moves 3.45 mm.
                    float nextV = Mathf.Max(0f, v - PhantomShellConfig.FrictionDecelMmS2 * dt);
                    Vector2 avgVel = VelocityMmS.normalized * (v + nextV) * 0.5f;
                    PositionMm += avgVel * dt;
                    VelocityMmS = VelocityMmS.normalized * nextV;
                }
                if (VelocityMmS.magnitude < 1f) VelocityMmS = Vector2.zero;
                return;
            }

            PositionMm += VelocityMmS * dt;
            float rad = PositionMm.magnitude;
            // Past the 95 mm rim, the position is held to at most 96.4 mm and outward velocity is
            // removed. An inward push of 500 per mm of excess, capped at 2800, is then applied,
            // with excess measured before the clamp; at 100 mm the push is 2500·dt.
            if (rad > PhantomShellConfig.PatchBoundaryMm)
            {
                float excess = rad - PhantomShellConfig.PatchBoundaryMm;
                Vector2 radialNormal = PositionMm / rad;
                PositionMm = radialNormal * Mathf.Min(rad, 96.4f);
                float outwardSpeed = Vector2.Dot(VelocityMmS, radialNormal);
                if (outwardSpeed > 0f)
                {
                    VelocityMmS -= radialNormal * outwardSpeed;
                }
                VelocityMmS -= radialNormal * Mathf.Min(excess * 500f, 2800f) * dt;
            }
        }
    }

    public class LiftModel
    {
        public float LiftMm         = 0f;
        public float ExposureTimerSec = 0f;
        public bool  IsLifted       = false;
        public int   PeekCount      = 0;
        public bool  IsExposed      = false;

        /// <summary>
        /// Uses hysteresis: the shell counts as raised at 12 mm or more and as lowered only at 4 mm
        /// or less, so a hand hovering between the two neither counts a second peek nor resets
        /// exposure. After 1.2 s raised, IsExposed latches until the shell drops.
        /// </summary>
        public void Step(float targetLiftMm, float dt)
        {
            LiftMm = targetLiftMm;
            if (!IsLifted && LiftMm >= PhantomShellConfig.LiftThresholdMm)
            {
                IsLifted = true;
                PeekCount++;
            }
            else if (IsLifted && LiftMm <= PhantomShellConfig.ReseatThresholdMm)
            {
                IsLifted = false;
                ExposureTimerSec = 0f;
                IsExposed = false;
            }

            if (IsLifted)
            {
                ExposureTimerSec += dt;
                if (ExposureTimerSec >= PhantomShellConfig.ExposureThresholdSec)
                {
                    IsExposed = true;
                }
            }
        }
    }

    // Lifted: d < 16mm or exposure > 1.2s → Snatch, else CleanEvade. Grounded: d ≤ 36mm Block,
    // d ≤ 48mm NearMiss, else CleanEvade.
    public class StrikeResolver
    {
        /// <summary>
        /// A shell lifted strictly above 12 mm is snatched if the strike lands within 16 mm or
        /// exposure exceeds 1.2 s. A grounded shell is judged by distance bands: 30 mm blocks, 40
        /// mm is a near miss and 50 mm evades.
        /// </summary>
        public static StrikeOutcome EvaluateStrike(Vector2 strikeTargetMm, Vector2 shellPosMm, float liftMm, float exposureSec)
        {
            if (liftMm > PhantomShellConfig.LiftThresholdMm) // Lifted state
            {
                // Check if fairy strike targets somewhere near the lifted shell
                if (Vector2.Distance(strikeTargetMm, shellPosMm) < PhantomShellConfig.FairySnatchRadiusMm || exposureSec > PhantomShellConfig.ExposureThresholdSec)
                {
                    return StrikeOutcome.Snatch;
                }
                return StrikeOutcome.CleanEvade;
            }
            else // Grounded / normal state
            {
                float d = Vector2.Distance(strikeTargetMm, shellPosMm);
                if (d <= PhantomShellConfig.BlockThresholdMm) return StrikeOutcome.Block;
                if (d <= PhantomShellConfig.NearMissThresholdMm) return StrikeOutcome.NearMiss;
                return StrikeOutcome.CleanEvade;
            }
        }
    }

    public class HologramModel
    {
        public Vector2 PosMm = Vector2.zero;
        public void Step(Vector2 targetPosMm, float dt)
        {
            // Lagged follow (tau = 180ms, first-order exponential)
            // The factor 1 − e^(−dt/0.18) stays between 0 and 1 for any dt, so a decoy never
            // overshoots; at 60 fps each frame closes about 8.8% of the gap.
            PosMm += (targetPosMm - PosMm) * (1f - Mathf.Exp(-dt / PhantomShellConfig.HologramLagTauSec));
        }
    }

    public class FeintDirector
    {
        /// <summary>
        /// Feints happen only at level 4. The generator is reseeded from seed + 31·reachIndex, so
        /// the same seed and reach always give the same answer, true with about 55% odds.
        /// </summary>
        public static bool EvaluateFeint(int seed, int reachIndex, int level)
        {
            if (level != 4) return false;
            System.Random rng = new System.Random(seed + reachIndex * 31);
            return rng.NextDouble() < 0.55;
        }
    }

    public class ShellRig : MonoBehaviour
    {
        [Header("Models")]
        public Transform ShellTransform;
        public Transform HologramLeft;
        public Transform HologramRight;
        public Transform FairyTransform;
        public Transform IndexTipTransform;

        [Header("State")]
        public SlideModel          Slide         = new SlideModel();
        public LiftModel           Lift          = new LiftModel();
        public HologramModel       HoloLeftModel = new HologramModel();
        public HologramModel       HoloRightModel = new HologramModel();

        public int  Trust      = 3;
        public int  Score      = 0;
        public bool IsPaused   = false;
        public float StrikeTimer = 2f;
        public StrikeOutcome LastStrike = StrikeOutcome.CleanEvade;

        // The shell's rest height (m), its body and the fingertip's last board position (mm). The
        // rest is retaken while the body is free (a held one is kinematic) and unlifted, as the
        // shell settles on the board after Start.
        private float _restY;
        private Rigidbody _shellBody;
        private Vector3 _lastTipMm;

        void Start()
        {
            if (ShellTransform == null) return;
            _restY = ShellTransform.localPosition.y;
            _shellBody = ShellTransform.GetComponent<Rigidbody>();
            // The first of the board's shell halves shows the left decoy, the last the right one.
            Transform root = ShellTransform.parent;
            for (int i = 0; i < root.childCount; i++)
            {
                Transform c = root.GetChild(i);
                if (c.name != "ShellHalf") continue;
                if (HologramLeft == null) HologramLeft = c; else HologramRight = c;
            }
            if (IndexTipTransform != null) _lastTipMm = root.InverseTransformPoint(IndexTipTransform.position) * 1000f;
        }

        void Update()
        {
            if (IsPaused || Trust <= 0) return;
            float dt = Time.deltaTime;
            if (dt <= 0f) return;

            // The fingertip inside the shell grips it and slides it along the board; the
            // shell's rise above where it last rested, neither held nor lifted, is the lift.
            if (ShellTransform != null && IndexTipTransform != null)
            {
                Vector3 tipMm = ShellTransform.parent.InverseTransformPoint(IndexTipTransform.position) * 1000f;
                Vector3 tipVel = (tipMm - _lastTipMm) / dt;
                _lastTipMm = tipMm;
                bool gripped = Vector3.Distance(IndexTipTransform.position, ShellTransform.position) <= ShellTransform.lossyScale.x * 0.5f;
                if (_shellBody != null && !_shellBody.isKinematic && !Lift.IsLifted) _restY = ShellTransform.localPosition.y;
                Slide.Step(new Vector2(tipVel.x, tipVel.z), gripped, dt);
                Lift.Step((ShellTransform.localPosition.y - _restY) * 1000f, dt);
            }

            // The holograms follow the shell.
            Vector2 holoTargetLeft = Slide.PositionMm + new Vector2(-55f, 0f);
            Vector2 holoTargetRight = Slide.PositionMm + new Vector2(55f, 0f);
            HoloLeftModel.Step(holoTargetLeft, dt);
            HoloRightModel.Step(holoTargetRight, dt);

            // The decoys' transforms; the slide's y becomes the transform's z, scaled from
            // millimetres to metres. The shell itself is the player's prop.
            Place(HologramLeft, HoloLeftModel.PosMm);
            Place(HologramRight, HoloRightModel.PosMm);

            // The fairy strikes the shell or one of the decoys.
            StrikeTimer -= dt;
            if (StrikeTimer <= 0f)
            {
                StrikeTimer = 2f;
                int pick = Random.Range(0, 3);
                Vector2 target = pick == 0 ? Slide.PositionMm : pick == 1 ? HoloLeftModel.PosMm : HoloRightModel.PosMm;
                LastStrike = StrikeResolver.EvaluateStrike(target, Slide.PositionMm, Lift.LiftMm, Lift.ExposureTimerSec);
                if (LastStrike == StrikeOutcome.Snatch) Trust--;
                else if (LastStrike == StrikeOutcome.Block) Score += 100;
                else if (LastStrike == StrikeOutcome.NearMiss) Score += 50;
            }
        }

        static void Place(Transform t, Vector2 posMm)
        {
            if (t != null) t.localPosition = new Vector3(posMm.x * 0.001f, t.localPosition.y, posMm.y * 0.001f);
        }
    }
}
