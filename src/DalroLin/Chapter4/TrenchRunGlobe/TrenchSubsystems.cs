/*
 * Follows a read head over a spherical prop. Rotation deltas become progress along a trench plus a
 * speed, jumps add progress directly, and losing contact bleeds the speed away. Towers telegraph
 * when the player is just short of them, and each bolt is locked to a track position; a bolt hits
 * only when the player is near that position and close to the trench centre. At the armed exhaust
 * port, speed and centring decide between a dive and an overshoot. Each feedback event maps to an
 * audio clip name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.TrenchRunGlobe
{
    public class TrenchMap
    {
        public float LapLengthMm => TrenchRunGlobeConfig.LapLengthMm;
        public float ExhaustPortLocationMm => TrenchRunGlobeConfig.TwoLapsLengthMm;
        /// <summary>
        /// The port arms 0.05 mm before its location and stays armed for all progress beyond it.
        /// </summary>
        public bool IsPortArmed(float progressMm)
        {
            return progressMm >= (ExhaustPortLocationMm - 0.05f);
        }
    }

    public class ReadHeadModel
    {
        public float UProgressMm { get; set; } = 0f;
        public float VCrossTrackMm { get; set; } = 0f;
        public float AirspeedMmS { get; set; } = 0f;
        public bool IsInContact { get; set; } = true;
        public float PenetrationD { get; set; } = 0f;

        private float _uPrev;
        private bool _hasUPrev;

        /// <summary>
        /// Progress is the rotation angle times a 33.5 mm radius, the same as the prop's default
        /// RadiusMm. Speed is that step over dt, with dt floored at 0.0001 s, so 0.05 rad in 1/60 s
        /// gives 1.675 mm at about 100.5 mm/s. A penetration of 4 or more keeps the progress but
        /// cuts speed to 35%. Backward rotation gives negative progress and speed.
        /// </summary>
        public void ProcessRotation(float deltaAngleRad, float dt)
        {
            if (!IsInContact) return;

            float surfaceDelta = deltaAngleRad * TrenchRunGlobeConfig.BallRadiusMm;
            
            UProgressMm += surfaceDelta;

            AirspeedMmS = surfaceDelta / Mathf.Max(0.0001f, dt);

            if (PenetrationD >= 4.0f) AirspeedMmS *= 0.35f;
        }

        /// <summary>
        /// A jump beyond maxJump adds no progress and zeroes speed. A shorter jump adds its full
        /// distance and leaves speed unchanged.
        /// </summary>
        public void ProcessJump(float jumpDistanceMm)
        {
            const float maxJump = 73.67045f;
            if (jumpDistanceMm > maxJump)
            {
                AirspeedMmS = 0f;
                return;
            }
            UProgressMm += jumpDistanceMm;
        }

        /// <summary>
        /// Off contact, speed decays exponentially at rate 28 per second, to about 6% after 0.1 s.
        /// A negative speed is raised to zero.
        /// </summary>
        public void UpdateLift(float dt)
        {
            if (!IsInContact)
            {
                AirspeedMmS = Mathf.Max(0f, AirspeedMmS * Mathf.Exp(-28.0f * dt));
            }
        }
    }

    public class PropTennis
    {
        public Vector3 Position { get; set; } = Vector3.zero;
        public Quaternion Rotation { get; set; } = Quaternion.identity;
        public float RadiusMm { get; set; } = TrenchRunGlobeConfig.BallRadiusMm;
        public bool IsRegistered { get; private set; } = true;
        public bool IsCovered { get; set; } = false;

        /// <summary>
        /// The delta is multiplied in before the current rotation, so it turns the ball about the
        /// axes Rotation is expressed in. Normalising keeps rounding drift from building up.
        /// </summary>
        public void Rotate(Quaternion deltaRot)
        {
            Rotation = (deltaRot * Rotation).normalized;
        }
    }

    public class Tower
    {
        public int Id;
        public float ULocationMm;
        public bool IsTelegraphing = false;
        public float TelegraphTimer = 0f;
        public bool IsArmed = true;
    }

    public class Bolt
    {
        public float ULockMm;
        public bool IsResolved = false;
    }

    public class TowerArray
    {
        public List<Tower> Towers { get; } = new List<Tower>();
        public List<Bolt> ActiveBolts { get; } = new List<Bolt>();

        /// <summary>
        /// Six towers at 35 mm spacing starting from 30 mm (30, 65, 100, 135, 170, 205), with ids 1
        /// to 6. Calling again replaces the list.
        /// </summary>
        public void InitializeTowers()
        {
            Towers.Clear();
            for (int i = 0; i < 6; i++)
            {
                Towers.Add(new Tower { Id = i + 1, ULocationMm = 30f + i * 35f });
            }
        }

        /// <summary>
        /// Only a tower 10 to 38 mm ahead (inclusive) telegraphs. At 20 mm, tower 1 (gap 10)
        /// telegraphs and tower 2 (gap 45) does not, and a tower level with or behind the player
        /// never does.
        /// </summary>
        public bool CheckTelegraph(Tower t, float playerU)
        {
            float gap = t.ULocationMm - playerU;
            return gap >= 10f && gap <= 38f;
        }

        public void FireBolt(float uLock)
        {
            ActiveBolts.Add(new Bolt { ULockMm = uLock, IsResolved = false });
        }
    }

    public class BoltSystem
    {
        public static bool CheckHit(Bolt bolt, float playerU, float crossTrackV)
        {
            // A hit needs the player strictly within 5 mm of the lock point along the track and
            // within 3.2 mm (inclusive) of the centre line.
            if (Mathf.Abs(playerU - bolt.ULockMm) >= 5.0f) return false;
            return Mathf.Abs(crossTrackV) <= TrenchRunGlobeConfig.MaxHitCrossTrackMm;
        }
    }

    public class PortJudge
    {
        /// <summary>
        /// Above 170 mm/s always overshoots. Between 40 and 170 it dives only if centred within 1.9
        /// mm, so 100 mm/s at 1.5 mm dives, while 100 at 2.5 or 30 at 0 overshoots. An unarmed port
        /// returns None.
        /// </summary>
        public PortResult EvaluatePortPass(float airspeedMmS, float crossTrackV, bool isArmed)
        {
            if (!isArmed) return PortResult.None;
            if (airspeedMmS > TrenchRunGlobeConfig.MaxDiveSpeedMmS) return PortResult.Overshoot;
            if (airspeedMmS >= TrenchRunGlobeConfig.MinDiveSpeedMmS && Mathf.Abs(crossTrackV) <= TrenchRunGlobeConfig.MaxDiveCrossTrackMm) return PortResult.Dive;
            return PortResult.Overshoot;
        }
    }

    public class FeedbackRouter
    {
        private readonly Dictionary<FeedbackEvent, string> _audioMap;

        public FeedbackRouter()
        {
            _audioMap = new Dictionary<FeedbackEvent, string>
            {
                { FeedbackEvent.ReadHeadContact, "audio_felt_press" },
                { FeedbackEvent.SpinUp, "audio_turbine_whine" },
                { FeedbackEvent.ForwardScroll, "audio_rail_clack" },
                { FeedbackEvent.Steer, "audio_airy_whoosh" },
                { FeedbackEvent.TowerCharge, "audio_two_tone" },
                { FeedbackEvent.BoltFire, "audio_sharp_zap" },
                { FeedbackEvent.BoltHit, "audio_shield_crack" },
                { FeedbackEvent.NearMiss, "audio_close_whoosh" },
                { FeedbackEvent.WallScrape, "audio_metal_grind" },
                { FeedbackEvent.OffTrench, "audio_control_wobble" },
                { FeedbackEvent.PortArmed, "audio_arming_thunk" },
                { FeedbackEvent.PortAligned, "audio_lock_tone" },
                { FeedbackEvent.Dive, "audio_torpedo_launch" },
                { FeedbackEvent.Overshoot, "audio_miss_tone" },
                { FeedbackEvent.SectorClear, "audio_bronze_fanfare" }
            };
        }

        public bool HasMapping(FeedbackEvent evt) => _audioMap.ContainsKey(evt);
        /// <summary>
        /// An unmapped event gives null instead of throwing.
        /// </summary>
        public string GetClipName(FeedbackEvent evt) => _audioMap.TryGetValue(evt, out string clip) ? clip : null;
        public int TotalMappedEvents => _audioMap.Count;
    }
}
