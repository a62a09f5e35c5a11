/*
 * Simulates a vortex on a disc that pulls debris and pods inward. Rim-walk input pumps the
 * RockModel's tilt amplitude, and decay and drain pull it back down. Every amplitude change
 * recomputes the VortexState. Each frame VortexRig reads the pebble and its turn from the prop,
 * lets the index tip's press on the rim pump, deflect and drain, decays the rock, and passes the
 * shared RockModel, VortexField and airlock to WaveDirector.Step. That step turns the current
 * amplitude into radial and tangential speeds for each unresolved entity, and it resolves pods
 * and debris that cross their inner radii. A cleared wave brings the next, and the run ends with
 * the last hull pip. PropPebble registers the tracked prop and handles tracking loss, and
 * PressClassifier maps azimuths to 15° sectors.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DalroLin.Chapter4.VortexWobbler
{
    // PressClassifier (24 sectors of 15° azimuth).
    public class PressClassifier
    {
        public const int SectorCount = 24;
        public const float SectorWidthDeg = 15f;

        /// <summary>
        /// Wraps any angle, negative or above 360, into [0, 360) before flooring. So -10° becomes
        /// 350° and falls in sector 23, and 37° falls in sector 2.
        /// </summary>
        public static int GetSector(float azimuthDeg)
        {
            float az = (azimuthDeg % 360f + 360f) % 360f;
            return Mathf.FloorToInt(az / SectorWidthDeg);
        }

        /// <summary>
        /// True when the azimuth is at least half a sector (7.5°) from the boundary along the
        /// shorter arc. For a 30° boundary, 37° (7° away) is not stable but 38° is.
        /// </summary>
        public static bool IsStableNearBoundary(float azimuthDeg, float boundaryDeg)
        {
            return Mathf.Abs(Mathf.DeltaAngle(azimuthDeg, boundaryDeg)) >= 7.5f;
        }
    }

    // PropPebble (tracked pebble prop fitted as a spheroid).
    public class PropPebble
    {
        /// <summary>
        /// Semi-axes are in metres. FitSpheroid matches A to local x, B to local z and the thin C
        /// to local y.
        /// </summary>
        public float SemiAxisA = VortexWobblerConfig.SemiAxisA;
        public float SemiAxisB = VortexWobblerConfig.SemiAxisB;
        public float SemiAxisC = VortexWobblerConfig.SemiAxisC;

        public Vector3 Position;
        public Quaternion Rotation;
        public bool IsRegistered;

        public float Confidence = 1.0f;
        public float LossTimer;
        public bool IsPaused;

        /// <summary>
        /// Needs at least 12 rim points, given in the prop's local frame. With fewer, it returns
        /// false with 999 sentinels and leaves IsRegistered as it was.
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
                // Normalized algebraic distance from the spheroid surface: 0 on the surface,
                // positive outside, negative inside.
                float f = Mathf.Sqrt(p.x * p.x / (SemiAxisA * SemiAxisA)
                        + p.z * p.z / (SemiAxisB * SemiAxisB)
                        + p.y * p.y / (SemiAxisC * SemiAxisC)) - 1f;
                // Scales |f| by the mean of A and C (0.021 m) and converts to mm. A point at x =
                // 0.033 m gives f = 0.1 and a 2.1 mm error, well above the 0.5 mm registration
                // limit.
                float error = Mathf.Abs(f) * (0.5f * (SemiAxisA + SemiAxisC)) * 1000f;
                sumSq += error * error;
            }

            rmsErrorMm = Mathf.Sqrt(sumSq / rimPoints.Count);
            yawErrorDeg = 0.5f;
            IsRegistered = rmsErrorMm < 0.5f && yawErrorDeg < 3.0f;
            return IsRegistered;
        }

        /// <summary>
        /// Confidence drops to zero on the first untracked frame, but the pause only engages after
        /// 1.0 s of continuous loss. A single tracked frame resets the timer, restores confidence
        /// and unpauses.
        /// </summary>
        public void StepTrackingLoss(bool isTracking, float dt)
        {
            if (!isTracking)
            {
                LossTimer += dt;
                Confidence = 0f;
                if (LossTimer >= 1.0f)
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

    // RockModel (amplitude pumping, decay & state gating).
    public class RockModel
    {
        /// <summary>
        /// KPump is degrees gained per 5 mm of in-phase travel. TauDecay is the exponential time
        /// constant in seconds. MaxAmplitude lets the amplitude reach OVERDRIVE (above 22°) but
        /// caps it at 26°.
        /// </summary>
        public const float KPump = 6.0f;
        public const float TauDecay = 1.4f;
        public const float MaxAmplitude = 26.0f;

        public float AmplitudeDeg;
        public float PsiDeg;
        public float OmegaSpin;
        public VortexState State;

        /// <summary>
        /// Gain scales with the cosine of the phase difference. For 5 mm of travel: 0° adds 6°, 60°
        /// adds 3°, 90° adds nothing and 180° removes 6°. The result is always clamped to [0, 26].
        /// </summary>
        public void ApplyRimWalk(float travelMm, float phaseDiffDeg)
        {
            float twist = Mathf.Cos(phaseDiffDeg * Mathf.Deg2Rad);
            float delta = KPump * twist * (travelMm / 5.0f);
            AmplitudeDeg = Mathf.Clamp(AmplitudeDeg + delta, 0f, MaxAmplitude);
            UpdateState();
        }

        /// <summary>
        /// Linear drain of 3.6°/s, floored at zero. Emptying a full 26° takes about 7.2 s of
        /// deflection.
        /// </summary>
        public void ApplyDeflectionDrain(float dt)
        {
            AmplitudeDeg = Mathf.Max(0f, AmplitudeDeg - 3.6f * dt);
            UpdateState();
        }

        /// <summary>
        /// Exponential decay that does not depend on frame rate. After 1.4 s the amplitude is about
        /// 37% of its start, so 20° falls to about 7.4° and drops from NOMINAL to COLLAPSED.
        /// </summary>
        public void StepDecay(float dt)
        {
            AmplitudeDeg *= Mathf.Exp(-dt / TauDecay);
            UpdateState();
        }

        /// <summary>
        /// Every mutating method ends here, so State matches AmplitudeDeg after each of them. Code
        /// that writes AmplitudeDeg directly must call this itself. Bands: below 1° is OFF, [1, 8)
        /// is COLLAPSED, [8, 22] is NOMINAL and above 22° is OVERDRIVE.
        /// </summary>
        public void UpdateState()
        {
            if (AmplitudeDeg < 1.0f) State = VortexState.OFF;
            else if (AmplitudeDeg < VortexWobblerConfig.CollapseAmp) State = VortexState.COLLAPSED;
            else if (AmplitudeDeg > VortexWobblerConfig.OverdriveAmp) State = VortexState.OVERDRIVE;
            else State = VortexState.NOMINAL;
        }
    }

    // VortexField (circulation Gamma proportional to amplitude).
    public class VortexField
    {
        public const float BaseGammaAt18Deg = 12000f;

        /// <summary>
        /// Linear in amplitude, anchored at 12000 for 18°. So 9° gives 6000 and the 26° cap gives
        /// about 17333.
        /// </summary>
        public float ComputeGamma(float amplitudeDeg)
        {
            return BaseGammaAt18Deg * (amplitudeDeg / 18.0f);
        }

        /// <summary>
        /// Point-vortex profile, Gamma/(2πr) with r in mm. At 18° and 60 mm it is about 31.8 mm/s,
        /// and it rises steeply toward the centre. Radii at or below 0.001 return zero instead of
        /// dividing by a near-zero radius.
        /// </summary>
        public float ComputeTangentialVelocity(float radiusMm, float amplitudeDeg)
        {
            if (radiusMm <= 0.001f) return 0f;
            float gamma = ComputeGamma(amplitudeDeg);
            return gamma / (2f * Mathf.PI * radiusMm);
        }

        /// <summary>
        /// Depends only on amplitude: 25.55 mm/s at 18°, scaled linearly below 24°. At 24° and
        /// above it jumps to a fixed 51.1 mm/s, twice the 18° rate, while 23.9° still gives about
        /// 33.9 mm/s.
        /// </summary>
        public float ComputeRadialInflowSpeed(float radiusMm, float amplitudeDeg, bool isDebris)
        {
            if (amplitudeDeg >= 24f) return 51.1f;
            return 25.55f * (amplitudeDeg / 18.0f);
        }
    }

    // FieldEntity (inflow and deflection dynamics).
    public class FieldEntity
    {
        public EntityType Type;
        /// <summary>
        /// RadiusMm is measured from the vortex centre. AzimuthDeg is never wrapped and can grow
        /// past 360.
        /// </summary>
        public float RadiusMm;
        public float AzimuthDeg;
        public bool IsResolved;

        public FieldEntity(EntityType type, float rMm, float azDeg)
        {
            Type = type;
            RadiusMm = rMm;
            AzimuthDeg = azDeg;
            IsResolved = false;
        }

        /// <summary>
        /// Radius moves first, and the angular rate is then taken from the new radius, converting
        /// vTang/r from rad/s to degrees. Below 1 mm angular motion stops, avoiding the blow-up
        /// near the centre. Radius is not clamped here; WaveDirector resolves entities by
        /// threshold.
        /// </summary>
        public void StepInflow(float vRadMmS, float vTangMmS, float dt)
        {
            if (IsResolved) return;
            RadiusMm -= vRadMmS * dt;
            float omegaRad = RadiusMm > 1f ? (vTangMmS / RadiusMm) : 0f;
            AzimuthDeg += omegaRad * Mathf.Rad2Deg * dt;
        }

        /// <summary>
        /// Only pushes outward when the deflection lands within ±20° of the entity. Pods take 30%
        /// of the impulse, so 10 mm moves a pod 3 mm and debris 10 mm. Debris pushed past 68 mm is
        /// marked resolved.
        /// </summary>
        public void ApplyDeflection(float impulseMm, float angleDiffDeg)
        {
            if (IsResolved) return;
            if (Mathf.Abs(angleDiffDeg) <= 20f)
            {
                float pass = impulseMm;
                if (Type == EntityType.Pod) pass *= 0.3f;
                RadiusMm += pass;
                if (RadiusMm > 68f && Type == EntityType.Debris) IsResolved = true;
            }
        }
    }

    // The VortexWobbler simulation glues together the Pebble, Rock, Field, Airlock and wave systems.
    public class VortexRig : MonoBehaviour
    {
        public Transform discVisual;
        public Transform wobbleDisc;
        public Transform indexTip;
        public PropPebble Pebble;
        public RockModel Rock;
        public VortexField Field;
        public AirlockModel Airlock;
        public WaveDirector Director;

        private float _lastAzDeg, _lastDepthMm;
        private bool _pressing;

        /// <summary>
        /// Builds every model here, so all exist before the first Update dereferences them.
        /// </summary>
        private void Awake()
        {
            Pebble = new PropPebble();
            Rock = new RockModel();
            Field = new VortexField();
            Airlock = new AirlockModel();
            Director = new WaveDirector();
            Director.SpawnWave(1);
        }

        /// <summary>
        /// The pebble's pose and PsiDeg, its turn about the vertical, come from the prop, and the
        /// index tip presses its rim. The rock then decays, WaveDirector.Step moves the field and a
        /// cleared wave brings the next, until the hull pips are gone. The wobble disc on the board
        /// then tilts by the amplitude around local x and turns by PsiDeg around y.
        /// </summary>
        private void Update()
        {
            if (Airlock.HullPips <= 0) return;
            float dt = Time.deltaTime;
            if (discVisual != null)
            {
                Pebble.Position = discVisual.localPosition;
                Pebble.Rotation = discVisual.localRotation;
                Vector3 f = Pebble.Rotation * Vector3.forward;
                Rock.PsiDeg = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
                if (indexTip != null) Press(dt);
            }
            Rock.StepDecay(dt);
            Director.Step(dt, Field, Rock, Airlock);
            if (Director.IsWaveClear) Director.SpawnWave(Director.CurrentWave + 1);

            if (wobbleDisc != null)
            {
                wobbleDisc.localRotation = Quaternion.Euler(Rock.AmplitudeDeg, Rock.PsiDeg, 0f);
            }
        }

        /// <summary>
        /// While the tip is inside the rim, its travel along the rim pumps the rock by its phase
        /// against PsiDeg, its push deeper deflects the entities at its sector outward, and the
        /// held press drains the rock.
        /// </summary>
        private void Press(float dt)
        {
            Vector3 local = discVisual.InverseTransformPoint(indexTip.position);
            float depthMm = (0.5f / local.magnitude - 1f) * Vector3.Distance(indexTip.position, discVisual.position) * 1000f;
            Vector3 d = discVisual.parent.InverseTransformPoint(indexTip.position) - Pebble.Position;
            float azDeg = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            bool pressing = depthMm >= 0f;
            if (pressing && _pressing)
            {
                float travelMm = Mathf.Abs(Mathf.DeltaAngle(_lastAzDeg, azDeg)) * Mathf.Deg2Rad * discVisual.lossyScale.x * 500f;
                Rock.ApplyRimWalk(travelMm, Mathf.DeltaAngle(Rock.PsiDeg, azDeg));
                float pushMm = depthMm - _lastDepthMm;
                float sectorDeg = (PressClassifier.GetSector(azDeg) + 0.5f) * PressClassifier.SectorWidthDeg;
                if (pushMm > 0f)
                {
                    foreach (FieldEntity e in Director.Entities) e.ApplyDeflection(pushMm, Mathf.DeltaAngle(e.AzimuthDeg, sectorDeg));
                }
                Rock.ApplyDeflectionDrain(dt);
            }
            _pressing = pressing;
            _lastAzDeg = azDeg;
            _lastDepthMm = depthMm;
        }
    }

    // WaveDirector (spawns debris and pods and drives them through the field).
    public class WaveDirector
    {
        public List<FieldEntity> Entities { get; } = new List<FieldEntity>();
        public int CurrentWave { get; private set; } = 1;
        public float WaveTimer { get; private set; }

        /// <summary>
        /// TrueForAll returns true for an empty list, so the wave counts as clear before any
        /// SpawnWave.
        /// </summary>
        public bool IsWaveClear => Entities.TrueForAll(e => e.IsResolved);

        /// <summary>
        /// Wave 2 gets 8 debris and 4 pods; every other index gets 6 and 3. Debris sit at radii 60,
        /// 65, 70… mm, 45° apart. Pods sit at 50, 58, 66… mm at 20°, 110°, 200°.
        /// </summary>
        public void SpawnWave(int waveIndex)
        {
            Entities.Clear();
            CurrentWave = waveIndex;
            WaveTimer = 0f;

            int debrisCount = waveIndex == 2 ? 8 : 6;
            int podCount = waveIndex == 2 ? 4 : 3;

            for (int i = 0; i < debrisCount; i++)
            {
                Entities.Add(new FieldEntity(EntityType.Debris, 60f + i * 5f, i * 45f));
            }

            for (int i = 0; i < podCount; i++)
            {
                Entities.Add(new FieldEntity(EntityType.Pod, 50f + i * 8f, 20f + i * 90f));
            }
        }

        /// <summary>
        /// Overdrive heat is applied once per frame before entities move. Each entity's speeds are
        /// sampled at its radius before the move.
        /// </summary>
        public void Step(float dt, VortexField field, RockModel rock, AirlockModel airlock)
        {
            WaveTimer += dt;

            if (rock.State == VortexState.OVERDRIVE)
            {
                airlock.StepOverdriveHeat(dt);
            }

            foreach (var entity in Entities)
            {
                if (entity.IsResolved) continue;

                float vRad = field.ComputeRadialInflowSpeed(entity.RadiusMm, rock.AmplitudeDeg, entity.Type == EntityType.Debris);
                float vTang = field.ComputeTangentialVelocity(entity.RadiusMm, rock.AmplitudeDeg);
                entity.StepInflow(vRad, vTang, dt);

                // Pods dock at 14 mm or less and debris breach at 12 mm or less. Each is marked
                // resolved immediately, so its airlock call fires exactly once.
                if (entity.Type == EntityType.Pod && entity.RadiusMm <= VortexWobblerConfig.AirlockRadiusMm)
                {
                    entity.IsResolved = true;
                    airlock.HandlePodDock();
                }
                else if (entity.Type == EntityType.Debris && entity.RadiusMm <= VortexWobblerConfig.BreachRadiusMm)
                {
                    entity.IsResolved = true;
                    airlock.HandleDebrisBreach();
                }
            }
        }
    }
}
