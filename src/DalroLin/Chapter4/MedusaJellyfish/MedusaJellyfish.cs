/*
 * Simulates a jellyfish rising from 500 mm depth. Palm forces become a press strength kappa, and
 * each accepted contraction lifts the bell and costs oxygen, while drift sinks it, carries it
 * sideways by its tilt and drains oxygen. A six-segment rope trails below and can touch the
 * three mines in the corridor.
 * JellyfishSimulation owns these parts and a GameState; JellyRig builds it in Awake, reads the
 * palms' press and the bell's roll, steps it each frame with the current tilt, then writes the
 * rope, which hangs at the bell's depth, and the roll to the tentacles in metres and shows the
 * mines. Contractions happen only through TriggerContraction, using the forces last stored by
 * SetPalmPress; reaching depth 0 clears a dive, and empty oxygen or three mine strikes end in
 * GameState.Score.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.MedusaJellyfish
{
    /// <summary>
    /// Single point of the jellyfish tentacle chain.
    /// </summary>
    public class TentacleSegment
    {
        public Vector3 Position;
        /// <summary>
        /// PrevPosition starts equal to Position, so a new segment has no implied velocity in its
        /// first Verlet step.
        /// </summary>
        public Vector3 PrevPosition;

        public TentacleSegment(Vector3 pos)
        {
            Position = pos;
            PrevPosition = pos;
        }
    }

    /// <summary>
    /// Represents a structural sea mine interactive hazard in the drift corridor.
    /// </summary>
    public class SeaMine
    {
        public Vector3 Position;
        public float RadiusMm = 12f;
        public bool Detonated;

        public SeaMine(Vector3 pos)
        {
            Position = pos;
        }
    }

    /// <summary>
    /// Clamps and scales a raw mapped force kappa [0, 1] using physical bounds.
    /// </summary>
    public class PalmPressSolver
    {
        public float MaxForceN = 8f;
        public float MaxCompressionMm = 6f;

        /// <summary>
        /// Sums both palms against MaxForceN: 3 N each gives 6/8 = 0.75, and 8 N or more in total
        /// saturates at 1.
        /// </summary>
        public float ComputeKappa(float leftForceN, float rightForceN)
        {
            // k = clamp((f_L + f_R) / 8.0, 0.0, 1.0)
            return Mathf.Clamp01((leftForceN + rightForceN) / MaxForceN);
        }

        /// <summary>
        /// Linear in kappa, so 0.75 gives 4.5 mm of the 6 mm maximum.
        /// </summary>
        public float ComputeCompression(float kappa)
        {
            // ΔL = k * 6.0 mm
            return kappa * MaxCompressionMm;
        }
    }

    /// <summary>
    /// Tracks jet impulses, depth, and lateral steering speed.
    /// </summary>
    public class JetModel
    {
        public float Vy { get; set; } = 0f; // vertical velocity gained from jets
        public float DepthMm { get; set; } = 500f; // Vertical depth below the surface (surface = 0)
        public float LateralMm { get; private set; } = 0f; // Sideways offset from the corridor's line (x)
        public float LateralSpeedMmS { get; private set; } = 0f;
        public float LastJetHeightMm { get; private set; } = 0f;

        public const float VirtualMassKg = 0.12f;
        public const float BaseImpulseNs = 0.055f;
        public const float BaseJetHeightMm = 70f;
        public const float DriftSinkSpeedMmS = 8f;
        public const float SteerMaxSpeedMmS = 120f;

        /// <summary>
        /// Vy only accumulates, and the bell's depth moves by LastJetHeightMm instead. For kappa 1,
        /// deltaV = 0.055/0.12 ≈ 0.46 and the height is 70 mm, or 105 mm with bloom.
        /// </summary>
        public float ApplyJetImpulse(float kappa, bool bloom = false)
        {
            float deltaV = (BaseImpulseNs * kappa) / VirtualMassKg;
            Vy += deltaV;
            
            float multiplier = bloom ? 1.5f : 1.0f;
            LastJetHeightMm = BaseJetHeightMm * kappa * multiplier;
            // A lower DepthMm is closer to the surface, so a jet subtracts.
            DepthMm -= LastJetHeightMm;
            
            return deltaV;
        }

        public float ComputeSteerSpeed(float tiltDeg)
        {
            // Tilt is clamped to ±20° before the sine, which caps lateral speed at 120·sin 20° ≈
            // 41 mm/s, so a 30° tilt gives the same speed.
            float clampedTilt = Mathf.Clamp(tiltDeg, -20f, 20f);
            LateralSpeedMmS = SteerMaxSpeedMmS * Mathf.Sin(clampedTilt * Mathf.Deg2Rad);
            return LateralSpeedMmS;
        }

        public void StepDrift(float dt)
        {
            // At 8 mm/s, drift undoes a full-strength 70 mm jet in 8.75 s; the bell drifts sideways
            // at the steering speed.
            DepthMm += DriftSinkSpeedMmS * dt;
            LateralMm += LateralSpeedMmS * dt;
        }
    }

    /// <summary>
    /// Oxygen resource consumption parameters and drain mechanics.
    /// </summary>
    public class OxygenModel
    {
        public const float MaxOxygen = 100f;
        public const float JetCost = 2f;
        public const float DriftRatePerSec = 0.6f;
        public const float MineDamage = 18f;

        public float CurrentOxygen { get; set; } = MaxOxygen;

        public void ConsumeJet()
        {
            // Each drain floors at zero, the value JellyfishSimulation tests for an empty tank; a
            // full tank allows 50 jets, and five mine hits leave 10.
            CurrentOxygen = Mathf.Max(0f, CurrentOxygen - JetCost);
        }

        public void ConsumeDrift(float dt)
        {
            CurrentOxygen = Mathf.Max(0f, CurrentOxygen - DriftRatePerSec * dt);
        }

        public void ApplyMineDamage()
        {
            CurrentOxygen = Mathf.Max(0f, CurrentOxygen - MineDamage);
        }
    }

    /// <summary>
    /// 6-segment Verlet rope chain (20mm segments) hanging below the bell.
    /// </summary>
    public class TentacleRope
    {
        public List<TentacleSegment> Segments { get; } = new List<TentacleSegment>();
        public const int SegmentCount = 6;
        public const float SegmentLengthMm = 20f;

        public TentacleRope(Vector3 bellPos)
        {
            for (int i = 0; i < SegmentCount; i++)
            {
                // Segments start hanging straight down from the bell, each 20 mm below the
                // previous one, from 20 to 120 mm.
                Vector3 pos = bellPos - new Vector3(0, (i + 1) * SegmentLengthMm, 0);
                Segments.Add(new TentacleSegment(pos));
            }
        }

        public void Update(Vector3 bellPos, float dt)
        {
            Vector3 anchor = bellPos;

            for (int i = 0; i < Segments.Count; i++)
            {
                Vector3 pos = Segments[i].Position;
                // velocity holds the displacement since the last step, which the Verlet step
                // reapplies at 95% as damping before gravity pulls y down.
                Vector3 velocity = pos - Segments[i].PrevPosition;

                // Verlet integration
                Segments[i].PrevPosition = pos;
                pos += velocity * 0.95f;

                // Gravity
                pos.y -= 180f * dt * dt;

                // Length constraint: vector from parent anchor
                Vector3 diff = pos - anchor;
                // Segments are solved from root to tip, and each is pinned exactly 20 mm from its
                // parent's already-updated position; a segment within 0.001 mm of its anchor keeps
                // its position, so a near-zero vector is never normalised.
                if (diff.magnitude > 0.001f)
                {
                    Vector3 pinned = anchor + diff.normalized * SegmentLengthMm;
                    // The pin's own move carries no velocity, so a jet's jump does not fling the
                    // rope up over the bell.
                    Segments[i].PrevPosition += pinned - pos;
                    pos = pinned;
                }

                Segments[i].Position = pos;
                // The next segment hangs from this one, which links the chain.
                anchor = pos;
            }
        }
    }

    /// <summary>
    /// Simulation manager coordinating jets, oxygen life support,
    /// obstacle checking, and state transitions.
    /// </summary>
    public class JellyfishSimulation
    {
        /// <summary>
        /// Starts in Drift, one of the two states in which drift drain and sinking run.
        /// </summary>
        public GameState State { get; private set; } = GameState.Drift;
        public PalmPressSolver PressSolver { get; } = new PalmPressSolver();
        public JetModel Jet { get; } = new JetModel();
        public OxygenModel Oxygen { get; } = new OxygenModel();
        public TentacleRope Tentacles { get; }

        public int CleanContractionStreak { get; private set; } = 0;
        public bool BloomActive { get; private set; } = false;
        public int MineStrikes { get; private set; } = 0;
        public float StunTimer { get; private set; } = 0f;
        public List<SeaMine> Mines { get; } = new List<SeaMine>();
        public int DivesCleared { get; private set; } = 0;
        public bool DiveClearProcessed { get; private set; } = false;

        public JellyfishSimulation(Vector3 bellPos)
        {
            Tentacles = new TentacleRope(bellPos);
            // As many mines as strikes end the game lie in the drift corridor, evenly between the
            // starting depth and the surface.
            for (int i = 1; i <= 3; i++)
            {
                Mines.Add(new SeaMine(new Vector3(0f, -Jet.DepthMm * i / 4f, 0f)));
            }
        }

        public void SetState(GameState s)
        {
            State = s;
        }

        /// <summary>
        /// Attempts a controlled quick jet contraction. Returns true if executed.
        /// Presses with kappa below 0.35 are ignored. Consumes oxygen and any active bloom;
        /// 5 consecutive clean contractions (kappa >= 0.7) activate bloom for the next jet.
        /// </summary>
        public bool TryExecuteJet(float leftForceN, float rightForceN, out float deltaV)
        {
            deltaV = 0f;
            // A paused or finished game, a stunned jellyfish or an empty tank cannot jet, and the
            // out value stays 0.
            if (State == GameState.Score || State == GameState.Victory || State == GameState.Pause) return false;
            if (StunTimer > 0f) return false;
            if (Oxygen.CurrentOxygen <= 0f) return false;

            float kappa = PressSolver.ComputeKappa(leftForceN, rightForceN);

            // Too weak a press to fire a jet
            if (kappa < 0.35f)
            {
                // A rejected weak press leaves the streak and bloom untouched.
                return false;
            }

            // Bloom is read before it is cleared and before the streak is counted, so the fifth
            // clean jet arms bloom for the sixth jet rather than boosting itself.
            deltaV = Jet.ApplyJetImpulse(kappa, BloomActive);
            Oxygen.ConsumeJet();

            // If bloom was active, it is consumed on this jet
            if (BloomActive)
            {
                BloomActive = false;
            }

            // Evaluate clean streak
            if (kappa >= 0.7f)
            {
                // Five jets in a row with kappa ≥ 0.7 set bloom, and any jet between 0.35 and 0.7
                // among them restarts the count.
                CleanContractionStreak++;
                if (CleanContractionStreak >= 5)
                {
                    // Activate bloom buff for the NEXT jet
                    BloomActive = true;
                    CleanContractionStreak = 0; // reset streak, wait for next bloom event
                }
            }
            else
            {
                CleanContractionStreak = 0;
            }

            // State becomes Jet, which Step excludes from drift drain and sinking for one step
            // before returning it to Drift.
            State = GameState.Jet;
            return true;
        }

        /// <summary>
        /// Checks proximity of tentacles to a sea mine. If triggered, applies damage and stun.
        /// </summary>
        public bool CheckMineCollision(Vector3 minePos, float detectionDistMm = MedusaJellyfishConfig.MineDetonationDistMm)
        {
            // Only the first segment within reach triggers, so one call detonates at most once.
            foreach (var seg in Tentacles.Segments)
            {
                if (Vector3.Distance(seg.Position, minePos) <= detectionDistMm)
                {
                    OnMineDetonation();
                    return true;
                }
            }
            return false;
        }

        public void OnMineDetonation()
        {
            Oxygen.ApplyMineDamage();
            MineStrikes++;
            // StunTimer blocks jets and is counted down in Step, which returns Stun to Drift when
            // it reaches 0.
            StunTimer = MedusaJellyfishConfig.StunDurationSec;
            State = GameState.Stun;

            // This check runs after Stun is set, so it wins: the third strike, or a hit that takes
            // oxygen from 18 or less to 0, moves straight to Score.
            if (Oxygen.CurrentOxygen <= 0f || MineStrikes >= 3)
            {
                State = GameState.Score;
            }
        }

        /// <summary>
        /// Evaluates physical occlusion of the bell by mines using relative vectors.
        /// </summary>
        public OcclusionState EvaluateOcclusion(Vector3 minePos, Vector3 bellPos)
        {
            // If mine is deeper beneath the bell
            if (minePos.y < bellPos.y && Mathf.Abs(minePos.x - bellPos.x) < MedusaJellyfishConfig.OuterRadiusMm)
            {
                // Depth is y, as in the rope (y = −depth), so a deeper mine has a lower y; closeness
                // is an x offset under 79 mm, and z is ignored.
                return OcclusionState.DimmedVisible;
            }
            return OcclusionState.DirectVisible;
        }

        /// <summary>
        /// Updates physics step and state transition logic.
        /// </summary>
        public void Step(float dt, float tiltDeg = 0f)
        {
            // Terminal and paused states freeze everything, including the stun countdown and the
            // rope.
            if (State == GameState.Score || State == GameState.Victory || State == GameState.Pause)
                return;

            if (StunTimer > 0f)
            {
                StunTimer = Mathf.Max(0f, StunTimer - dt);
                if (StunTimer <= 0f && State == GameState.Stun)
                {
                    State = GameState.Drift;
                }
            }

            // Lateral sin(tilt) steering while drifting
            Jet.ComputeSteerSpeed(tiltDeg);

            // Continuous drift drain
            if (State == GameState.Drift || State == GameState.Stun)
            {
                // Oxygen drains at 0.6 per second in these states, about 167 s from full, and the
                // bell sinks at the same time.
                Oxygen.ConsumeDrift(dt);
                Jet.StepDrift(dt);
            }
            else if (State == GameState.Jet)
            {
                State = GameState.Drift;
            }

            // Update 6-segment tentacle chain
            Tentacles.Update(new Vector3(Jet.LateralMm, -Jet.DepthMm, 0), dt);

            // The trailing rope strikes each mine once.
            foreach (var mine in Mines)
            {
                if (!mine.Detonated && CheckMineCollision(mine.Position))
                {
                    mine.Detonated = true;
                }
            }

            // Check if reached surface (DepthMm <= 0)
            if (Jet.DepthMm <= 0f && !DiveClearProcessed)
            {
                // DiveClearProcessed latches, so one surfacing counts a single dive even if later
                // steps stay at or above depth 0.
                DiveClearProcessed = true;
                DivesCleared++;
                State = GameState.DiveClear;
            }

            // Check terminal failure conditions
            if (Oxygen.CurrentOxygen <= 0f || MineStrikes >= 3)
            {
                // This check runs last, so it overrides DiveClear when the same step also empties
                // oxygen.
                State = GameState.Score;
            }
        }
    }

    /// <summary>
    /// MonoBehaviour container mapping palm presses and tilt onto the jellyfish simulation.
    /// </summary>
    public class JellyRig : MonoBehaviour
    {
        [Header("Model References")]
        [SerializeField] private Transform bellTransform;
        [SerializeField] private Transform[] tentacleJoints;
        
        // Exposed palm forces for testing and mapping integration
        public float LeftPalmForceN = 0f;
        public float RightPalmForceN = 0f;
        public float TiltAngleDeg = 0f;

        [SerializeField] private Transform leftPalmTransform;
        [SerializeField] private Transform rightPalmTransform;

        [field: Header("State")]
        public JellyfishSimulation Simulation { get; private set; }

        private Renderer[] mineViews;

        private void Awake()
        {
            // The rope is seeded at the model's bell, (0, −depth, 0) mm with JetModel's starting
            // depth of 500 mm.
            Simulation = new JellyfishSimulation(Vector3.down * 500f);
            // Each mine is shown at its own size in the frame the tentacles are written in; it
            // has no collider, so the prop never meets it.
            mineViews = new Renderer[Simulation.Mines.Count];
            for (int i = 0; i < mineViews.Length; i++)
            {
                GameObject mine = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                Destroy(mine.GetComponent<Collider>());
                mine.transform.SetParent(transform, false);
                mine.transform.localPosition = Simulation.Mines[i].Position * 0.001f;
                mine.transform.localScale = Vector3.one * Simulation.Mines[i].RadiusMm * 0.002f;
                mineViews[i] = mine.GetComponent<Renderer>();
            }
        }

        /// <summary>
        /// Each palm's depth inside the bell, up to MaxCompressionMm, gives half of MaxForceN. The
        /// deepest press is kept while the palms stay on the bell and fires one contraction when
        /// they leave. The tilt is the bell's roll.
        /// </summary>
        private float Press(Transform palm) => palm == null || bellTransform == null ? 0f
            : Mathf.Clamp(bellTransform.lossyScale.x * 500f - Vector3.Distance(palm.position, bellTransform.position) * 1000f, 0f, Simulation.PressSolver.MaxCompressionMm)
              * Simulation.PressSolver.MaxForceN / (2f * Simulation.PressSolver.MaxCompressionMm);

        private void Update()
        {
            if (Simulation == null) return;

            float dt = Time.deltaTime;
            float l = Press(leftPalmTransform), r = Press(rightPalmTransform);
            if (l + r > LeftPalmForceN + RightPalmForceN) SetPalmPress(l, r);
            else if (l + r <= 0f && LeftPalmForceN + RightPalmForceN > 0f)
            {
                // A cleared dive or a finished game takes no more jets.
                if (Simulation.State == GameState.Drift) TriggerContraction();
                SetPalmPress(0f, 0f);
            }
            if (bellTransform != null) SetTilt(Vector3.Angle(Vector3.up, bellTransform.up) * Mathf.Sign(bellTransform.up.x));
            // The simulation steps before transforms are written, so the visuals show this frame's
            // depth and rope.
            Simulation.Step(dt, TiltAngleDeg);

            // Update transforms
            for (int i = 0; i < mineViews.Length; i++)
            {
                // A struck mine is gone, and one below the bell within the bowl's aperture is dimmed.
                mineViews[i].enabled = !Simulation.Mines[i].Detonated;
                mineViews[i].material.color = Simulation.EvaluateOcclusion(Simulation.Mines[i].Position, new Vector3(Simulation.Jet.LateralMm, -Simulation.Jet.DepthMm, 0f))
                    == OcclusionState.DimmedVisible ? Color.white * 0.5f : Color.white;
            }

            if (tentacleJoints != null && Simulation.Tentacles != null)
            {
                // Only the shorter of the joint array and the six segments is copied, so extra
                // joints stay where they are.
                int count = Mathf.Min(tentacleJoints.Length, Simulation.Tentacles.Segments.Count);
                for (int i = 0; i < count; i++)
                {
                    if (tentacleJoints[i] != null)
                    {
                        // The rope hangs from the bell's depth, 500 mm putting its top at y = -0.52 m.
                        tentacleJoints[i].localPosition = Simulation.Tentacles.Segments[i].Position * 0.001f; // mm to m
                        // Rolls each tentacle around z, opposite to the tilt, as the bell rolls.
                        tentacleJoints[i].localRotation = Quaternion.Euler(0, 0, -TiltAngleDeg);
                    }
                }
            }
        }

        /// <summary>
        /// Executes a jet contraction with the current palm forces.
        /// </summary>
        public bool TriggerContraction()
        {
            if (Simulation == null) return false;
            float deltaV;
            // deltaV is discarded, and the caller only learns whether the jet fired.
            return Simulation.TryExecuteJet(LeftPalmForceN, RightPalmForceN, out deltaV);
        }

        public void SetPalmPress(float leftN, float rightN)
        {
            LeftPalmForceN = leftN;
            RightPalmForceN = rightN;
        }

        public void SetTilt(float tiltDeg)
        {
            TiltAngleDeg = tiltDeg;
        }
    }
}
