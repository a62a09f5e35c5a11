/*
 * Models the geyser game: both palms cradle the orange prop while up to four fingertip effectors
 * press vents on it to seal them before pressure reaches 100. VolcanoRig builds the models, lays
 * out eight vents and starts phase 1, then each frame reads the cradle from the palms and the
 * presses from the fingertips, and ticks PhaseDirector with the vent field, pressure and crust it
 * owns. Open vents raise pressure through VentField flux while the prop is uncovered, seals lower
 * it, and bare-crust presses raise it and crack the crust. An eruption at 100 or three cracks ends
 * the run on the next tick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.GeyserVenting
{
    /// <summary>
    /// CradleModel: the grip is valid while both palms touch the prop.
    /// </summary>
    public class CradleModel
    {
        public bool LeftPalmContact { get; set; } = true;
        public bool RightPalmContact { get; set; } = true;

        public bool IsGripValid => LeftPalmContact && RightPalmContact;
    }

    public class EffectorContact
    {
        public int Id;
        public Vector3 Position;
        public float SignedDistanceMm;
        public float FilteredPenetrationMm;
        public bool InContact;
        public int HoldTargetVentId = -1;
    }

    /// <summary>
    /// ContactSampler: contact hysteresis and filtered penetration of four effectors.
    /// </summary>
    public class ContactSampler
    {
        /// <summary>
        /// Exactly four effectors are created in the constructor. Sample indexes the array
        /// directly, so an index outside 0 to 3 throws.
        /// </summary>
        public EffectorContact[] Effectors { get; } = new EffectorContact[4];

        public ContactSampler()
        {
            for (int i = 0; i < Effectors.Length; i++)
            {
                Effectors[i] = new EffectorContact { Id = i };
            }
        }

        public void Sample(int index, float signedDistMm, float dt)
        {
            EffectorContact effector = Effectors[index];
            effector.SignedDistanceMm = signedDistMm;

            // Contact starts below 5mm and ends at 8mm
            effector.InContact = effector.InContact ? signedDistMm < 8f : signedDistMm < 5f;

            if (!effector.InContact)
            {
                // Leaving contact resets the filter and the held vent, so the next press starts
                // from zero penetration.
                effector.FilteredPenetrationMm = 0f;
                effector.HoldTargetVentId = -1;
                return;
            }

            // Penetration is measured from the 5 mm start line and capped at 12: a distance of 2
            // gives 3 mm and -10 gives 12. A contact held at 6 gives 0, so the filter decays.
            float penetrationMm = Mathf.Clamp(5f - signedDistMm, 0f, 12f);
            // A first-order low-pass with a 40 ms time constant. It is scaled by dt so the
            // response time does not depend on frame rate: at dt 0.011 each sample closes about
            // 24% of the gap.
            effector.FilteredPenetrationMm += (1f - Mathf.Exp(-dt / 0.04f)) * (penetrationMm - effector.FilteredPenetrationMm);
        }
    }

    /// <summary>
    /// Audio mappings in pure C#, including exact clip names.
    /// </summary>
    public class FeedbackRouter
    {
        /// <summary>
        /// Fifteen event-to-clip pairs; unmapped events have no clip.
        /// </summary>
        private readonly Dictionary<FeedbackEvent, string> _audioMap = new Dictionary<FeedbackEvent, string>
        {
            { FeedbackEvent.CradleValid, "audio_stone_settle" },
            { FeedbackEvent.Spin, "audio_granular_rumble" },
            { FeedbackEvent.VentBloom, "audio_steam_whistle" },
            { FeedbackEvent.VentAt90, "audio_double_whistle" },
            { FeedbackEvent.PressStart, "audio_granular_press" },
            { FeedbackEvent.CapComplete, "audio_thump_sinter" },
            { FeedbackEvent.PreCap, "audio_glassy_chime" },
            { FeedbackEvent.WrongPress, "audio_crust_crack" },
            { FeedbackEvent.Crack2Of3, "audio_warning_toll" },
            { FeedbackEvent.Pressure70, "audio_klaxon_70" },
            { FeedbackEvent.Pressure85, "audio_pulse_85" },
            { FeedbackEvent.Pressure95, "audio_sine_95" },
            { FeedbackEvent.Eruption, "audio_subbass_boom" },
            { FeedbackEvent.PhaseClear, "audio_bronze_gong" },
            { FeedbackEvent.Drop, "audio_fruit_thud" }
        };

        public bool HasMapping(FeedbackEvent evt)
        {
            return _audioMap.ContainsKey(evt);
        }

        public string GetClipName(FeedbackEvent evt)
        {
            return _audioMap.TryGetValue(evt, out var clipName) ? clipName : null;
        }

        public int TotalMappedEvents => _audioMap.Count;
    }

    /// <summary>
    /// PhaseDirector: phase timer, sealed vent count and the end of a phase.
    /// </summary>
    public class PhaseDirector
    {
        public PhaseState State { get; private set; }
        public float TimeRemainingSec { get; private set; } = GeyserVentingConfig.PhaseDurationSec;
        public int CurrentPhase { get; private set; } = 1;
        public int SealedVentsCount { get; private set; }

        public event Action OnPhaseClear;
        public event Action OnRunOver;

        public void StartPhase(int phase = 1)
        {
            CurrentPhase = phase;
            // Each phase gets 40 seconds and starts with no sealed vents. Cracks and pressure
            // carry over between phases.
            TimeRemainingSec = GeyserVentingConfig.PhaseDurationSec;
            SealedVentsCount = 0;
            State = PhaseState.Active;
        }

        public void RegisterSeal(PressureIntegrator pressure, CrustModel crust)
        {
            SealedVentsCount++;
            // Eight seals clear the phase, which matches the eight vents the rig creates, and
            // clearing also removes one crack.
            if (SealedVentsCount >= 8)
            {
                State = PhaseState.PhaseClear;
                crust.RepairCracks();
                OnPhaseClear?.Invoke();
            }
        }

        public void Tick(float dt, VentField ventField, PressureIntegrator pressure, CrustModel crust, bool isCovered)
        {
            // Once the phase is cleared or over, ticks do nothing until StartPhase runs again.
            if (State != PhaseState.Active)
                return;

            // Collapse and eruption are checked before this frame's time and pressure step. An
            // eruption caused during the step is reported on the next tick, unless the timeout
            // branch below catches it.
            if (crust.IsCollapsed || pressure.IsErupted)
            {
                State = PhaseState.RunOver;
                OnRunOver?.Invoke();
                return;
            }

            // Time and pressure only run while the prop is uncovered
            if (!isCovered)
            {
                // Covering the prop freezes both the countdown and the pressure build-up.
                TimeRemainingSec = Mathf.Max(0f, TimeRemainingSec - dt);
                float flux = ventField.ComputeTotalFlux(GeyserVentingConfig.BaseFluxF0);
                pressure.Integrate(dt, flux);
            }

            if (TimeRemainingSec <= 0f)
            {
                // Each unsealed vent adds pressure when time runs out
                int openVents = 8 - SealedVentsCount;
                // Example: three open vents add 54, so a pressure of 46 or more erupts and ends
                // the run. Otherwise the phase clears despite the open vents.
                pressure.AddPressure(openVents * GeyserVentingConfig.TimeoutPenaltyPerVent);
                if (pressure.IsErupted)
                {
                    State = PhaseState.RunOver;
                    OnRunOver?.Invoke();
                    return;
                }

                State = PhaseState.PhaseClear;
                crust.RepairCracks();
                OnPhaseClear?.Invoke();
            }
        }
    }

    /// <summary>
    /// PressArbiter: holding presses seal vents, presses on bare crust crack it.
    /// </summary>
    public class PressArbiter
    {
        public event Action<Vent> OnVentSealed;
        public event Action OnCrack;

        // Two or more effectors seal faster
        public void StepHold(Vent vent, int effectorCount, float dt, PressureIntegrator pressure, CrustModel crust)
        {
            // One effector fills at 1 per second up to 0.3, taking 0.3 s. Two or more fill at 1.8
            // up to 0.167, taking about 0.093 s.
            float holdRate = effectorCount >= 2 ? 1.8f : 1f;
            float sealThreshold = effectorCount >= 2 ? 0.167f : 0.3f;

            vent.HoldTimer += holdRate * dt;
            // The timer keeps growing after sealing, but the IsSealed check stops a vent from
            // being sealed twice.
            if (vent.HoldTimer >= sealThreshold && !vent.IsSealed)
            {
                SealVent(vent, pressure);
            }
        }

        public void DecayHold(Vent vent, float timeSinceHold, float dt)
        {
            // The hold drains at 4 per second once 0.1 s passes without a press, so a 0.2 timer
            // empties in 0.05 s. Sealed vents keep their timer.
            if (timeSinceHold > 0.1f && !vent.IsSealed)
            {
                vent.HoldTimer = Mathf.Max(0f, vent.HoldTimer - GeyserVentingConfig.VentDecayRate * dt);
            }
        }

        public void SealVent(Vent vent, PressureIntegrator pressure)
        {
            vent.State = VentState.Sealed;
            // Each seal relieves 4 pressure. A null pressure skips this, but the event still
            // fires.
            if (pressure != null)
            {
                pressure.SubtractPressure(GeyserVentingConfig.SealPressureDrop);
            }
            OnVentSealed?.Invoke(vent);
        }

        public void TriggerBareCrustCrack(PressureIntegrator pressure, CrustModel crust)
        {
            if (crust != null)
            {
                // Each bare-crust press adds one crack and 2 pressure, so the third such press
                // collapses the crust.
                crust.AddCrack();
            }
            if (pressure != null)
            {
                pressure.AddPressure(GeyserVentingConfig.CrackPressureRise);
            }
            OnCrack?.Invoke();
        }
    }

    /// <summary>
    /// PressureIntegrator: pressure between 0 and 100, erupting at 100.
    /// </summary>
    public class PressureIntegrator
    {
        public float Pressure { get; private set; } = 12f;
        public float PeakPressure { get; private set; } = 12f;

        public bool IsErupted => Pressure >= GeyserVentingConfig.MaxPressure;

        public event Action OnEruption;

        public void SetPressure(float p)
        {
            Pressure = Mathf.Clamp(p, 0f, GeyserVentingConfig.MaxPressure);
            PeakPressure = Mathf.Max(PeakPressure, Pressure);
        }

        public void AddPressure(float amount)
        {
            Pressure = Mathf.Clamp(Pressure + amount, 0f, GeyserVentingConfig.MaxPressure);
            PeakPressure = Mathf.Max(PeakPressure, Pressure);
            // Eruption fires on every AddPressure call that leaves pressure at 100, so repeated
            // additions at the cap fire it again. SetPressure never fires it.
            if (Pressure >= GeyserVentingConfig.MaxPressure)
            {
                OnEruption?.Invoke();
            }
        }

        public void SubtractPressure(float amount)
        {
            // Lowering pressure leaves PeakPressure alone, since that value only records highs.
            Pressure = Mathf.Max(0f, Pressure - amount);
        }

        public void Integrate(float dt, float flux)
        {
            // With all eight default vents open, flux is 19.2 per second, so an uncovered prop
            // erupts from the starting 12 in about 4.6 s. With none open, pressure falls 1.2 per
            // second.
            AddPressure(flux * dt);
        }
    }

    /// <summary>
    /// CrustModel: the crust collapses at three cracks.
    /// </summary>
    public class CrustModel
    {
        public int Cracks { get; private set; }

        /// <summary>
        /// Three cracks collapse the crust, and PhaseDirector then ends the run on its next tick.
        /// </summary>
        public bool IsCollapsed => Cracks >= GeyserVentingConfig.MaxCracks;

        public event Action OnCollapse;

        public void AddCrack()
        {
            Cracks++;
            if (Cracks >= GeyserVentingConfig.MaxCracks)
            {
                // Fires on every crack at or above three, not only the third.
                OnCollapse?.Invoke();
            }
        }

        public void RepairCracks()
        {
            // A cleared phase heals one crack, never going below zero.
            Cracks = Mathf.Max(0, Cracks - 1);
        }

        public void ForceCracks(int count)
        {
            // Sets the count directly, without raising OnCollapse even when it reaches three.
            Cracks = count;
        }
    }

    /// <summary>
    /// PropOrange: registration state, pose, size and cover state of the orange prop.
    /// </summary>
    public class PropOrange
    {
        public bool IsRegistered { get; private set; } = true;
        public Vector3 Position { get; set; } = Vector3.zero;
        public Quaternion Rotation { get; set; } = Quaternion.identity;
        public float RadiusMm { get; set; } = GeyserVentingConfig.OrangeRadiusMm;
        public bool IsCovered { get; set; }

        public void Rotate(Quaternion deltaRot)
        {
            // The delta is applied on the left, in world axes. The result is renormalized so
            // repeated small rotations do not drift from unit length.
            Rotation = (deltaRot * Rotation).normalized;
        }
    }

    public class Vent
    {
        public int Id;
        public Vector3 Direction;
        public VentState State = VentState.Active;
        public float HoldTimer;
        public float LastHoldTime;
        /// <summary>
        /// AngleDeg enters the flux squared relative to 18, so the default gives a factor of 1.
        /// </summary>
        public float AngleDeg = GeyserVentingConfig.VentAngleRefDeg;
        public float FluxMultiplier = 1f;
        public float UnreachableTimer;

        public bool IsSealed => State == VentState.Sealed;
    }

    /// <summary>
    /// VentField: vents spread around the prop and their total flux.
    /// </summary>
    public class VentField
    {
        public List<Vent> Vents { get; } = new List<Vent>();

        public void Initialize(int count = 8)
        {
            Vents.Clear();
            for (int i = 0; i < count; i++)
            {
                // Elevations step by 20 degrees around the equator, so eight vents span -70 to 70,
                // while azimuths step by 45 around the full circle. Vent 0 points down, at -70
                // elevation and 0 azimuth.
                float elevationRad = (i - 3.5f) * 20f * Mathf.Deg2Rad;
                float azimuthRad = i * 45f * Mathf.Deg2Rad;
                Vector3 direction = new Vector3(
                    Mathf.Cos(elevationRad) * Mathf.Cos(azimuthRad),
                    Mathf.Sin(elevationRad),
                    Mathf.Cos(elevationRad) * Mathf.Sin(azimuthRad));

                Vents.Add(new Vent
                {
                    Id = i,
                    Direction = direction.normalized,
                    State = VentState.Active
                });
            }
        }

        // With no open vent the pressure falls
        public float ComputeTotalFlux(float baseF0 = GeyserVentingConfig.BaseFluxF0)
        {
            float totalFlux = 0f;
            bool anyOpen = false;

            for (int i = 0; i < Vents.Count; i++)
            {
                Vent vent = Vents[i];
                // Bloom and Active both count as open. A vent at AngleDeg 27 contributes 2.25
                // times the base.
                if (vent.State == VentState.Bloom || vent.State == VentState.Active)
                {
                    anyOpen = true;
                    float angleRatio = vent.AngleDeg / GeyserVentingConfig.VentAngleRefDeg;
                    totalFlux += baseF0 * (angleRatio * angleRatio) * vent.FluxMultiplier;
                }
            }

            if (!anyOpen)
            {
                // With every vent sealed, flux is a fixed -1.2 whatever baseF0 is, so pressure
                // drains while the prop is uncovered.
                totalFlux = -GeyserVentingConfig.LeakRate;
            }

            return totalFlux;
        }

        // Vents out of reach for 8 seconds vent with reduced flux
        public void UpdateUnreachable(float dt, Vector3 forwardCap)
        {
            for (int i = 0; i < Vents.Count; i++)
            {
                Vent vent = Vents[i];
                if (vent.IsSealed)
                    continue;

                // A vent more than 78 degrees from the forward direction counts as out of reach,
                // and its timer builds only while it stays out.
                if (Vector3.Angle(vent.Direction, forwardCap) > GeyserVentingConfig.ReachableCapAngleDeg)
                {
                    vent.UnreachableTimer += dt;
                    if (vent.UnreachableTimer >= 8f)
                    {
                        // After 8 s out of reach the vent emits 40% flux. Coming back into reach
                        // resets the timer but leaves the multiplier at 0.4.
                        vent.FluxMultiplier = 0.4f;
                    }
                }
                else
                {
                    vent.UnreachableTimer = 0f;
                }
            }
        }
    }

    /// <summary>
    /// VolcanoRig: creates the venting models, runs the phase and follows the orange prop.
    /// </summary>
    public class VolcanoRig : MonoBehaviour
    {
        [Header("Transforms")]
        [SerializeField] private Transform orangeTransform;
        [SerializeField] private Transform leftPalmTransform;
        [SerializeField] private Transform rightPalmTransform;
        [SerializeField] private Transform rightIndexTransform;
        [SerializeField] private Transform rightThumbTransform;
        [SerializeField] private Transform leftIndexTransform;
        [SerializeField] private Transform leftThumbTransform;

        public PropOrange Prop { get; private set; }
        public CradleModel Cradle { get; private set; }
        public ContactSampler Sampler { get; private set; }
        public VentField Vents { get; private set; }
        public PressArbiter Arbiter { get; private set; }
        public PressureIntegrator Pressure { get; private set; }
        public CrustModel Crust { get; private set; }
        public PhaseDirector Director { get; private set; }
        public FeedbackRouter Feedback { get; private set; }
        /// <summary>
        /// Clip name of the last feedback event the router looked up.
        /// </summary>
        public string LastCue { get; private set; }

        private Transform[] _effectors;
        private readonly int[] _holders = new int[8];
        private bool _phaseCleared;
        private Quaternion _lastRotation = Quaternion.identity;

        private void Awake()
        {
            Prop = new PropOrange();
            Cradle = new CradleModel();
            Sampler = new ContactSampler();
            Vents = new VentField();
            Arbiter = new PressArbiter();
            Pressure = new PressureIntegrator();
            Crust = new CrustModel();
            Director = new PhaseDirector();
            Feedback = new FeedbackRouter();

            // Eight vents here match PhaseDirector's eight-seal clear and its timeout count.
            Vents.Initialize(8);
            Director.StartPhase(1);
        }

        private void Start()
        {
            _effectors = new[] { rightIndexTransform, rightThumbTransform, leftIndexTransform, leftThumbTransform };
            Arbiter.OnVentSealed += v => { Cue(FeedbackEvent.CapComplete); Director.RegisterSeal(Pressure, Crust); };
            Arbiter.OnCrack += () => Cue(Crust.Cracks == 2 ? FeedbackEvent.Crack2Of3 : FeedbackEvent.WrongPress);
            Pressure.OnEruption += () => Cue(FeedbackEvent.Eruption);
            Director.OnPhaseClear += () => { Cue(FeedbackEvent.PhaseClear); _phaseCleared = true; };
            if (orangeTransform == null) return;
            Prop.RadiusMm = orangeTransform.lossyScale.x * 500f;
            Prop.Rotation = _lastRotation = orangeTransform.rotation;
        }

        /// <summary>
        /// Both palms within 15 mm of the orange cradle and so cover it. Each of the four
        /// fingertips is sampled against its surface; one in contact presses the nearest open vent
        /// within 25 degrees of it, and a press that starts on bare crust cracks it. Vents held by
        /// one or more fingertips fill toward a seal, the rest decay. A cleared phase starts the
        /// next with fresh vents; cracks and pressure carry over until the run is over.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            if (_phaseCleared)
            {
                _phaseCleared = false;
                Vents.Initialize(8);
                Director.StartPhase(Director.CurrentPhase + 1);
            }
            if (orangeTransform != null && Director.State == PhaseState.Active)
            {
                Prop.Position = orangeTransform.position;
                Prop.Rotate(orangeTransform.rotation * Quaternion.Inverse(_lastRotation));
                _lastRotation = orangeTransform.rotation;
                Cradle.LeftPalmContact = SurfaceMm(leftPalmTransform) <= 15f;
                Cradle.RightPalmContact = SurfaceMm(rightPalmTransform) <= 15f;
                Prop.IsCovered = Cradle.IsGripValid;
                if (Camera.main != null)
                    Vents.UpdateUnreachable(dt, Quaternion.Inverse(Prop.Rotation) * (Camera.main.transform.position - Prop.Position));

                for (int v = 0; v < _holders.Length; v++) _holders[v] = 0;
                for (int i = 0; i < _effectors.Length; i++)
                {
                    var e = Sampler.Effectors[i];
                    bool was = e.InContact;
                    Sampler.Sample(i, SurfaceMm(_effectors[i]), dt);
                    if (!e.InContact) continue;
                    if (e.HoldTargetVentId >= 0 && Vents.Vents[e.HoldTargetVentId].IsSealed) e.HoldTargetVentId = -1;
                    if (e.HoldTargetVentId < 0)
                    {
                        e.HoldTargetVentId = NearestOpenVent(_effectors[i].position - Prop.Position);
                        if (e.HoldTargetVentId >= 0) Cue(FeedbackEvent.PressStart);
                        else if (!was) Arbiter.TriggerBareCrustCrack(Pressure, Crust);
                    }
                    if (e.HoldTargetVentId >= 0) _holders[e.HoldTargetVentId]++;
                }
                for (int v = 0; v < Vents.Vents.Count; v++)
                {
                    var vent = Vents.Vents[v];
                    if (vent.IsSealed) continue;
                    if (_holders[v] > 0)
                    {
                        vent.LastHoldTime = Time.time;
                        Arbiter.StepHold(vent, _holders[v], dt, Pressure, Crust);
                    }
                    else Arbiter.DecayHold(vent, Time.time - vent.LastHoldTime, dt);
                }
            }
            // The director reads IsCovered as set above from the cradle.
            Director.Tick(dt, Vents, Pressure, Crust, Prop.IsCovered);
        }

        /// <summary>
        /// Signed distance in mm from a transform to the orange's surface; far away when unbound.
        /// </summary>
        private float SurfaceMm(Transform t) => t == null ? 1e6f : Vector3.Distance(t.position, Prop.Position) * 1000f - Prop.RadiusMm;

        private int NearestOpenVent(Vector3 worldDir)
        {
            int best = -1;
            float bestAngle = 25f;
            for (int v = 0; v < Vents.Vents.Count; v++)
            {
                float angle = Vector3.Angle(Prop.Rotation * Vents.Vents[v].Direction, worldDir);
                if (!Vents.Vents[v].IsSealed && angle <= bestAngle) { best = v; bestAngle = angle; }
            }
            return best;
        }

        private void Cue(FeedbackEvent e) => LastCue = Feedback.GetClipName(e);
    }
}
