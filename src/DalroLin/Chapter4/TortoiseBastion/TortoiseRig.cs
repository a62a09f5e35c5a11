/*
 * Simulates the dome-shield siege: 72 armour plates in 6 rings of 12 sectors, two dragons,
 * fireball resolution against plates, and a hold-to-charge apex cannon. Plates keep brace and
 * scorch timers that Step counts down, while ResolveFireball and ReleaseApexCannon update score,
 * integrity and counters. TortoiseRig creates the simulation in Awake and each frame steps it,
 * reads HandYawDeg from the shell's turn and swings the cannon with it, has the living dragons
 * fire in turn, and lets the palm brace the plate it lands on and charge the cannon while it
 * presses the shell; lifting it releases the cannon. The siege ends when integrity runs out.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.TortoiseBastion
{
    /// <summary>
    /// Per-plate combat state model.
    /// </summary>
    public class ScutePlate
    {
        public int Ring;
        public int Sector;
        public float BaseThicknessMm;
        public float BracedTimerSec;
        public float ScorchedTimerSec;

        public bool IsBraced => BracedTimerSec > 0f;
        public bool IsScorched => ScorchedTimerSec > 0f;
        public float EffectiveThickness => BaseThicknessMm * (IsBraced ? 1.3f : 1.0f);

        public ScutePlate(int ring, int sector)
        {
            Ring = ring;
            Sector = sector;
            // Plates thin toward higher rings: ring 1 is 5.4, ring 6 is 2.4. Bracing multiplies by
            // 1.3, so a braced ring 6 plate is 3.12.
            BaseThicknessMm = 6.0f - (0.6f * ring);
        }

        /// <summary>
        /// Bracing fails near a seam or while scorched; otherwise it starts, or restarts, a 1.2 s
        /// brace.
        /// </summary>
        public bool TryBrace(bool nearSeam)
        {
            if (nearSeam) return false;
            if (IsScorched) return false;
            BracedTimerSec = TortoiseBastionConfig.BraceDurationSec;
            return true;
        }

        /// <summary>
        /// Scorching cancels any brace, so the plate stays at base thickness while scorched.
        /// </summary>
        public void Scorch()
        {
            ScorchedTimerSec = TortoiseBastionConfig.ScorchDurationSec;
            BracedTimerSec = 0f;
        }

        public void Update(float dt)
        {
            if (BracedTimerSec > 0f) BracedTimerSec = Mathf.Max(0f, BracedTimerSec - dt);
            if (ScorchedTimerSec > 0f) ScorchedTimerSec = Mathf.Max(0f, ScorchedTimerSec - dt);
        }
    }

    /// <summary>
    /// Soaring dragon entity.
    /// </summary>
    public class DragonAgent
    {
        public int Id;
        public Vector3 Position;
        public int Hp = 3;

        public DragonAgent(int id, Vector3 pos)
        {
            Id = id;
            Position = pos;
        }
    }

    /// <summary>
    /// Core gameplay simulation for the Orchard Trial dome contest.
    /// </summary>
    public class TortoiseSimulation
    {
        public float DomeYawDeg = 0f;
        public int Score = 0;
        public int Integrity = TortoiseBastionConfig.InitialIntegrity;
        public int Penetrations = 0;
        public int Absorbs = 0;
        public int Ricochets = 0;
        public int DragonsKilled = 0;
        public float CannonChargeSec = 0f;
        public bool CannonFired = false;
        public bool SiegeEnded = false;

        public Dictionary<int, ScutePlate> Plates = new Dictionary<int, ScutePlate>();
        public List<DragonAgent> Dragons = new List<DragonAgent>();

        public TortoiseSimulation()
        {
            for (int ring = 1; ring <= TortoiseBastionConfig.RingCount; ring++)
            {
                for (int sec = 0; sec < TortoiseBastionConfig.SectorCount; sec++)
                {
                    // The key is ring × 100 + sector, e.g. ring 3 sector 7 gives 307; GetPlate
                    // uses the same scheme and returns null for any other key.
                    int key = ring * 100 + sec;
                    Plates[key] = new ScutePlate(ring, sec);
                }
            }

            Dragons.Add(new DragonAgent(1, new Vector3(0f, 250f, 550f)));
            Dragons.Add(new DragonAgent(2, new Vector3(400f, 250f, 400f)));
        }

        public static void MapCoordinatesToPlate(float thetaDeg, float lambdaDeg, out int ring, out int sector)
        {
            // Rings are 10 degree bands of theta and sectors 30 degree slices of lambda, both
            // clamped: theta 47, lambda 200 gives ring 5, sector 6. Theta above 60 stays ring 6,
            // and negative lambda stays sector 0.
            ring = Mathf.Clamp(Mathf.FloorToInt(thetaDeg / 10.0f) + 1, 1, TortoiseBastionConfig.RingCount);
            sector = Mathf.Clamp(Mathf.FloorToInt(lambdaDeg / 30.0f), 0, 11);
        }

        public ScutePlate GetPlate(int ring, int sector)
        {
            int key = ring * 100 + sector;
            return Plates.TryGetValue(key, out var plate) ? plate : null;
        }

        public void SetDomeYaw(float yawDeg)
        {
            DomeYawDeg = yawDeg;
        }

        public ImpactResult ResolveFireball(ScutePlate plate, Vector3 fireballDir, Vector3 surfaceNormal, float fireballPowerMm, bool onSeam)
        {
            // Hits more than 65 degrees off the surface normal glance off before thickness is
            // checked, scoring 100 and leaving the plate untouched; any other hit needs a non-null
            // plate.
            if (Vector3.Angle(-fireballDir, surfaceNormal) > TortoiseBastionConfig.RicochetAngleDeg)
            {
                Ricochets++;
                Score += 100;
                return ImpactResult.Ricochet;
            }

            float thickness = plate.EffectiveThickness;
            // Seam hits always penetrate. Example: a ring 4 plate (3.6) lets a power 4 fireball
            // through, but braced (4.68) it absorbs. Each penetration costs one of six integrity
            // and 100 points, and reaching zero ends the siege.
            if (onSeam || thickness < fireballPowerMm)
            {
                plate.Scorch();
                Integrity--;
                Penetrations++;
                Score -= 100;

                if (Integrity <= 0) SiegeEnded = true;
                return ImpactResult.Penetrate;
            }
            else
            {
                Absorbs++;
                Score += 150;
                return ImpactResult.Absorb;
            }
        }

        public bool ChargeApexCannon(float dt, float pressForceN)
        {
            // Charging needs a force of at least 0.6 on every frame, and any weaker frame resets
            // the charge. The method returns true once 0.8 s has built up and keeps returning true
            // while the press is held.
            if (pressForceN >= 0.6f)
            {
                CannonChargeSec += dt;
                if (CannonChargeSec >= TortoiseBastionConfig.CannonChargeTimeSec) return true;
            }
            else
            {
                CannonChargeSec = 0f;
            }
            return false;
        }

        public bool ReleaseApexCannon(Vector3 apexNormal, out DragonAgent targetHit)
        {
            targetHit = null;
            // Below full charge, a release only resets the charge. A full charge fires and returns
            // true whether or not anything is hit.
            if (CannonChargeSec < TortoiseBastionConfig.CannonChargeTimeSec)
            {
                CannonChargeSec = 0f;
                return false;
            }

            CannonChargeSec = 0f;
            CannonFired = true;

            // The first living dragon in list order that lies within 700 of the origin and within
            // 6 degrees of apexNormal takes one hit. Hp starts at 3, so the third hit kills it and
            // scores 400.
            foreach (var dragon in Dragons)
            {
                if (dragon.Hp > 0)
                {
                    Vector3 dragPos = dragon.Position;
                    if (dragPos.magnitude <= TortoiseBastionConfig.CannonRangeMm)
                    {
                        if (Vector3.Angle(apexNormal, dragPos) <= TortoiseBastionConfig.CannonConeDeg)
                        {
                            dragon.Hp--;
                            targetHit = dragon;
                            if (dragon.Hp <= 0)
                            {
                                DragonsKilled++;
                                Score += 400;
                            }
                            return true;
                        }
                    }
                }
            }
            return true;
        }

        public void Step(float dt)
        {
            // Only counts down plate timers; dragons do not move here.
            foreach (var plate in Plates.Values)
            {
                plate.Update(dt);
            }
        }
    }

    /// <summary>
    /// MonoBehaviour coordinating the dome shell, inner cannon, and siege duel.
    /// </summary>
    public class TortoiseRig : MonoBehaviour
    {
        public TortoiseSimulation Simulation { get; private set; }

        [Header("State")]
        public float HandYawDeg = 0f;

        [Header("Model References")]
        [SerializeField] private Transform shellTransform;
        [SerializeField] private Transform cannonMount;
        [SerializeField] private Transform palmTransform;

        // A fireball of FireballPowerMm comes from a living dragon every FireballPeriodSec; the
        // folder gives plate thickness and the cannon but not the dragons' fire. The palm's depth
        // in the shell presses at PressNPerMm.
        const float FireballPowerMm = 4f, FireballPeriodSec = 1.5f, PressNPerMm = 0.1f;
        private Vector3 _cannonPos;
        private Quaternion _cannonRot = Quaternion.identity;
        private float _fireClock;
        private int _nextDragon;
        private bool _pressing;

        private void Awake()
        {
            Simulation = new TortoiseSimulation();
        }

        private void Start()
        {
            if (cannonMount == null) return;
            _cannonPos = cannonMount.localPosition;
            _cannonRot = cannonMount.localRotation;
        }

        private void Update()
        {
            // Steps the simulation, then reads HandYawDeg from the shell's turn into the dome yaw
            // and the shell's local Y rotation; the inner cannon turns with the dome.
            if (Simulation == null || Simulation.SiegeEnded) return;
            float dt = Time.deltaTime;

            Simulation.Step(dt);
            if (shellTransform != null)
            {
                Vector3 f = shellTransform.localRotation * Vector3.forward;
                HandYawDeg = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            }
            Simulation.SetDomeYaw(HandYawDeg);

            Quaternion yaw = Quaternion.Euler(0f, HandYawDeg, 0f);
            if (cannonMount != null)
            {
                cannonMount.localPosition = yaw * _cannonPos;
                cannonMount.localRotation = yaw * _cannonRot;
            }

            if (shellTransform != null)
            {
                // The palm landing on the shell braces the plate under it; held, it charges the
                // cannon, and lifted, it releases it along the cannon's axis.
                Vector3 local = palmTransform == null ? Vector3.zero : shellTransform.InverseTransformPoint(palmTransform.position);
                float depthMm = (0.5f - local.magnitude) * shellTransform.lossyScale.x * 1000f;
                bool pressing = palmTransform != null && depthMm >= 0f && local.y >= 0f;
                if (pressing && !_pressing) PlateAt(local, out bool seam).TryBrace(seam);
                if (pressing) Simulation.ChargeApexCannon(dt, depthMm * PressNPerMm);
                else if (_pressing) Simulation.ReleaseApexCannon(yaw * _cannonRot * Vector3.up, out _);
                _pressing = pressing;
                shellTransform.localRotation = yaw;
            }

            _fireClock += dt;
            if (_fireClock < FireballPeriodSec) return;
            _fireClock = 0f;
            DragonAgent dragon = Simulation.Dragons[_nextDragon++ % Simulation.Dragons.Count];
            if (dragon.Hp > 0) Fireball(dragon.Position);
        }

        /// <summary>
        /// Aimed at a random point of the dome, a fireball strikes where its path first meets the
        /// shell, on the plate found there in the dome's turned frame.
        /// </summary>
        private void Fireball(Vector3 from)
        {
            const float r = TortoiseBastionConfig.OuterRadiusMm;
            Vector3 aim = Random.onUnitSphere * r;
            aim.y = Mathf.Abs(aim.y);
            Vector3 dir = (aim - from).normalized;
            float b = Vector3.Dot(from, dir);
            Vector3 normal = (from + dir * (-b - Mathf.Sqrt(Mathf.Max(0f, b * b - from.sqrMagnitude + r * r)))) / r;
            ScutePlate plate = PlateAt(Quaternion.Euler(0f, -Simulation.DomeYawDeg, 0f) * normal, out bool onSeam);
            Simulation.ResolveFireball(plate, dir, normal, FireballPowerMm, onSeam);
        }

        /// <summary>
        /// The plate at a direction in the shell's frame; a point within half a seam's width of a
        /// sector edge is on the seam.
        /// </summary>
        private ScutePlate PlateAt(Vector3 local, out bool onSeam)
        {
            float theta = Vector3.Angle(Vector3.up, local);
            float lambda = Mathf.Repeat(Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg, 360f);
            TortoiseSimulation.MapCoordinatesToPlate(theta, lambda, out int ring, out int sector);
            float edgeDeg = Mathf.Abs(Mathf.DeltaAngle(lambda, Mathf.Round(lambda / 30f) * 30f));
            onSeam = edgeDeg * Mathf.Deg2Rad * TortoiseBastionConfig.OuterRadiusMm * Mathf.Sin(theta * Mathf.Deg2Rad)
                <= TortoiseBastionConfig.SeamWidthMm * 0.5f;
            return Simulation.GetPlate(ring, sector);
        }
    }
}
