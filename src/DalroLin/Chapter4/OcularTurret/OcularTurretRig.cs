/*
 * Holds the state of the gaze-beam game. GazeModel tracks aim direction, beam heat and blinks.
 * BeamJudge tests the gaze against each gargoyle's angular cone and fills or drains its petrify
 * meter. GargoylePool owns six gargoyles and a burst gated by a cooldown, while the socket, vigil
 * and particle classes keep counters. Each frame, OcularTurretRig advances the blink timer and
 * burst cooldown, rolls RollIntegrator by the marble's travel, copies the marble position and that
 * orientation into PropMarble, aims the gaze along it, blinks or bursts on a palm or fingertip
 * touching the eye, judges the beam against every gargoyle and points the beam along the gaze.
 * Meters and heat are clamped, so repeated calls cannot overshoot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.OcularTurret
{
    /// <summary>
    /// Decouples beam hits from a perfect point intersection.
    /// Judges target eligibility using an angular cone model.
    /// </summary>
    public class BeamJudge
    {
        /// <summary>
        /// The effective cone is this base widened by each target's own angular radius.
        /// </summary>
        public const float BaseAngularToleranceDeg = 1.15f;
        public const float FillRatePerSec = 2.5f;

        /// <summary>
        /// Evaluates if the player's eye gaze falls within the gargoyle's effective angular cone.
        /// </summary>
        public bool CheckHit(Vector3 gazeDir, Vector3 targetDir, float targetAngularRadiusDeg)
        {
            // Vector3.Angle returns 0 to 180 degrees and does not need normalized inputs. For a
            // default gargoyle with radius 1.5, the cone is 2.65 degrees: a gaze 2.5 degrees off
            // hits, and one 3 degrees off misses.
            float angleDeg = Vector3.Angle(gazeDir, targetDir);
            float tolerance = BaseAngularToleranceDeg + targetAngularRadiusDeg;
            return angleDeg <= tolerance;
        }

        /// <summary>
        /// Fills the gargoyle's petrify scale at a fixed rate, with no distance-to-scale multiplier.
        /// </summary>
        public void FillMeter(GargoyleAgent agent, float dt)
        {
            // Filling at 2.5 per second takes an empty meter to full in 0.4 s, and decay at 0.5
            // per second drains it in 2 s. For example, 0.3 s of fill gives 0.75, and 0.5 s away
            // then leaves 0.5.
            agent.PetrifyMeter = Mathf.Clamp01(agent.PetrifyMeter + (FillRatePerSec * dt));
        }

        public void DecayMeter(GargoyleAgent agent, float dt)
        {
            agent.PetrifyMeter = Mathf.Clamp01(agent.PetrifyMeter - (0.5f * dt));
        }
    }

    /// <summary>
    /// Defines a single gargoyle entity in the vigil arena.
    /// </summary>
    public class GargoyleAgent
    {
        public int Id;
        public Vector3 Position;
        public float PetrifyMeter; // 0.0 to 1.0
        /// <summary>
        /// Petrified is reachable exactly at 1 because every writer clamps the meter to 1.0.
        /// </summary>
        public bool IsPetrified => PetrifyMeter >= 1.0f;
        public bool HasReachedDivePoint;
        public float AngularRadiusDeg = 1.5f;
    }

    /// <summary>
    /// Holds the gargoyle swarm and the burst that pushes up to three of them toward petrification.
    /// </summary>
    public class GargoylePool
    {
        public List<GargoyleAgent> Gargoyles { get; } = new List<GargoyleAgent>();
        private float _burstCooldown;

        public GargoylePool()
        {
            // The six gargoyles stand 60° apart on a 200 mm ring at eye height, gargoyle 0 at
            // (0,0,200), with ids 0 to 5.
            for (int i = 0; i < 6; i++)
            {
                Gargoyles.Add(new GargoyleAgent { Id = i, Position = Quaternion.Euler(0f, i * 60f, 0f) * new Vector3(0, 0, 200), AngularRadiusDeg = 1.5f, PetrifyMeter = 0.0f });
            }
        }

        public bool TryBurst()
        {
            // The cooldown is armed before the loop, so a burst starts its 8 s wait even when
            // every gargoyle is already petrified.
            if (_burstCooldown > 0.0f) return false;
            _burstCooldown = OcularTurretConfig.BurstCooldownSec;

            int boosted = 0;
            // The loop adds 0.5 to the first three unpetrified gargoyles in list order; petrified
            // ones are skipped and do not count. For example, meters of 1.0, 0.6, 0.2, 0, 0 become
            // 1.0, 1.0, 0.7, 0.5, 0.
            foreach (var g in Gargoyles)
            {
                if (!g.IsPetrified)
                {
                    g.PetrifyMeter = Mathf.Min(1.0f, g.PetrifyMeter + OcularTurretConfig.BurstPetrifyAmount);
                    boosted++;
                    if (boosted >= 3) break;
                }
            }
            return true;
        }

        /// <summary>
        /// The cooldown drops only here. The rig calls this every frame, so a burst is available
        /// again 8 s later.
        /// </summary>
        public void StepCooldown(float dt)
        {
            if (_burstCooldown > 0.0f)
            {
                _burstCooldown = Mathf.Max(0.0f, _burstCooldown - dt);
            }
        }
    }

    /// <summary>
    /// Tracks the gaze heading and beam heat,
    /// and handles blinking (clearing heat).
    /// </summary>
    public class GazeModel
    {
        public Vector3 GazeDirection { get; private set; } = Vector3.forward;
        public float Heat { get; private set; }
        /// <summary>
        /// Heating at 30 per second from zero reaches this threshold in about 3.3 s, and CoolDown
        /// removes 50 per second.
        /// </summary>
        public bool IsOverheated => Heat >= 99.5f;
        public bool IsBlinking { get; private set; }

        private float _blinkTimer;

        public void SetGaze(Vector3 dir)
        {
            GazeDirection = dir.normalized;
        }

        public void FireBeam(float dt)
        {
            // Firing while blinking adds no heat; cooling is not blocked by blinks.
            if (IsBlinking) return;
            Heat = Mathf.Clamp(Heat + (OcularTurretConfig.HeatAccumulationRate * dt), 0.0f, 100.0f);
        }

        public void CoolDown(float dt)
        {
            Heat = Mathf.Clamp(Heat - (OcularTurretConfig.HeatDissipationRate * dt), 0.0f, 100.0f);
        }

        /// <summary>
        /// A blink removes 20 heat at once, so 90 becomes 70. Blinking again restarts the 0.3 s
        /// timer and removes another 20.
        /// </summary>
        public void TriggerBlink()
        {
            IsBlinking = true;
            _blinkTimer = OcularTurretConfig.BlinkCutDurationSec;
            Heat = Mathf.Clamp(Heat - OcularTurretConfig.BlinkHeatReduction, 0.0f, 100.0f);
        }

        public void Step(float dt)
        {
            if (IsBlinking)
            {
                _blinkTimer -= dt;
                // Timer overshoot past zero is dropped rather than carried into the next blink.
                if (_blinkTimer <= 0.0f) IsBlinking = false;
            }
        }
    }

    /// <summary>
    /// Combat particles drawn from a fixed 400-particle budget.
    /// </summary>
    public class OcularFeedback
    {
        public int ActiveParticles { get; private set; }
        public int ParticleBudget => OcularTurretConfig.MaxParticleBudget;

        public void SpawnParticles(int count)
        {
            // The count saturates at the 400 budget; only Reset brings it down.
            ActiveParticles = Math.Min(ParticleBudget, ActiveParticles + count);
        }

        public void Reset()
        {
            ActiveParticles = 0;
        }
    }

    /// <summary>
    /// Unity glue component. Ties together gaze, rolling marble kinematics,
    /// socket integrity, and vigil progression.
    /// </summary>
    public class OcularTurretRig : MonoBehaviour
    {
        [Header("Core Systems")]
        public readonly PropMarble PropMarble = new PropMarble();
        public readonly RollIntegrator RollIntegrator = new RollIntegrator();
        public readonly GazeModel GazeModel = new GazeModel();
        public readonly SocketModel SocketModel = new SocketModel();
        public readonly GargoylePool GargoylePool = new GargoylePool();
        public readonly BeamJudge BeamJudge = new BeamJudge();
        public readonly VigilDirector VigilDirector = new VigilDirector();
        public readonly OcularFeedback OcularFeedback = new OcularFeedback();

        [Header("Transforms")]
        [SerializeField] private Transform marbleTransform;
        [SerializeField] private Transform gazeBeamTransform;
        [SerializeField] private Transform rightPalmTransform;
        [SerializeField] private Transform rightIndexTipTransform;

        private Vector3 _lastOnBoard;
        private bool _hasLast, _palmOn, _tipOn;

        private void Update()
        {
            float dt = Time.deltaTime;
            // The timers advance before anything else reads blink or cooldown state this frame.
            GazeModel.Step(dt);
            GargoylePool.StepCooldown(dt);

            // Update marble runtime transforms
            if (marbleTransform != null)
            {
                // The marble's travel on the board since last frame, in mm along x and z, rolls the
                // eye; a marble at rest counts as still.
                Vector3 onBoard = transform.InverseTransformPoint(marbleTransform.position);
                Vector2 travelMm = _hasLast ? new Vector2(onBoard.x - _lastOnBoard.x, onBoard.z - _lastOnBoard.z) * 1000f : Vector2.zero;
                _lastOnBoard = onBoard;
                _hasLast = true;
                if (travelMm.sqrMagnitude > 0f) RollIntegrator.StepRoll(travelMm, dt);
                else RollIntegrator.StepStill(dt);
                // The pose combines the tracked position with the integrated roll, not the marble
                // transform's own rotation.
                PropMarble.SetPose(marbleTransform.position, RollIntegrator.Orientation);
                GazeModel.SetGaze(RollIntegrator.Orientation * Vector3.forward);

                // A palm closing over the eye blinks it; a fingertip touching it sets off a burst.
                float radius = marbleTransform.lossyScale.x * 0.5f;
                bool palmOn = rightPalmTransform != null && Vector3.Distance(rightPalmTransform.position, marbleTransform.position) <= radius;
                bool tipOn = rightIndexTipTransform != null && Vector3.Distance(rightIndexTipTransform.position, marbleTransform.position) <= radius;
                if (palmOn && !_palmOn) GazeModel.TriggerBlink();
                if (tipOn && !_tipOn) GargoylePool.TryBurst();
                _palmOn = palmOn;
                _tipOn = tipOn;
            }
            SocketModel.SetSocketOpen(!GazeModel.IsBlinking);
            if (VigilDirector.RemainingGargoyles > 0) Judge(dt);

            // Sync visual aiming pupil: the beam draws along its local +Y.
            if (gazeBeamTransform != null)
            {
                gazeBeamTransform.localRotation = Quaternion.LookRotation(GazeModel.GazeDirection) * Quaternion.Euler(90f, 0f, 0f);
            }
        }

        /// <summary>
        /// The beam fires, heating, unless the eye is blinking, when it cools instead, or has
        /// overheated, which only blinks cool. A firing beam fills the meter of each gargoyle in
        /// its cone and every other meter drains. A petrified gargoyle is defeated and another
        /// wakes at a random place on the ring; the vigil ends when none remain.
        /// </summary>
        private void Judge(float dt)
        {
            if (GazeModel.IsBlinking) GazeModel.CoolDown(dt);
            else if (!GazeModel.IsOverheated) GazeModel.FireBeam(dt);
            bool firing = !GazeModel.IsBlinking && !GazeModel.IsOverheated;
            foreach (var g in GargoylePool.Gargoyles)
            {
                if (g.IsPetrified)
                {
                    VigilDirector.DefeatGargoyle();
                    OcularFeedback.SpawnParticles(40);
                    g.PetrifyMeter = 0f;
                    g.Position = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * new Vector3(0, 0, 200);
                }
                else if (firing && BeamJudge.CheckHit(GazeModel.GazeDirection, g.Position, g.AngularRadiusDeg)) BeamJudge.FillMeter(g, dt);
                else BeamJudge.DecayMeter(g, dt);
            }
        }
    }

    /// <summary>
    /// Registers the marble's center from sampled surface points.
    /// </summary>
    public class PropMarble
    {
        public Vector3 Center { get; private set; } = Vector3.zero;
        public Quaternion Rotation { get; private set; } = Quaternion.identity;
        public bool IsRegistered { get; private set; }

        /// <summary>
        /// The centre is the plain centroid of the samples. The rotation always resets to identity,
        /// and the call reports success for any input; null or empty input registers at the origin.
        /// </summary>
        public bool Register(Vector3[] samples, float expectedRadiusMm = OcularTurretConfig.MarbleRadiusMm)
        {
            if (samples == null || samples.Length == 0)
            {
                Center = Vector3.zero;
                Rotation = Quaternion.identity;
                IsRegistered = true;
                return true;
            }

            Vector3 cs = Vector3.zero;
            foreach (var s in samples) cs += s;
            Center = cs / samples.Length;
            Rotation = Quaternion.identity;
            IsRegistered = true;
            return true;
        }

        public void SetPose(Vector3 pos, Quaternion rot)
        {
            Center = pos;
            Rotation = rot;
            IsRegistered = true;
        }
    }

    /// <summary>
    /// Rolling integrator for the marble. Clamps player speed to 300 mm/s.
    /// </summary>
    public class RollIntegrator
    {
        public Quaternion Orientation { get; private set; } = Quaternion.identity;
        public Vector3 AngularVelocityDegS { get; private set; }

        private float _stillTimer;

        public float ComputeTangentialRotationDeg(float travelMm)
        {
            // Dividing by the radius expressed in mm per degree (8·π/180 ≈ 0.1396) turns arc
            // length into degrees. For example, 10 mm of travel gives about 71.6 degrees.
            return (travelMm / (OcularTurretConfig.MarbleRadiusMm * Mathf.PI / 180.0f));
        }

        public float ClampSpeed(float speedMmS)
        {
            return Mathf.Min(speedMmS, OcularTurretConfig.SlipClampSpeedMmS);
        }

        public void StepRoll(Vector2 travelDeltaMm, float dt)
        {
            // The dt floor avoids dividing by zero. Speed is capped at 300 mm/s and then
            // multiplied back by dt, so each step's travel is capped at 300·dt. For example, 12 mm
            // in 0.02 s is 600 mm/s, clamped to 300, giving 6 mm or about 43 degrees.
            float rawSpeed = travelDeltaMm.magnitude / Mathf.Max(0.0001f, dt);
            float clampedSpeed = ClampSpeed(rawSpeed);

            // A zero travel vector normalizes to zero, so that step leaves the orientation
            // unchanged.
            Vector2 direction = travelDeltaMm.normalized;
            Vector2 velocity = direction * (clampedSpeed * dt);

            // Travel along y turns the marble about x (pitch), and travel along x turns it about y
            // (yaw).
            float degPitch = (velocity.y * (1.0f / (OcularTurretConfig.MarbleRadiusMm * Mathf.PI / 180.0f)));
            float degYaw = (velocity.x * (1.0f / (OcularTurretConfig.MarbleRadiusMm * Mathf.PI / 180.0f)));

            Quaternion rotStep = Quaternion.Euler(degPitch, degYaw, 0.0f);
            // Pre-multiplying applies the step about world axes, and renormalizing keeps
            // accumulated float drift off the quaternion.
            Orientation = rotStep * Orientation;
            Orientation = Orientation.normalized;
        }

        public void StepStill(float dt)
        {
            _stillTimer += dt;
            // StepRoll never touches the timer. Once 0.5 s has built up, every later call
            // renormalizes.
            if (_stillTimer >= 0.5f)
            {
                Orientation = Orientation.normalized;
            }
        }
    }

    /// <summary>
    /// Owns structural integrity pips (0-3) and the socket open/closed state.
    /// </summary>
    public class SocketModel
    {
        public int IntegrityPips { get; private set; } = 3;
        public bool IsSocketClosed { get; private set; } = true;

        public void SetSocketOpen(bool isOpen)
        {
            IsSocketClosed = !isOpen;
        }

        public void DamageSocket()
        {
            // Pips floor at 0.
            if (IntegrityPips > 0) IntegrityPips--;
        }

        public void Reset()
        {
            IntegrityPips = 3;
            IsSocketClosed = true;
        }
    }

    /// <summary>
    /// Manages the vigil level and the gargoyles remaining in it.
    /// </summary>
    public class VigilDirector
    {
        public int CurrentVigilLevel { get; private set; } = 1;
        public int RemainingGargoyles { get; private set; } = 12;

        public void StartVigil(int level)
        {
            CurrentVigilLevel = level;
            // Each level holds four gargoyles, so level 3 gives 12.
            RemainingGargoyles = level * 4;
        }

        public void DefeatGargoyle()
        {
            // The count stops at zero.
            if (RemainingGargoyles > 0) RemainingGargoyles--;
        }
    }
}
