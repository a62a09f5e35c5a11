/*
 * Models the mech game: a held orange prop acts as a gyro whose spin drives, squeeze sets
 * throttle, and yaw steers a mech over a dome while a twin laser shoots bugs across five waves.
 * DomeRig creates one instance of each model on Awake. Each frame it counts down the laser
 * cooldown, copies the prop's pose, drives the gyro and the mech from the orange and the palms,
 * spawns and closes each wave's bugs and fires the laser on a fingertip tap. MechBody is shared:
 * WaveDirector damages it on bug contact and repairs it on each wave clear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.GyroSphereMech
{
    /// <summary>
    /// DomeRig: creates the mech models and follows the orange prop.
    /// </summary>
    public class DomeRig : MonoBehaviour
    {
        [Header("Transforms")]
        [SerializeField] private Transform orangeTransform;
        [SerializeField] private Transform mechVisualTransform;
        [SerializeField] private Transform leftPalmTransform;
        [SerializeField] private Transform rightPalmTransform;
        [SerializeField] private Transform tapFingerTransform;
        /// <summary>
        /// Bugs close on the mech at this speed, before the mech's own drive.
        /// </summary>
        [SerializeField] private float bugSpeedMmS = 20f;

        public PropOrange Prop { get; private set; }
        public GyroController Gyro { get; private set; }
        public MechBody Mech { get; private set; }
        public BugPool Bugs { get; private set; }
        public LaserSystem Laser { get; private set; }
        public WaveDirector Waves { get; private set; }
        public FeedbackRouter Feedback { get; private set; }
        /// <summary>
        /// Clip name of the last feedback event the router looked up.
        /// </summary>
        public string LastCue { get; private set; }
        public bool IsOver => Waves.IsRunComplete || Mech.IsDestroyed;

        // Bug bearings on the dome, by index in the pool; the roll reference, the yaw since the
        // last grip and the mech's heading at that grip; the tap.
        private readonly List<float> _bugBearings = new List<float>();
        private Quaternion _lastRotation;
        private float _yawDeg;
        private float _gripHeadingDeg;
        private float _tapSec = -1f, _tapPeakMm;
        private int _waveSpawned;

        private void Awake()
        {
            Prop = new PropOrange();
            Gyro = new GyroController();
            Mech = new MechBody();
            Bugs = new BugPool();
            Laser = new LaserSystem();
            Waves = new WaveDirector();
            Feedback = new FeedbackRouter();
        }

        private void Start()
        {
            Waves.OnWaveClear += () => Cue(FeedbackEvent.WaveClear);
            Waves.OnRunWin += () => Cue(FeedbackEvent.Win);
            Waves.OnRunFail += () => Cue(FeedbackEvent.Fail);
            if (orangeTransform == null) return;
            Prop.RadiusMm = orangeTransform.lossyScale.x * 500f;
            _lastRotation = orangeTransform.rotation;
            // The grip width of two palms resting on the orange, 4 mm clear, is the squeeze base.
            Gyro.ClutchRegrip(Prop.RadiusMm * 2f + 4f);
        }

        /// <summary>
        /// Cooldown is stepped before the pose copy. The orange's roll about X spins the gyro for
        /// drive, its yaw about Y since the last grip steers on from the heading there, palms let
        /// go at the yaw limit regrip, and the palms' squeeze inside the grip width sets the
        /// throttle; the mech moves over the dome at drive times throttle. Each wave
        /// spawns two bugs more than its number, 300 mm out round the dome; they close in, and a
        /// fingertip tap on the orange fires a salvo down the heading. A wave with no live bug
        /// left clears, until the fifth wins the run or the armor runs out.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            Laser.StepCooldown(dt);

            if (orangeTransform == null || IsOver || dt <= 0f) return;
            Prop.Position = orangeTransform.position;
            Prop.Rotation = orangeTransform.rotation;

            (orangeTransform.rotation * Quaternion.Inverse(_lastRotation)).ToAngleAxis(out float angle, out Vector3 axis);
            _lastRotation = orangeTransform.rotation;
            float turn = angle > 180f ? angle - 360f : angle;
            float drive = Gyro.ComputeDriveVelocity(turn / dt * axis.x);
            _yawDeg += turn * axis.y;
            Gyro.ApplyYaw(_yawDeg);
            if (leftPalmTransform != null && rightPalmTransform != null)
                Gyro.ComputeThrottle(Vector3.Distance(leftPalmTransform.position, rightPalmTransform.position) * 1000f);
            if (Gyro.NeedsRegripPrompt && Gyro.Throttle <= 0f)
            {
                _gripHeadingDeg += Gyro.HeadingDeg;
                _yawDeg = 0f;
                Gyro.ClutchRegrip(Prop.RadiusMm * 2f + 4f);
                Cue(FeedbackEvent.ClutchRegrip);
            }
            float speed = drive * Gyro.Throttle;
            Mech.HeadingDeg = _gripHeadingDeg + Gyro.HeadingDeg;
            float h = Mech.HeadingDeg * Mathf.Deg2Rad;
            Mech.Move(new Vector3(Mathf.Sin(h), 0f, Mathf.Cos(h)) * speed, dt);

            if (_waveSpawned < Waves.CurrentWave)
            {
                _waveSpawned = Waves.CurrentWave;
                int count = Waves.CurrentWave + 2;
                for (int i = 0; i < count; i++)
                {
                    _bugBearings.Add(i * 360f / count + Waves.CurrentWave * 17f);
                    Bugs.SpawnBug(Bugs.Bugs.Count + 1, 300f, 0f);
                }
            }

            int alive = 0;
            for (int i = 0; i < Bugs.Bugs.Count; i++)
            {
                var bug = Bugs.Bugs[i];
                if (!bug.IsAlive) continue;
                float off = Mathf.DeltaAngle(Mech.HeadingDeg, _bugBearings[i]);
                bug.AngleOffHeadingDeg = Mathf.Abs(off);
                bug.DistanceMm -= (bugSpeedMmS + speed * Mathf.Cos(off * Mathf.Deg2Rad)) * dt;
                if (bug.DistanceMm <= GyroSphereMechConfig.BugContactDistanceMm) Cue(FeedbackEvent.BugContact);
                Waves.ProcessBugContact(bug, Mech);
                if (bug.IsAlive) alive++;
            }

            float tipMm = tapFingerTransform != null ? Prop.RadiusMm - Vector3.Distance(tapFingerTransform.position, Prop.Position) * 1000f : -1f;
            if (tipMm > 0f)
            {
                if (_tapSec < 0f) _tapPeakMm = 0f;
                _tapSec = _tapSec < 0f ? 0f : _tapSec + dt;
                _tapPeakMm = Mathf.Max(_tapPeakMm, tipMm);
            }
            else if (_tapSec >= 0f)
            {
                if (Laser.TryFire(_tapSec, _tapPeakMm, Time.time))
                {
                    Cue(FeedbackEvent.LaserFire);
                    int before = alive;
                    Laser.FireSalvo(Bugs.Bugs, out int bonus);
                    alive = 0;
                    for (int i = 0; i < Bugs.Bugs.Count; i++) if (Bugs.Bugs[i].IsAlive) alive++;
                    if (before > alive) Waves.RegisterKills(before - alive, bonus);
                    if (bonus > 0) Cue(FeedbackEvent.MultiKill);
                }
                _tapSec = -1f;
            }

            if (alive == 0 && !Mech.IsDestroyed) Waves.ClearWave(Mech);
        }

        private void Cue(FeedbackEvent e) => LastCue = Feedback.GetClipName(e);
    }

    /// <summary>
    /// Audio mappings in pure C#, including exact clip names.
    /// </summary>
    public class FeedbackRouter
    {
        /// <summary>
        /// Fifteen events map to clip names; events absent from this table get no clip.
        /// </summary>
        private readonly Dictionary<FeedbackEvent, string> _audioMap = new Dictionary<FeedbackEvent, string>
        {
            { FeedbackEvent.CupValid, "audio_servo_lock" },
            { FeedbackEvent.YawTurn, "audio_gyro_whir" },
            { FeedbackEvent.Drive, "audio_rolling_rumble" },
            { FeedbackEvent.Squeeze, "audio_pneumatic_hiss" },
            { FeedbackEvent.ChinTap, "audio_trigger_click" },
            { FeedbackEvent.LaserFire, "audio_twin_zap" },
            { FeedbackEvent.BugHit, "audio_chitin_crack" },
            { FeedbackEvent.MultiKill, "audio_triple_chime" },
            { FeedbackEvent.BugContact, "audio_armor_crunch" },
            { FeedbackEvent.Armor2, "audio_warning_pulse" },
            { FeedbackEvent.WaveClear, "audio_bronze_fanfare" },
            { FeedbackEvent.ClutchRegrip, "audio_magnetic_recenter" },
            { FeedbackEvent.Rim, "audio_low_scrape" },
            { FeedbackEvent.Win, "audio_five_note_ascent" },
            { FeedbackEvent.Fail, "audio_gyro_collapse" }
        };

        public bool HasMapping(FeedbackEvent evt)
        {
            return _audioMap.ContainsKey(evt);
        }

        public string GetClipName(FeedbackEvent evt)
        {
            // Returns null instead of throwing for an unmapped event, so callers must handle a
            // missing clip.
            return _audioMap.TryGetValue(evt, out var clipName) ? clipName : null;
        }

        public int TotalMappedEvents => _audioMap.Count;
    }

    /// <summary>
    /// PropOrange: registration state, pose and size of the orange prop.
    /// </summary>
    public class PropOrange
    {
        public bool IsRegistered { get; private set; } = true;
        public Vector3 Position { get; set; } = Vector3.zero;
        public Quaternion Rotation { get; set; } = Quaternion.identity;
        public float RadiusMm { get; set; } = GyroSphereMechConfig.BallRadiusMm;
    }

    /// <summary>
    /// GyroController: turns prop spin into drive speed, squeeze into throttle and yaw into heading.
    /// </summary>
    public class GyroController
    {
        public float HeadingDeg { get; set; }
        public float Throttle { get; private set; }
        public bool NeedsRegripPrompt { get; private set; }
        public float D0 { get; set; } = 80f;

        public float ComputeDriveVelocity(float omegaDegS)
        {
            float omegaRadS = omegaDegS * Mathf.Deg2Rad;
            // Gives the surface speed of a 38 mm radius turning at the given rate: 180 deg/s is π
            // rad/s, or about 119.4 mm/s. The ±220 mm/s limit is reached near 331.7 deg/s.
            return Mathf.Clamp(GyroSphereMechConfig.BallRadiusMm * omegaRadS, -GyroSphereMechConfig.MaxDriveSpeedMmS, GyroSphereMechConfig.MaxDriveSpeedMmS);
        }

        public float ComputeThrottle(float currentD)
        {
            float squeezeMm = D0 - currentD;
            // Squeeze is measured against the grip width D0. With D0 at 80, a width of 69 gives 11
            // mm and throttle 0.5. A width of 58 or less gives full throttle, and a width above D0
            // gives zero.
            Throttle = Mathf.Clamp01(squeezeMm / GyroSphereMechConfig.ThrottleMaxSqueezeMm);
            return Throttle;
        }

        // Yaw beyond 150 degrees is held at the limit and asks for a regrip
        public void ApplyYaw(float rawYawDeg)
        {
            // Example: 170 holds the heading at 150 and -200 holds it at -150, and both raise the
            // regrip prompt. Any yaw back inside the limit clears the prompt.
            if (Mathf.Abs(rawYawDeg) > GyroSphereMechConfig.MaxYawAngleDeg)
            {
                HeadingDeg = Mathf.Sign(rawYawDeg) * GyroSphereMechConfig.MaxYawAngleDeg;
                NeedsRegripPrompt = true;
                return;
            }

            HeadingDeg = rawYawDeg;
            NeedsRegripPrompt = false;
        }

        public void ClutchRegrip(float newD0 = 80f)
        {
            // Regrip rebases the squeeze reference and zeroes heading and throttle, so the next
            // ApplyYaw and ComputeThrottle start from the new grip.
            D0 = newD0;
            HeadingDeg = 0f;
            NeedsRegripPrompt = false;
            Throttle = 0f;
        }
    }

    /// <summary>
    /// MechBody: armor and position of the mech on the dome.
    /// </summary>
    public class MechBody
    {
        public float HeadingDeg { get; set; }
        public Vector3 PositionOnDome { get; set; } = Vector3.up;
        /// <summary>
        /// Armor starts at 4, can be repaired up to 6 and never goes below 0.
        /// </summary>
        public int Armor { get; private set; } = 4;

        public bool IsDestroyed => Armor <= 0;

        public void TakeDamage(int dmg = 1)
        {
            Armor = Mathf.Max(0, Armor - dmg);
        }

        public void RepairOnWaveClear()
        {
            Armor = Mathf.Min(GyroSphereMechConfig.MaxArmor, Armor + 1);
        }

        // Moves over the unit dome and keeps the mech above the rim
        public void Move(Vector3 commandedVel, float dt)
        {
            // Velocity is scaled by 1/500 into unit-dome steps: 100 along x for 0.02 s moves
            // 0.004. Renormalizing keeps the position on the unit sphere.
            Vector3 step = commandedVel * dt / GyroSphereMechConfig.DomeRadiusMm;
            Vector3 next = (PositionOnDome + step).normalized;
            if (next.y < 0.15f)
            {
                // Raising y to 0.15 and then renormalizing pushes a position that dipped below the
                // rim back up.
                next.y = 0.15f;
                next = next.normalized;
            }
            PositionOnDome = next;
        }
    }

    public class Bug
    {
        public int Id;
        public float DistanceMm;
        public float AngleOffHeadingDeg;
        public int HP = 1;
        public bool IsAlive = true;
    }

    public class BugPool
    {
        public List<Bug> Bugs { get; } = new List<Bug>();

        public void SpawnBug(int id, float distMm, float angleDeg, int hp = 1)
        {
            Bugs.Add(new Bug
            {
                Id = id,
                DistanceMm = distMm,
                AngleOffHeadingDeg = angleDeg,
                HP = hp,
                IsAlive = true
            });
        }
    }

    /// <summary>
    /// LaserSystem: tap-fired twin laser with cooldown.
    /// </summary>
    public class LaserSystem
    {
        public float CooldownTimer { get; private set; }

        // A valid tap is short and deep enough
        public bool TryFire(float durationSec, float peakPenetrationMm, float now)
        {
            // A tap counts only if it lasts at most 0.16 s and presses at least 3 mm. A rejected
            // tap leaves the cooldown untouched.
            if (durationSec > 0.16f || peakPenetrationMm < 3f)
                return false;

            if (CooldownTimer > 0f)
                return false;

            // After a shot, further taps fail until StepCooldown has counted down 0.28 s.
            CooldownTimer = GyroSphereMechConfig.LaserCooldownSec;
            return true;
        }

        public void StepCooldown(float dt)
        {
            if (CooldownTimer > 0f)
            {
                CooldownTimer = Mathf.Max(0f, CooldownTimer - dt);
            }
        }

        // Returns the number of bugs hit; three or more kills give a bonus
        public int FireSalvo(List<Bug> bugs, out int multiKillBonus)
        {
            int hits = 0;
            int kills = 0;
            multiKillBonus = 0;

            for (int i = 0; i < bugs.Count; i++)
            {
                Bug bug = bugs[i];
                // Bugs qualify within 170 mm and within 3.9 degrees either side of the heading.
                // Each live bug that qualifies loses one HP per salvo.
                if (bug.IsAlive && bug.DistanceMm <= GyroSphereMechConfig.MaxLaserRangeMm && Mathf.Abs(bug.AngleOffHeadingDeg) <= GyroSphereMechConfig.LaserCorridorHalfAngleDeg)
                {
                    hits++;
                    bug.HP--;
                    if (bug.HP <= 0)
                    {
                        bug.IsAlive = false;
                        kills++;
                    }
                }
            }

            // Example: three 1-HP bugs in range give 3 hits, 3 kills and a 150 bonus. A 2-HP bug
            // counts as a hit but not a kill.
            if (kills >= 3)
            {
                multiKillBonus = 150;
            }

            return hits;
        }
    }

    /// <summary>
    /// WaveDirector: bug contacts, wave clears and the end of the run.
    /// </summary>
    public class WaveDirector
    {
        public int CurrentWave { get; private set; } = 1;
        public int BugsKilled { get; private set; }
        public int Score { get; private set; }
        public bool IsRunComplete { get; private set; }

        public event Action OnWaveClear;
        public event Action OnRunWin;
        public event Action OnRunFail;

        public void ProcessBugContact(Bug bug, MechBody mech)
        {
            // A live bug within 36 mm is removed and costs one armor; dead bugs never deal damage.
            if (bug.DistanceMm <= GyroSphereMechConfig.BugContactDistanceMm && bug.IsAlive)
            {
                bug.IsAlive = false;
                mech.TakeDamage(1);
                if (mech.IsDestroyed)
                {
                    // Fires whenever a contact leaves armor at zero.
                    OnRunFail?.Invoke();
                }
            }
        }

        /// <summary>
        /// Bugs a salvo killed: each is worth 100, plus the salvo's multi-kill bonus.
        /// </summary>
        public void RegisterKills(int kills, int multiKillBonus)
        {
            BugsKilled += kills;
            Score += kills * 100 + multiKillBonus;
        }

        public void ClearWave(MechBody mech)
        {
            mech.RepairOnWaveClear();
            // Repair happens before the wave counter advances. Clearing wave 5 marks the run
            // complete and raises only OnRunWin, not OnWaveClear.
            CurrentWave++;
            if (CurrentWave > 5)
            {
                IsRunComplete = true;
                OnRunWin?.Invoke();
                return;
            }
            OnWaveClear?.Invoke();
        }
    }
}
