/*
 * Runs a drumming game in which strikes charge four 90° quadrants of a bowl rim. A full quadrant
 * arms, and 0.45 s later its slam damages every ship within 45° of its bisector. KrakenRig creates
 * the simulation in Awake, steps it each frame with the bowl's lift, keeps four ships on the rim
 * and turns palms entering the bowl's belly band into strikes with Time.time as the timestamp.
 * Ships circle the rim at 10°/s and are lost after a full lap. Surge rises with time, misses and
 * lost ships and falls with kills; ten kills clear the broth with a time bonus, and after a clear
 * or once the 55 s timer is out Step does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.KrakenBroth
{
    /// <summary>
    /// Logical sailing ship positioned by polar angle on the bowl rim.
    /// Angles are wrapped modulo 360 degrees for deterministic simulation.
    /// </summary>
    public class Ship
    {
        public int Id = 0;
        public float LambdaDeg = 0f;
        public float LapProgressDeg = 0f;
        public int Hp = 1;
        public bool IsAlive = true;

        public Ship(int id, float lambdaDeg, int hp = 1)
        {
            Id = id;
            LambdaDeg = lambdaDeg;
            Hp = hp;
        }

        /// <summary>
        /// Advances angular position along the rim. Returns true if the ship completes its lap.
        /// </summary>
        public bool Advance(float deltaDeg)
        {
            LapProgressDeg += deltaDeg;
            // LambdaDeg wraps to [0, 360) while LapProgressDeg keeps counting: from 355°, +10°
            // gives 5° while progress grows by 10. A lap ends after 360° of travel, which is 36 s
            // at 10°/s.
            LambdaDeg = (LambdaDeg + deltaDeg) % 360f;
            // The C# % operator keeps the sign, so negative motion lands below 0 and is lifted
            // here.
            if (LambdaDeg < 0f) LambdaDeg += 360f;

            if (LapProgressDeg >= 360f)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Tracks charge, cooldown timer, and armed state for an individual arc quadrant.
    /// </summary>
    public class QuadrantState
    {
        public QuadrantId Id;
        public float BisectorDeg;
        public float Charge = 0f;
        public bool Armed = false;
        public float ArmTimer = 0f;
        public float CooldownTimer = 0f;
        /// <summary>
        /// Copied from BisectorDeg when the quadrant arms, and slams aim at this value.
        /// </summary>
        public float LockedSectorDeg = 0f;

        // Hit history for cross-finger parry window (90-260ms)
        public int LastFinger = -1;
        /// <summary>
        /// -1 and -99 mean no strike yet, and the parry check ignores a quadrant whose LastFinger
        /// is -1.
        /// </summary>
        public float LastStrikeTime = -99f;

        public QuadrantState(QuadrantId id, float bisectorDeg)
        {
            Id = id;
            BisectorDeg = bisectorDeg;
        }
    }

    /// <summary>
    /// Strike classifier handling drumhead bands, hysteresis rules, and linear energy mapping.
    /// </summary>
    public class DrumClassifier
    {
        /// <summary>
        /// Returns true if the strike contact height is inside the outer drumhead band [-49, -18 mm].
        /// </summary>
        public static bool IsInBellyBand(float zMm)
        {
            // Both ends are inclusive; heights are negative, so -49 is the lower edge.
            return zMm >= KrakenBrothConfig.BellyBandZMinMm && zMm <= KrakenBrothConfig.BellyBandZMaxMm;
        }

        /// <summary>
        /// Applies 4 degree hysteresis to maintain the current quadrant prior until user crosses the boundary.
        /// </summary>
        public static QuadrantId GetQuadrantWithHysteresis(float lambdaDeg, QuadrantId currentPrior)
        {
            // The double modulo maps any angle, negatives included, into [0, 360), so -30 becomes
            // 330.
            float l = (lambdaDeg % 360f + 360f) % 360f;
            // Each prior's sector is widened by 4° on both sides. Example: at 48° a prior of QF
            // still returns QF because 48 ≤ 49, while any other prior gives QL; at 50° QF gives up
            // too.
            float hystDeg = 4f;

            // Check current prior to see if it persists within boundaries + hysteresis
            if (currentPrior == QuadrantId.QF)
            {
                // QF's sector wraps through 0°, so it needs OR where the other sectors use AND.
                if (l >= (315f - hystDeg) || l <= (45f + hystDeg))
                    return QuadrantId.QF;
            }
            else if (currentPrior == QuadrantId.QL)
            {
                if (l >= (45f - hystDeg) && l <= (135f + hystDeg))
                    return QuadrantId.QL;
            }
            else if (currentPrior == QuadrantId.QB)
            {
                if (l >= (135f - hystDeg) && l <= (225f + hystDeg))
                    return QuadrantId.QB;
            }
            else if (currentPrior == QuadrantId.QR)
            {
                if (l >= (225f - hystDeg) && l <= (315f + hystDeg))
                    return QuadrantId.QR;
            }

            // Default clean assignment outside hysteresis
            if (l >= 315f || l < 45f) return QuadrantId.QF;
            if (l >= 45f && l < 135f) return QuadrantId.QL;
            if (l >= 135f && l < 225f) return QuadrantId.QB;
            return QuadrantId.QR;
        }

        /// <summary>
        /// Piecewise linear mapping of vn to strike energy (5.6 to 16.8).
        /// </summary>
        public static float ComputeStrikeEnergy(float vn)
        {
            // vn is clamped to [40, 400], so slower strikes still give 5.6 and faster ones 16.8.
            float clampedVn = Mathf.Clamp(vn, 40f, 400f);
            if (clampedVn <= 200f)
            {
                // The lower slope is steeper: vn 120 gives t = 0.5 and 9.35, while vn 300 gives
                // 14.95 on the upper piece.
                float t = (clampedVn - 40f) / (200f - 40f);
                return Mathf.Lerp(5.6f, 13.1f, t);
            }
            else
            {
                float t = (clampedVn - 200f) / (400f - 200f);
                return Mathf.Lerp(13.1f, 16.8f, t);
            }
        }
    }

    /// <summary>
    /// Fleet simulation manager handling Surge, quadrant charges,
    /// slams, combos, and the clear bonus.
    /// </summary>
    public class KrakenSimulation
    {
        public float Surge = 0f;
        public int Score = 0;
        public int ShipsDestroyed = 0;
        public bool BrothCleared = false;
        public bool IsPaused = false;
        public float LiftZMm = 0f;

        public Dictionary<QuadrantId, QuadrantState> Quadrants = new Dictionary<QuadrantId, QuadrantState>();
        public List<Ship> Fleet = new List<Ship>();
        
        public float BrothTimer = 55f;
        public int TargetQuota = 10;

        public KrakenSimulation()
        {
            Quadrants[QuadrantId.QF] = new QuadrantState(QuadrantId.QF, 0f);
            Quadrants[QuadrantId.QL] = new QuadrantState(QuadrantId.QL, 90f);
            Quadrants[QuadrantId.QB] = new QuadrantState(QuadrantId.QB, 180f);
            Quadrants[QuadrantId.QR] = new QuadrantState(QuadrantId.QR, 270f);
        }

        /// <summary>
        /// Records a drum strike on a target quadrant, applying charge and returning success state.
        /// </summary>
        public bool RecordStrike(QuadrantId qId, float vn, int finger, float nowTime, out float energyAdded)
        {
            energyAdded = 0f;
            // The dictionary indexer throws KeyNotFoundException for anything but the four keys
            // added in the constructor.
            QuadrantState q = Quadrants[qId];

            // A cooling quadrant rejects the strike outright, adds no charge and leaves the finger
            // history unchanged.
            if (q.CooldownTimer > 0f)
            {
                return false;
            }

            float baseEnergy = DrumClassifier.ComputeStrikeEnergy(vn);
            float mult = 1.0f;

            // Parry window: different finger strike within 90–260 ms
            if (finger != q.LastFinger && q.LastFinger != -1)
            {
                // Both strikes are on this quadrant: finger 1 at 10.00 s, then finger 2 at 10.15 s
                // with vn 200, adds 13.1 × 1.15 ≈ 15.07.
                float delta = nowTime - q.LastStrikeTime;
                if (delta >= 0.09f && delta <= 0.26f)
                {
                    mult = 1.15f;
                }
            }

            energyAdded = baseEnergy * mult;
            // Charge stops at 100, so 6 strikes at top speed or 18 at the slowest arm a quadrant;
            // strikes while armed are still accepted but cannot add charge.
            q.Charge = Mathf.Clamp(q.Charge + energyAdded, 0f, 100f);
            
            // The history updates on every accepted strike, so the parry window is measured from
            // the immediately previous strike.
            q.LastFinger = finger;
            q.LastStrikeTime = nowTime;

            if (q.Charge >= 100f && !q.Armed)
            {
                Arm(q);
            }

            return true;
        }

        /// <summary>
        /// Arms the quadrant slash wedge at the standard 0.45s latency window.
        /// </summary>
        public void Arm(QuadrantState q)
        {
            q.Armed = true;
            q.LockedSectorDeg = q.BisectorDeg;
            // Step counts ArmTimer down and calls ResolveSlam once it reaches 0.
            q.ArmTimer = KrakenBrothConfig.ArmTelegraphSec;
        }

        /// <summary>
        /// Resolves the slash wedge cut action, applying damage to ships inside the sector.
        /// </summary>
        public int ResolveSlam(QuadrantState q, out float mult)
        {
            mult = 1f;
            List<Ship> hits = new List<Ship>();

            foreach (var ship in Fleet)
            {
                if (!ship.IsAlive) continue;
                // DeltaAngle wraps and the 45° limit is inclusive, so a ship exactly on a boundary
                // is in reach of both neighbouring quadrants.
                float delta = Mathf.Abs(Mathf.DeltaAngle(ship.LambdaDeg, q.LockedSectorDeg));
                if (delta <= 45f)
                {
                    ship.Hp -= 1;
                    // A ship with more than 1 hp loses one point but is not counted, so a slam
                    // that only wounds is scored as a miss.
                    if (ship.Hp <= 0)
                    {
                        ship.IsAlive = false;
                        hits.Add(ship);
                    }
                }
            }

            int killed = hits.Count;
            if (killed == 0)
            {
                Surge = Mathf.Clamp(Surge + 5f, 0f, 100f);
                Score -= 40;
            }
            else
            {
                if (killed == 1) mult = 1f;
                else if (killed == 2) mult = 1.25f;
                else mult = 1.5f;

                // Example: one kill scores 120, 2 kills score 2 × 120 × 1.25 = 300, and 3 kills
                // score 540.
                Score += Mathf.RoundToInt(killed * 120 * mult);
                Surge = Mathf.Clamp(Surge - 6f, 0f, 100f);
                ShipsDestroyed += killed;
            }

            // Armed and Charge reset and a 1.8 s cooldown starts whether or not anything was hit.
            q.Armed = false;
            q.Charge = 0f;
            q.CooldownTimer = KrakenBrothConfig.CooldownSec;

            // Check victory quota
            if (ShipsDestroyed >= TargetQuota && !BrothCleared)
            {
                BrothCleared = true;
                // BrothCleared latches, so the bonus is paid once; with 20.4 s left it adds 400 +
                // 122 = 522, and a clear with no time left adds 400.
                int timeBonus = Mathf.RoundToInt(BrothTimer * 6);
                Score += 400 + timeBonus;
            }

            return killed;
        }

        /// <summary>
        /// Main tick update for simulation, ships angular advancement, quadrant cooldowns, and Surge drain.
        /// </summary>
        public void Step(float dt, float liftMm = 0f)
        {
            LiftZMm = liftMm;
            
            // Bowl lifted => Pause simulation
            if (liftMm > 100f)
            {
                // A lift over 100 mm freezes all timers, cooldowns and ships for this frame.
                IsPaused = true;
                return;
            }
            IsPaused = false;

            // After clearing or once the timer is out, nothing ticks: armed quadrants, ships and
            // Surge all stop.
            if (BrothCleared || BrothTimer <= 0f) return;

            // Globally drain timer, stopping at 0, and add light baseline surge (+2.2 per sec)
            BrothTimer = Mathf.Max(0f, BrothTimer - dt);
            Surge = Mathf.Clamp(Surge + KrakenBrothConfig.PassiveSurgeRatePerSecLvl3 * dt, 0f, 100f);

            // Tick quadrants
            foreach (var kv in Quadrants)
            {
                var q = kv.Value;
                if (q.CooldownTimer > 0f)
                {
                    q.CooldownTimer = Mathf.Max(0f, q.CooldownTimer - dt);
                }

                if (q.Armed)
                {
                    // Quadrants slam inside the quadrant loop, before ships move this frame, so a
                    // slam uses last frame's ship angles.
                    q.ArmTimer -= dt;
                    if (q.ArmTimer <= 0f)
                    {
                        float mult;
                        ResolveSlam(q, out mult);
                    }
                }
            }

            // Tick fleet ships
            foreach (var ship in Fleet)
            {
                if (!ship.IsAlive) continue;

                // Move ship advance angle
                float deltaDeg = 10f * dt; // moderate ship advance speed (10 deg/s)
                // A completed lap kills the ship without counting it in ShipsDestroyed, adds 12
                // Surge and costs 150 points.
                if (ship.Advance(deltaDeg))
                {
                    // Ship completed its lap! Major Surge penalty.
                    ship.IsAlive = false;
                    Surge = Mathf.Clamp(Surge + 12f, 0f, 100f);
                    Score -= 150;
                }
            }
        }
    }

    /// <summary>
    /// Unity runtime visual and interactive sync manager for Kraken Broth.
    /// </summary>
    public class KrakenRig : MonoBehaviour
    {
        [Header("Model References")]
        [SerializeField] private Transform bowlTransform;
        [SerializeField] private Transform tentacleTransform;

        [SerializeField] private Transform leftPalmTransform;
        [SerializeField] private Transform rightPalmTransform;

        public float BowlLiftMm = 0f;

        [field: Header("State")]
        public KrakenSimulation Simulation { get; private set; }

        // Bowl rest height, each palm's last distance to the bowl centre (mm), the next ship id
        // and the quadrant prior kept for the hysteresis.
        private float _restY;
        private readonly float[] _lastDistMm = { float.MaxValue, float.MaxValue };
        private int _nextShip;
        private QuadrantId _prior;

        private void Awake()
        {
            Simulation = new KrakenSimulation();
        }

        private void Start()
        {
            if (bowlTransform != null) _restY = bowlTransform.localPosition.y;
        }

        private void Update()
        {
            if (Simulation == null) return;

            float dt = Time.deltaTime;
            // The lift is the bowl's rise above where it started on the board.
            if (bowlTransform != null) BowlLiftMm = (bowlTransform.localPosition.y - _restY) * 1000f;
            Simulation.Step(dt, BowlLiftMm);
            if (!Simulation.IsPaused && !Simulation.BrothCleared && Simulation.BrothTimer > 0f)
            {
                // The fleet is kept at four ships on the rim, each entering at a random angle.
                int alive = 0;
                foreach (var ship in Simulation.Fleet) if (ship.IsAlive) alive++;
                if (alive < 4) Simulation.Fleet.Add(new Ship(_nextShip++, Random.Range(0f, 360f)));
                Strike(leftPalmTransform, 0, dt);
                Strike(rightPalmTransform, 1, dt);
            }

            // Update visual tentacle triggers based on armed states
            if (tentacleTransform != null)
            {
                // The tentacle object is shown while at least one quadrant is armed, which is the
                // 0.45 s before its slam.
                bool anyArmed = false;
                foreach (var q in Simulation.Quadrants.Values)
                {
                    if (q.Armed)
                    {
                        anyArmed = true;
                        break;
                    }
                }
                tentacleTransform.gameObject.SetActive(anyArmed);
            }
        }

        public bool TriggerDrumStrike(QuadrantId qId, float vn, int finger)
        {
            if (Simulation == null) return false;
            float energy;
            // Time.time is in seconds, matching the 0.09–0.26 parry window, and the energy value
            // is dropped.
            return Simulation.RecordStrike(qId, vn, finger, Time.time, out energy);
        }

        /// <summary>
        /// A palm entering the bowl's sphere with its height, relative to the rim, inside the
        /// belly band strikes the quadrant around it; the palm's approach speed is vn and each
        /// palm is its own finger for the parry window. Angles run from the player's side (−Z)
        /// towards −X.
        /// </summary>
        private void Strike(Transform palm, int finger, float dt)
        {
            if (palm == null || bowlTransform == null || dt <= 0f) return;
            Vector3 d = (palm.position - bowlTransform.position) * 1000f;
            float dist = d.magnitude, rimMm = bowlTransform.lossyScale.x * 500f;
            if (dist <= rimMm && _lastDistMm[finger] > rimMm && DrumClassifier.IsInBellyBand(d.y))
            {
                _prior = DrumClassifier.GetQuadrantWithHysteresis(Mathf.Atan2(-d.x, -d.z) * Mathf.Rad2Deg, _prior);
                TriggerDrumStrike(_prior, (_lastDistMm[finger] - dist) / dt, finger);
            }
            _lastDistMm[finger] = dist;
        }
    }
}
