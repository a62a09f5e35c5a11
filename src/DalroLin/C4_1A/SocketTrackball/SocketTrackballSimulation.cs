/*
 * Models the trackball-sphere steering game as plain classes plus one MonoBehaviour.
 * RollController turns thumb speed and contact direction into bank and pitch rates. ShipController
 * integrates those rates, scaled by a grip damping factor such as GripIntegrity yields, into
 * clamped attitude. PropTracker fits the sphere's centre from rim points and integrates
 * slew-limited angular velocity into orientation through SphereKinematics. The remaining classes
 * hold wave speed, hit tests, chained scoring and session state. SocketTrackballRig feeds them from
 * the fingertips on the marble each frame and shows the ship attitude on its anchor.
 */
using UnityEngine;

namespace DalroLin.C4_1A.SocketTrackball
{
    /// <summary>
    /// Raw contact provider for thumb, index, and middle fingertips.
    /// </summary>
    public class HandContacts
    {
        /// <summary>
        /// Each fingertip keeps its own record. The Update methods mark it valid and add dt to its
        /// age, and only ClearInvalid ever clears validity.
        /// </summary>
        private ContactRecord _thumbTip;
        private ContactRecord _indexTip;
        private ContactRecord _middleTip;

        public ContactRecord ThumbTip => _thumbTip;
        public ContactRecord IndexTip => _indexTip;
        public ContactRecord MiddleTip => _middleTip;

        public void UpdateThumb(Vector3 pos, Vector3 norm, Vector3 vel, float dt)
        {
            _thumbTip.position = pos;
            // The normal is stored normalized, so callers may pass an unnormalized vector; a zero
            // vector stays zero.
            _thumbTip.normal = norm.normalized;
            _thumbTip.velocity = vel;
            _thumbTip.age += dt;
            _thumbTip.isValid = true;
        }

        public void UpdateIndex(Vector3 pos, Vector3 norm, Vector3 vel, float dt)
        {
            _indexTip.position = pos;
            _indexTip.normal = norm.normalized;
            _indexTip.velocity = vel;
            _indexTip.age += dt;
            _indexTip.isValid = true;
        }

        public void UpdateMiddle(Vector3 pos, Vector3 norm, Vector3 vel, float dt)
        {
            _middleTip.position = pos;
            _middleTip.normal = norm.normalized;
            _middleTip.velocity = vel;
            _middleTip.age += dt;
            _middleTip.isValid = true;
        }

        /// <summary>
        /// Marks any tip whose accumulated age exceeds maxAge invalid. Age is summed across
        /// updates, so with dt 0.016 a tip goes invalid after its seventh update (0.112 &gt; 0.1).
        /// </summary>
        public void ClearInvalid(float maxAge = 0.1f)
        {
            if (_thumbTip.age > maxAge) _thumbTip.isValid = false;
            if (_indexTip.age > maxAge) _indexTip.isValid = false;
            if (_middleTip.age > maxAge) _middleTip.isValid = false;
        }
    }

    /// <summary>
    /// Tracks the rigid-body pose of the physical trackball sphere.
    /// </summary>
    public class PropTracker
    {
        public Vector3 Center { get; private set; } = Vector3.zero;
        /// <summary>
        /// Radius starts at the nominal 8.0, the same value RollController uses, until Fit measures
        /// it.
        /// </summary>
        public float Radius { get; private set; } = SocketTrackballConfig.MarbleRadiusMm;
        public Quaternion Orientation { get; private set; } = Quaternion.identity;
        public Vector3 Velocity { get; private set; } = Vector3.zero;
        public bool IsTracked { get; private set; } = true;
        public Vector3 LastOmegaRad { get; private set; } = Vector3.zero;

        public float CenterRmsErrMm { get; private set; }
        public float MaxFrameErrMm { get; private set; }

        /// <summary>
        /// Seconds of accumulated tracking loss; only Fit and Reacquire reset it.
        /// </summary>
        private float _lossTimer = 0f;

        /// <summary>
        /// Needs at least 12 rim points; with fewer it returns without changing any state. Center
        /// is the plain centroid and Radius the mean distance to it, which assumes the points are
        /// spread evenly around the sphere.
        /// </summary>
        public void Fit(Vector3[] rimPoints)
        {
            if (rimPoints == null || rimPoints.Length < 12) return;

            Vector3 sum = Vector3.zero;
            foreach (var p in rimPoints) sum += p;
            Center = sum / rimPoints.Length;

            float sumR = 0f;
            float sumErrSq = 0f;
            float maxErr = 0f;
            foreach (var p in rimPoints)
            {
                float r = Vector3.Distance(p, Center);
                sumR += r;
                // Error is measured against the fixed 8.0, not the fitted Radius: points all 8.1
                // from the centre give an RMS and a max error of 0.1.
                float err = Mathf.Abs(r - SocketTrackballConfig.MarbleRadiusMm);
                sumErrSq += err * err;
                if (err > maxErr) maxErr = err;
            }
            Radius = sumR / rimPoints.Length;

            CenterRmsErrMm = Mathf.Sqrt(sumErrSq / rimPoints.Length);
            MaxFrameErrMm = maxErr;
            IsTracked = true;
            _lossTimer = 0f;
            // A fresh fit clears the stored angular velocity, so the next IntegrateOmega slews up
            // from rest.
            LastOmegaRad = Vector3.zero;
        }

        public void UpdatePose(Quaternion omegaDelta, float dt)
        {
            if (!IsTracked) return;
            // The delta is multiplied on the left, so it is applied in world space on top of the
            // current orientation, then renormalized against floating-point drift.
            Orientation = (omegaDelta * Orientation).normalized;
        }

        public void IntegrateOmega(Vector3 omegaRadPerSec, float dt)
        {
            if (!IsTracked) return;
            // The demand is slew-limited against last frame's limited value. Storing the limited
            // value means a sudden demand ramps in over several frames.
            Vector3 limitedOmega = SphereKinematics.AlphaSlew(omegaRadPerSec, LastOmegaRad, dt);
            LastOmegaRad = limitedOmega;
            Orientation = SphereKinematics.Integrate(Orientation, limitedOmega, dt);
        }

        public void NotifyTrackingLoss(float dt)
        {
            _lossTimer += dt;
            // Tracking is dropped only after more than 1.5 s of accumulated loss; until then, pose
            // updates continue.
            if (_lossTimer > 1.5f)
            {
                IsTracked = false;
            }
        }

        /// <summary>
        /// Sets IsTracked and clears the loss timer even when Fit rejects the points, in which case
        /// centre and radius keep their previous values.
        /// </summary>
        public void Reacquire(Vector3[] rimPoints)
        {
            Fit(rimPoints);
            _lossTimer = 0f;
            IsTracked = true;
        }
    }

    /// <summary>
    /// Spherical kinematics computation and constraints.
    /// </summary>
    public class SphereKinematics
    {
        /// <summary>
        /// For a surface point with outward normal n moving at surface velocity v, ω = n × v / r.
        /// Example: n = up, v = 16 along +X, r = 8 gives ω = 2 about −Z. A non-positive radius
        /// returns zero.
        /// </summary>
        public static Vector3 ComputeAngularVelocity(Vector3 normal, Vector3 tangentVelocity, float radiusMm)
        {
            if (radiusMm <= 0.0f) return Vector3.zero;
            return Vector3.Cross(normal, tangentVelocity) / radiusMm;
        }

        /// <summary>
        /// Applies two limits in turn: the magnitude is capped at 540 deg/s, then the change from
        /// prevOmegaRad is capped at 7200 deg/s² times dt. With dt 0.01, the change is at most
        /// about 1.257 rad/s.
        /// </summary>
        public static Vector3 ClampOmega(Vector3 omegaRad, Vector3 prevOmegaRad, float dt)
        {
            float maxOmegaRadS = 9.424778f; // 540 deg/s
            Vector3 clampedOmega = omegaRad;
            if (clampedOmega.magnitude > maxOmegaRadS)
            {
                clampedOmega = clampedOmega.normalized * maxOmegaRadS;
            }

            // Below 1e-5 s the acceleration step is skipped, avoiding a division by a near-zero
            // dt.
            if (dt > 1e-5f)
            {
                float maxAlphaRadS2 = 125.663704f; // 7200 deg/s^2
                Vector3 accel = (clampedOmega - prevOmegaRad) / dt;
                if (accel.magnitude > maxAlphaRadS2)
                {
                    clampedOmega = prevOmegaRad + accel.normalized * (maxAlphaRadS2 * dt);
                }
            }
            return clampedOmega;
        }

        /// <summary>
        /// Rotates by |ω|·dt about ω's direction, in world space. Angles under 1e-6 degrees return
        /// the input unchanged, which also guards the division by a zero magnitude.
        /// </summary>
        public static Quaternion Integrate(Quaternion current, Vector3 omegaRad, float dt)
        {
            float angleDeg = omegaRad.magnitude * Mathf.Rad2Deg * dt;
            if (angleDeg < 1e-6f) return current;
            Vector3 axis = omegaRad / omegaRad.magnitude;
            return (Quaternion.AngleAxis(angleDeg, axis) * current).normalized;
        }

        /// <summary>
        /// Caps the per-frame change like ClampOmega, but without the magnitude cap and without
        /// dividing by dt, so dt 0 returns prevRad. Example: prev 0, demand 5 rad/s about X, dt
        /// 0.02 gives 2.513 rad/s about X.
        /// </summary>
        public static Vector3 AlphaSlew(Vector3 demandRad, Vector3 prevRad, float dt)
        {
            const float maxAlphaRadS2 = SocketTrackballConfig.AlphaMaxDegPerSecSq * Mathf.Deg2Rad; // 125.663704f
            Vector3 delta = demandRad - prevRad;
            float maxDelta = maxAlphaRadS2 * dt;
            if (delta.magnitude <= maxDelta) return demandRad;
            return prevRad + delta.normalized * maxDelta;
        }
    }

    /// <summary>
    /// Manual Grip State Integrity Limiter.
    /// </summary>
    public class GripIntegrity
    {
        public float CurrentG { get; private set; } = 1.0f;

        public float Update(bool okPos, bool okNorm, bool okCont, float dt)
        {
            // The target is 1 only when all three checks pass, otherwise 0.2. CurrentG moves
            // toward it at 1/0.12 per second, so a full 0.8 swing takes 0.096 s.
            float target = (okPos && okNorm && okCont) ? 1.0f : SocketTrackballConfig.GripDampFactor;
            float rampSpeed = 1.0f / 0.12f;
            CurrentG = Mathf.MoveTowards(CurrentG, target, rampSpeed * dt);
            return CurrentG;
        }
    }

    /// <summary>
    /// Contact-gated thumb roll steering with velocity deadzone.
    /// </summary>
    public class RollController
    {
        public bool SteeringActive { get; private set; } = false;

        /// <summary>
        /// Binary gate: returns 1 when the contact normal lies within 70 degrees of the crown axis
        /// (cosine at least about 0.342), else 0. A zero normal gives a dot of 0 and closes the
        /// gate.
        /// </summary>
        public float ContactGateGain(Vector3 contactNormal, Vector3 crownAxis)
        {
            float cosAngle = Vector3.Dot(contactNormal.normalized, crownAxis.normalized);
            float maxBlockAngleRad = SocketTrackballConfig.CrownGateDeg * Mathf.Deg2Rad;
            if (cosAngle < Mathf.Cos(maxBlockAngleRad)) return 0.0f;
            return 1.0f;
        }

        public float ComputeOutput(Vector3 contactNormal, Vector3 thumbVelocity, Vector3 crownAxis,
                                   out float bankRate, out float pitchRate)
        {
            bankRate = 0.0f;
            pitchRate = 0.0f;

            float gain = ContactGateGain(contactNormal, crownAxis);
            if (gain <= 0.0f)
            {
                SteeringActive = false;
                return 0.0f;
            }

            float speed = thumbVelocity.magnitude;
            float thresholdUpper = SocketTrackballConfig.DeadZoneRollMmPerSec;
            float thresholdLower = SocketTrackballConfig.DeadZoneReleaseMmPerSec;

            // Hysteresis: steering starts only above 20 but, once active, continues down to 14, so
            // a speed hovering near one threshold does not flicker on and off.
            float threshold = SteeringActive ? thresholdLower : thresholdUpper;

            if (speed < threshold)
            {
                SteeringActive = false;
                return 0.0f;
            }

            SteeringActive = true;

            // Maps speed from the active threshold up to 220 onto 0..1. Example: starting at speed
            // 120 gives (120 − 20) / 200 = 0.5, so bank rate 60 and pitch rate 45 in magnitude.
            float normalizedSpeed = Mathf.Clamp((speed - threshold) / (SocketTrackballConfig.VelocitySatMmPerSec - threshold), 0.0f, 1.0f);

            // Only the signs of ω's Y and X components are used below, so the fixed 8.0 radius
            // does not change the result.
            Vector3 omegaThumb = SphereKinematics.ComputeAngularVelocity(contactNormal, thumbVelocity, SocketTrackballConfig.MarbleRadiusMm);

            // Mathf.Sign returns 1 for zero, so an ω with no Y component still yields a negative
            // bank rate.
            bankRate = -SocketTrackballConfig.KBankDegPerSec * normalizedSpeed * Mathf.Sign(Vector3.Dot(omegaThumb, Vector3.up));
            pitchRate = SocketTrackballConfig.KPitchDegPerSec * normalizedSpeed * Mathf.Sign(Vector3.Dot(omegaThumb, Vector3.right));

            return normalizedSpeed;
        }
    }

    /// <summary>
    /// Ship flight response controller.
    /// </summary>
    public class ShipController
    {
        public Vector3 PositionOffset { get; private set; } = Vector3.zero;
        public float Bank { get; private set; } = 0f;
        public float Pitch { get; private set; } = 0f;

        public void UpdateRates(float bankRate, float pitchRate, float gripDamp, float dt)
        {
            // Integrates the rates, in degrees per second, scaled by gripDamp, then clamps bank to
            // ±55 and pitch to ±35. Example: bankRate −60, gripDamp 0.2, dt 1 moves bank by −12.
            Bank = Mathf.Clamp(Bank + (bankRate * gripDamp * dt), -SocketTrackballConfig.BankMaxDeg, SocketTrackballConfig.BankMaxDeg);
            Pitch = Mathf.Clamp(Pitch + (pitchRate * gripDamp * dt), -SocketTrackballConfig.PitchMaxDeg, SocketTrackballConfig.PitchMaxDeg);
        }
    }

    /// <summary>
    /// Asteroid wave speed and near-miss checks.
    /// </summary>
    public class AsteroidField
    {
        public int Wave { get; set; } = 1;
        public float AsteroidSpeed { get; private set; } = 350f;

        public void InitWave(int wave)
        {
            Wave = wave;
            // Speed grows by 50 per wave from 350: wave 3 gives 450, and a wave of 0 or below
            // gives less than 350.
            AsteroidSpeed = 350f + (50f * (wave - 1));
        }

        public bool CheckNearMiss(Vector3 shipPos, Vector3 asteroidPos)
        {
            float dist = Vector3.Distance(shipPos, asteroidPos);
            // A near miss is a band: farther than 12 but within 30. At 12 or closer, the check
            // returns false.
            return dist <= SocketTrackballConfig.NearMissDistanceMm && dist > 12f;
        }
    }

    /// <summary>
    /// Performs sphere-capsule collision and gate pass checks.
    /// </summary>
    public class CollisionWorld
    {
        /// <summary>
        /// Projects the sphere centre onto the segment capStart→capEnd, clamping t to [0,1] to stay
        /// on the segment, and compares the distance with the summed radii. A zero-length capsule
        /// acts as a sphere at capStart.
        /// </summary>
        public bool CheckSphereCapsule(Vector3 sphereCenter, float sphereRadius, Vector3 capStart, Vector3 capEnd, float capRadius)
        {
            Vector3 ab = capEnd - capStart;
            float lenSq = ab.sqrMagnitude;
            float t = lenSq > 0f ? Mathf.Clamp01(Vector3.Dot(sphereCenter - capStart, ab) / lenSq) : 0f;
            Vector3 closest = capStart + t * ab;
            float dist = Vector3.Distance(sphereCenter, closest);
            return dist <= (sphereRadius + capRadius);
        }

        public bool CheckGatePass(Vector3 objectPos, Vector3 gateCenter, float gateRadius)
        {
            // Inclusive distance test that treats the gate as a sphere, with no facing direction.
            return Vector3.Distance(objectPos, gateCenter) <= gateRadius;
        }
    }

    /// <summary>
    /// Asteroid wave state and timer.
    /// </summary>
    public class WaveDirector
    {
        public int CurrentWave { get; private set; } = 1;
        public FSMState CurrentState { get; private set; }
        public float Timer { get; private set; }

        /// <summary>
        /// Replaces the state and sets Timer to resetTimer. Tick only adds dt, so Timer reads time
        /// since the last AdvanceState plus that start value.
        /// </summary>
        public void AdvanceState(FSMState nextState, float resetTimer = 0f)
        {
            CurrentState = nextState;
            Timer = resetTimer;
        }

        public void Tick(float dt)
        {
            Timer += dt;
        }
    }

    public class ScoreService
    {
        public int Score { get; private set; }
        public int ChainMultiplier { get; private set; } = 1;

        public void AddScore(int amount)
        {
            // Points are scaled by the current chain: 100 at chain 3 adds 300.
            Score += amount * ChainMultiplier;
        }

        public void IncrementChain()
        {
            // The chain is capped at 4; ResetChain returns it to 1.
            if (ChainMultiplier < 4) ChainMultiplier++;
        }

        public void ResetChain()
        {
            ChainMultiplier = 1;
        }
    }

    public class AudioDirector
    {
        public string LastPlayedCue { get; private set; } = string.Empty;

        public void PlayCue(string cueName)
        {
            // Only records the cue name; nothing here plays a sound.
            LastPlayedCue = cueName;
        }
    }

    /// <summary>
    /// Session state finite state machine.
    /// </summary>
    public class SessionFSM
    {
        public FSMState State { get; private set; }
        public WaveDirector WaveDir { get; } = new WaveDirector();

        public void Transition(FSMState newState)
        {
            // Sets the session state without checks; WaveDir keeps its own state, which Transition
            // does not touch.
            State = newState;
        }
    }

    /// <summary>
    /// MonoBehaviour feeding the fingertip contacts on the marble into the tracker, the roll
    /// steering and the ship, and running the session: registration, then one 12 s asteroid wave.
    /// </summary>
    public class SocketTrackballRig : MonoBehaviour
    {
        [SerializeField] private Transform marbleTransform;
        [SerializeField] private Transform shipTransform;
        [SerializeField] private Transform thumbTipTransform;
        [SerializeField] private Transform indexTipTransform;
        [SerializeField] private Transform[] fingerTipTransforms;

        private PropTracker _propTracker;
        private ShipController _shipController;
        private readonly HandContacts _contacts = new HandContacts();
        private readonly RollController _roll = new RollController();
        private readonly GripIntegrity _grip = new GripIntegrity();
        private readonly AsteroidField _field = new AsteroidField();
        private readonly CollisionWorld _collision = new CollisionWorld();
        public readonly SessionFSM Session = new SessionFSM();
        public readonly ScoreService Score = new ScoreService();
        private readonly Vector3[] _rim = new Vector3[12];
        private readonly Vector3[] _tipPrev = new Vector3[3];
        private int _rimCount;
        private float _asteroidZ;
        private Vector3 _asteroidLane;

        public PropTracker Tracker => _propTracker;
        public ShipController Ship => _shipController;

        private void Awake()
        {
            // Each rig owns fresh tracker and ship instances, starting at zero centre, identity
            // orientation and zero attitude.
            _propTracker = new PropTracker();
            _shipController = new ShipController();
        }

        private void Start()
        {
            Session.Transition(FSMState.Register);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f || marbleTransform == null) return;
            bool thumbWasValid = _contacts.ThumbTip.isValid;
            // A tip counts as a contact while it is within a marble radius of the sphere's
            // surface; contacts are in mm about the marble's centre.
            _contacts.ClearInvalid();
            Touch(thumbTipTransform, 0, dt);
            Touch(indexTipTransform, 1, dt);
            if (fingerTipTransforms != null && fingerTipTransforms.Length > 1) Touch(fingerTipTransforms[1], 2, dt);
            ContactRecord thumb = _contacts.ThumbTip;

            if (Session.State == FSMState.Register)
            {
                // Twelve thumb contacts register the marble: each new contact adds the point where
                // the thumb touches, in mm from the board.
                if (thumb.isValid && !thumbWasValid) _rim[_rimCount++] = (thumbTipTransform.position - marbleTransform.parent.position) * 1000f;
                if (_rimCount == _rim.Length)
                {
                    _propTracker.Fit(_rim);
                    _field.InitWave(1);
                    Session.WaveDir.AdvanceState(FSMState.Steer);
                    Session.Transition(FSMState.Steer);
                    Launch();
                }
            }
            else if (Session.State == FSMState.Steer)
            {
                Vector3 n = thumb.isValid ? thumb.normal : Vector3.zero;
                float g = _grip.Update(thumb.isValid, _roll.ContactGateGain(n, Vector3.up) > 0f,
                    _contacts.IndexTip.isValid || _contacts.MiddleTip.isValid, dt);
                _roll.ComputeOutput(n, thumb.velocity, Vector3.up, out float bankRate, out float pitchRate);
                _shipController.UpdateRates(bankRate, pitchRate, g, dt);
                _propTracker.IntegrateOmega(SphereKinematics.ComputeAngularVelocity(n, thumb.velocity, _propTracker.Radius), dt);

                // The asteroid is aimed at the ship's attitude when it is launched and flies the
                // field's depth at the wave's speed; bank and pitch place the ship in that plane.
                _asteroidZ -= _field.AsteroidSpeed * dt;
                if (_asteroidZ <= 0f)
                {
                    Vector3 ship = new Vector3(_shipController.Bank, _shipController.Pitch, 0f);
                    if (_collision.CheckSphereCapsule(ship, SocketTrackballConfig.MarbleRadiusMm, _asteroidLane, _asteroidLane, SocketTrackballConfig.MarbleRadiusMm))
                    {
                        Score.ResetChain();
                        Session.Transition(FSMState.GameOver);
                    }
                    else if (_field.CheckNearMiss(ship, _asteroidLane))
                    {
                        Score.AddScore(100);
                        Score.IncrementChain();
                    }
                    Launch();
                }
                Session.WaveDir.Tick(dt);
                if (Session.State == FSMState.Steer && Session.WaveDir.Timer >= 12f) Session.Transition(FSMState.Victory);
            }

            if (shipTransform != null)
            {
                shipTransform.localRotation = Quaternion.Euler(
                    _shipController.Pitch,
                    0f,
                    _shipController.Bank
                );
            }
        }

        private void Launch()
        {
            _asteroidZ = SocketTrackballConfig.FieldDepthMm;
            _asteroidLane = new Vector3(_shipController.Bank, _shipController.Pitch, 0f);
        }

        private void Touch(Transform tip, int index, float dt)
        {
            if (tip == null) return;
            Vector3 p = (tip.position - marbleTransform.position) * 1000f;
            Vector3 v = (p - _tipPrev[index]) / dt;
            _tipPrev[index] = p;
            if (p.magnitude - marbleTransform.lossyScale.x * 500f > SocketTrackballConfig.MarbleRadiusMm) return;
            if (index == 0) _contacts.UpdateThumb(p, p, v, dt);
            else if (index == 1) _contacts.UpdateIndex(p, p, v, dt);
            else _contacts.UpdateMiddle(p, p, v, dt);
        }
    }
}
