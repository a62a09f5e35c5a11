/*
 * Supports the deflector game, where taps on sectors of a held ball fire bursts at incoming
 * neutrons. A tap's longitude maps to one of twelve 30° sectors with hysteresis, and TryTap
 * applies per-sector cooldowns and a lock against rapid tapping. BurstSystem sizes the impulse,
 * and a neutron ends up collected by the ring, absorbed at the core at a charge cost, or at zero
 * HP from bursts. When callers pass the surge flag on, it halves tap cooldowns and boosts
 * impulses. The surge timer only runs down through the rig's per-frame Step, and the rig triggers
 * a surge on each ring collection.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DalroLin.Chapter4.ElectronDeflector
{
    /// <summary>
    /// Geometric Prop Ball with dual interactive poles.
    /// </summary>
    public class PropBall
    {
        public Vector3 Center { get; private set; }
        public Vector3 PoleAxis { get; private set; } = Vector3.up;
        public bool IsRegistered { get; private set; }

        /// <summary>
        /// Always returns true. The axis is normalized, so its length does not matter. The rig
        /// calls this every frame, so Center follows the ball transform.
        /// </summary>
        public bool Register(Vector3 center, Vector3 poleAxis)
        {
            Center = center;
            PoleAxis = poleAxis.normalized;
            IsRegistered = true;
            return true;
        }
    }

    /// <summary>
    /// Tracks whether the ball poles are held.
    /// </summary>
    public class PoleClamp
    {
        public bool PolesHeld { get; private set; } = true;

        public void SetPolesHeld(bool held)
        {
            PolesHeld = held;
        }
    }

    /// <summary>
    /// Spatial grid Sector Mapper dividing 360° longitude into 12 slots with anti-spam logic.
    /// </summary>
    public class SectorMapper
    {
        /// <summary>
        /// Holds, for each sector, the time at which it may next fire.
        /// </summary>
        private readonly float[] _sectorReady = new float[ElectronDeflectorConfig.SectorCount];
        /// <summary>
        /// Holds the times of recent taps that passed the heat lock, pruned to the last 0.3 s.
        /// </summary>
        private readonly List<float> _recentTapTimes = new List<float>();
        private float _fingerHeatLockUntil = 0f;

        /// <summary>
        /// Returns true if polar elevation (Lat, φ) is valid for deflecting.
        /// </summary>
        public bool IsLatitudeValid(float phiDeg)
        {
            // Accepts latitudes within 35° of zero on either side, including 35° itself.
            return Mathf.Abs(phiDeg) <= ElectronDeflectorConfig.PoleLatitudeMaxDeg;
        }

        /// <summary>
        /// Calculates longitude angles using hysteresis ±18° margin.
        /// </summary>
        public int MapLongitudeToSector(float lambdaDeg, int currentSector = -1)
        {
            // The raw sector is floor(λ/30). The % 12 keeps the index within 0–11 even if the
            // wrapped value lands on 360.
            float normalized = Mathf.Repeat(lambdaDeg, 360f);
            int newSector = Mathf.FloorToInt(normalized / ElectronDeflectorConfig.SectorArcDeg) % ElectronDeflectorConfig.SectorCount;

            // Hysteresis margin check
            if (currentSector >= 0 && currentSector < ElectronDeflectorConfig.SectorCount)
            {
                // This is the middle of the current sector. Example: current sector 2 has its
                // middle at 75°. A longitude of 91° (raw sector 3) is 16° away and stays in 2,
                // while 94° is 19° away and switches to 3.
                float currentMiddle = currentSector * 30f + 15f;
                float delta = Mathf.Abs(Mathf.DeltaAngle(normalized, currentMiddle));
                if (delta <= 18f)
                {
                    return currentSector;
                }
            }

            return newSector;
        }

        /// <summary>
        /// Assesses taps on sectors, enforcing 1.2s cooldown, 0.3s window spam guard, and overheat lock.
        /// </summary>
        public bool TryTap(int sector, float nowSec, bool isSurging)
        {
            // The checks run in order: heat lock, then the burst window, then recording the tap,
            // then the sector cooldown. A tap on a cooling sector is still recorded and counts
            // toward the lock.
            if (sector < 0 || sector >= ElectronDeflectorConfig.SectorCount) return false;

            if (nowSec < _fingerHeatLockUntil) return false;

            _recentTapTimes.RemoveAll(t => nowSec - t > 0.3f);
            // Three earlier taps within 0.3 s block this one and lock all tapping for 0.5 s.
            // Example: taps at 0.0, 0.1 and 0.2 s, then one at 0.25 s, lock until 0.75 s. The
            // blocked tap is not recorded.
            if (_recentTapTimes.Count >= 3)
            {
                _fingerHeatLockUntil = nowSec + 0.5f;
                return false;
            }

            _recentTapTimes.Add(nowSec);

            if (nowSec < _sectorReady[sector]) return false;

            // A sector can fire again after 1.2 s, or 0.6 s while surging.
            float cooldown = ElectronDeflectorConfig.SectorCooldownSec;
            if (isSurging)
            {
                cooldown *= 0.5f;
            }
            _sectorReady[sector] = nowSec + cooldown;

            return true;
        }

        public void Reset()
        {
            for (int i = 0; i < ElectronDeflectorConfig.SectorCount; i++) _sectorReady[i] = 0f;
            _recentTapTimes.Clear();
            _fingerHeatLockUntil = 0f;
        }
    }

    /// <summary>
    /// Burst impulse and deflection calculator.
    /// </summary>
    public class BurstSystem
    {
        public float BaseImpulse { get; } = 100f;

        /// <summary>
        /// Example: a heavy neutron gets 180, or 207 while surging. A light one gets 100, or 115
        /// while surging.
        /// </summary>
        public float ComputeImpulse(bool isHeavy, bool isSurging)
        {
            float final = BaseImpulse * (isHeavy ? 1.8f : 1.0f);
            if (isSurging)
            {
                final *= 1.15f;
            }
            return final;
        }

        public float ComputeDeflectionMm(float timeSec)
        {
            // Grows linearly at 40 mm per 0.6 s with no cap. Example: 0.3 s gives 20 mm and 1.2 s
            // gives 80 mm.
            return 40f * (timeSec / 0.6f);
        }
    }

    /// <summary>
    /// Neutron agent and pool instance.
    /// </summary>
    public class NeutronAgent
    {
        public int Id;
        public Vector3 Position;
        public bool IsHeavy;
        public int HP = 1;
        public bool IsAbsorbed;
        public bool IsCollected;
    }

    /// <summary>
    /// Neutron spawn pool manager.
    /// </summary>
    public class NeutronPool
    {
        public List<NeutronAgent> Neutrons { get; } = new List<NeutronAgent>();

        /// <summary>
        /// The Id is the list count plus one, which stays unique while the list only grows. A
        /// neutron starts 200 units forward, and heavy ones take two 1-damage bursts.
        /// </summary>
        public NeutronAgent SpawnNeutron(bool isHeavy = false)
        {
            NeutronAgent n = new NeutronAgent
            {
                Id = Neutrons.Count + 1,
                Position = Vector3.forward * 200f,
                IsHeavy = isHeavy,
                HP = isHeavy ? 2 : 1
            };
            Neutrons.Add(n);
            return n;
        }

        /// <summary>
        /// Returns true once HP reaches zero or below. It does not mark the neutron absorbed or
        /// collected, so further calls keep lowering HP and returning true.
        /// </summary>
        public bool ApplyBurstDamage(NeutronAgent n, int damage = 1)
        {
            if (n == null || n.IsAbsorbed || n.IsCollected) return false;
            n.HP -= damage;
            return n.HP <= 0;
        }
    }

    /// <summary>
    /// Ring capture zone collecting neutrons within r ≤ 15mm.
    /// </summary>
    public class RingSet
    {
        /// <summary>
        /// Collects within 15 mm radial distance. A neutron already absorbed cannot be collected.
        /// CollectedCount only changes through RecordCollection, which the rig calls on a
        /// collection.
        /// </summary>
        public bool TryCollect(NeutronAgent n, float radialDistMm)
        {
            if (n == null || n.IsCollected || n.IsAbsorbed) return false;
            if (radialDistMm <= ElectronDeflectorConfig.RingTubeRadiusMm)
            {
                n.IsCollected = true;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Surge and charge tracking controller; absorption at the core costs 1 charge (2 for heavy neutrons).
    /// </summary>
    public class ContainmentDirector
    {
        public int Charges { get; private set; } = 10;
        public bool IsSurging { get; private set; }
        public int CollectedCount { get; private set; }

        private float _surgeTimer = 0f;

        /// <summary>
        /// Absorbs within 26 mm of the center and costs 1 charge, or 2 for a heavy neutron, never
        /// going below 0. Example: with 1 charge left, a heavy neutron leaves 0.
        /// </summary>
        public bool TryAbsorb(NeutronAgent n, float distFromCenterMm)
        {
            if (n == null || n.IsAbsorbed || n.IsCollected) return false;

            // A = 26mm
            if (distFromCenterMm <= ElectronDeflectorConfig.CoreAbsorbRadiusMm)
            {
                n.IsAbsorbed = true;
                int penalty = n.IsHeavy ? 2 : 1;
                Charges = Mathf.Max(0, Charges - penalty);
                return true;
            }
            return false;
        }

        public void RecordCollection()
        {
            CollectedCount++;
        }

        /// <summary>
        /// Triggering again during a surge restarts the 3 s rather than adding to it.
        /// </summary>
        public void TriggerSurge()
        {
            IsSurging = true;
            _surgeTimer = ElectronDeflectorConfig.SurgeDurationSec;
        }

        public void Step(float dt)
        {
            if (IsSurging)
            {
                _surgeTimer -= dt;
                if (_surgeTimer <= 0f) IsSurging = false;
            }
        }
    }

    /// <summary>
    /// Visual central glowing nucleus controller.
    /// </summary>
    public class NucleusRig
    {
        public bool IsGlowing { get; set; } = true;
    }

    /// <summary>
    /// Neutron trail count holder.
    /// </summary>
    public class StreamRig
    {
        public int ActiveNeutronTrails { get; set; }
    }

    /// <summary>
    /// Main Electron Deflector Rig Unity controller.
    /// </summary>
    public class ElectronDeflectorRig : MonoBehaviour
    {
        [Header("Physical Transforms")]
        [SerializeField] private Transform ballTransform;
        [SerializeField] private Transform tapFingerTransform;
        [SerializeField] private Transform leftThumbTransform;
        [SerializeField] private Transform atomRingTransform;
        [SerializeField] private float neutronIntervalSec = 2f;

        [Header("Core Systems")]
        public readonly PropBall PropBall = new PropBall();
        public readonly PoleClamp PoleClamp = new PoleClamp();
        public readonly SectorMapper SectorMapper = new SectorMapper();
        public readonly BurstSystem BurstSystem = new BurstSystem();
        public readonly NeutronPool NeutronPool = new NeutronPool();
        public readonly RingSet RingSet = new RingSet();
        public readonly ContainmentDirector ContainmentDirector = new ContainmentDirector();
        public readonly NucleusRig NucleusRig = new NucleusRig();
        public readonly StreamRig StreamRig = new StreamRig();

        private float _spawnTimer;
        private int _sector = -1;
        private bool _touching;

        /// <summary>
        /// The surge countdown runs before the ball is registered, with the ball's own up as its
        /// pole axis. The left thumb on the ball holds its poles; while they are held, a right
        /// fingertip touching down inside the valid latitudes taps the sector under it, and a tap
        /// TryTap accepts bursts every neutron in that sector. Neutrons stream in from 200 mm at
        /// BurstSystem's 40 mm per 0.6 s, one every neutronIntervalSec; the ring tube at the drawn
        /// atom ring's radius around the ball's equator collects them (each collection surges),
        /// and the core absorbs the rest at a charge cost. The round ends with the last charge.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            ContainmentDirector.Step(dt);

            if (ballTransform == null || ContainmentDirector.Charges <= 0) return;
            PropBall.Register(ballTransform.position, ballTransform.up);
            float radiusMm = ballTransform.lossyScale.x * 500f;
            Quaternion toBall = Quaternion.Inverse(ballTransform.rotation);
            if (leftThumbTransform != null)
                PoleClamp.SetPolesHeld(Vector3.Distance(leftThumbTransform.position, PropBall.Center) * 1000f <= radiusMm + 10f);

            int burst = -1;
            if (tapFingerTransform != null)
            {
                Vector3 tip = toBall * (tapFingerTransform.position - PropBall.Center) * 1000f;
                bool touching = tip.magnitude <= radiusMm + 3f;
                if (touching && !_touching && PoleClamp.PolesHeld && SectorMapper.IsLatitudeValid(Mathf.Asin(tip.y / Mathf.Max(0.001f, tip.magnitude)) * Mathf.Rad2Deg))
                {
                    _sector = SectorMapper.MapLongitudeToSector(Mathf.Atan2(tip.x, tip.z) * Mathf.Rad2Deg, _sector);
                    if (SectorMapper.TryTap(_sector, Time.time, ContainmentDirector.IsSurging)) burst = _sector;
                }
                _touching = touching;
            }

            _spawnTimer -= dt;
            if (_spawnTimer <= 0f)
            {
                _spawnTimer = neutronIntervalSec;
                var spawned = NeutronPool.SpawnNeutron(Random.Range(0, 4) == 0);
                spawned.Position = Quaternion.Euler(Random.Range(-60f, 60f), Random.Range(0f, 360f), 0f) * spawned.Position;
            }

            float ringMm = atomRingTransform != null ? atomRingTransform.lossyScale.x * 500f : radiusMm * 2f;
            float stepMm = BurstSystem.ComputeDeflectionMm(dt);
            int live = 0;
            var neutrons = NeutronPool.Neutrons;
            for (int i = 0; i < neutrons.Count; i++)
            {
                var n = neutrons[i];
                if (n.IsAbsorbed || n.IsCollected || n.HP <= 0) continue;
                n.Position = Vector3.MoveTowards(n.Position, Vector3.zero, stepMm);
                Vector3 local = toBall * n.Position;
                if (burst >= 0 && SectorMapper.MapLongitudeToSector(Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg) == burst
                    && NeutronPool.ApplyBurstDamage(n)) continue;
                float ringDist = new Vector2(new Vector2(local.x, local.z).magnitude - ringMm, local.y).magnitude;
                if (RingSet.TryCollect(n, ringDist))
                {
                    ContainmentDirector.RecordCollection();
                    ContainmentDirector.TriggerSurge();
                }
                else if (!ContainmentDirector.TryAbsorb(n, n.Position.magnitude)) live++;
            }
            StreamRig.ActiveNeutronTrails = live;
        }
    }
}
