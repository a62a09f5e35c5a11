/*
 * Simulates an orb hovering over a tracked nozzle. The rig owns one instance of every subsystem.
 * Each frame while the session is Playing, it samples the nozzle into NozzleFrame, registers the
 * ball once, reads the pinch on the orb, steps OrbBody and copies the orb's pose onto the rig's own
 * orb above the nozzle. A held pinch hovers the orb at the fingertip's height, a release drops it.
 * Passing the air column's ring scores by the closest approach and advances the wave, and each
 * landing on the nozzle costs pressure; the session ends on a pass in the last wave or at zero
 * pressure.
 * OrbBody hovers through its own HeightController, falls under gravity when flagged, and rotates
 * by a filtered SpinFusion rate.
 */
using System;
using UnityEngine;

namespace DalroLin.Chapter4.BernoulliLevitator
{
    public static class BernoulliLevitatorConfig
    {
        /// <summary>
        /// The same radius is given in two units: 20 mm here and 0.02 m in BallRadiusMeters.
        /// </summary>
        public const float BallRadiusMm = 20f;
        public const float BallRadiusMinMm = 19.75f;
        public const float BallRadiusMaxMm = 20.25f;
        public const float BallRadiusMeters = 0.02f; // Standard meters object
        
        /// <summary>
        /// PinchTracker uses its own metre literals, 0.0261 and 0.0319, and does not read these.
        /// </summary>
        public const float MinPinchDistanceMm = 26f;
        public const float MaxPinchDistanceMm = 32f;
        
        public const float MaxVelocity = 1.2f; // Meters per second
        public const float MaxOrbVelocity = 1.2f; // m/s
        public const float MaxOrbAcceleration = 12.0f; // m/s^2
        public const float SlipClampDegS = 720f;
        public const float MaxSlipSpeed = 720f;
        
        /// <summary>
        /// HeightController reads ServoZeta but uses a literal 18 rad/s in place of ServoWn.
        /// </summary>
        public const float ServoWn = 8.0f; // Natural frequency rad/s
        public const float ServoZeta = 1.0f; // Critical damping
        
        public const float PerfectRingRadiusMm = 15f;
        public const float StandardRingRadiusMm = 45f;
    }

    public enum PinchState
    {
        Released,
        Pinched
    }

    /// <summary>
    /// Debounced pinch detector: it flips only after the distance stays past the opposite state's
    /// threshold for an unbroken stretch of accumulated time. Any frame back on the wrong side
    /// zeroes the shared timer, and so does every flip.
    /// </summary>
    public class PinchTracker
    {
        public PinchState State { get; private set; } = PinchState.Released;
        private float _stableTimer = 0f;

        public void Update(float d_ti, float dt)
        {
            if (State == PinchState.Released)
            {
                // At 90 fps (dt ≈ 0.0111), entering takes three close frames, since 0.0333 ≥ 0.03
                // while two frames give only 0.0222.
                if (d_ti <= 0.0261f)
                {
                    _stableTimer += dt;
                    if (_stableTimer >= 0.03f)
                    {
                        State = PinchState.Pinched;
                        _stableTimer = 0f;
                    }
                }
                else
                {
                    _stableTimer = 0f;
                }
            }
            else // Pinched
            {
                // The wider release threshold and longer hold form a dead band, so distances
                // between 0.0261 and 0.0319 never change the state. At 90 fps, release takes 8
                // frames (0.0888 ≥ 0.08).
                if (d_ti >= 0.0319f)
                {
                    _stableTimer += dt;
                    if (_stableTimer >= 0.08f) // Hysteresis or debounce
                    {
                        State = PinchState.Released;
                        _stableTimer = 0f;
                    }
                }
                else
                {
                    _stableTimer = 0f;
                }
            }
        }
    }

    public class NozzleFrame
    {
        public Vector3 Position { get; private set; }
        public Quaternion Rotation { get; private set; } = Quaternion.identity;
        public Vector3 Velocity { get; private set; }

        private Vector3 _lastPosition;
        private bool _initialized;

        public void Update(Vector3 targetPos, Quaternion targetRot, float dt, bool tableBumped)
        {
            if (tableBumped)
            {
                // The jitter is also stored as _lastPosition, so it skews the velocity on this
                // frame and the next.
                targetPos += UnityEngine.Random.insideUnitSphere * 0.01f; // Example bump offset
            }

            // Seeding on the first call keeps the first velocity at zero instead of a jump from
            // the origin.
            if (!_initialized)
            {
                Position = targetPos;
                Rotation = targetRot;
                _lastPosition = targetPos;
                _initialized = true;
                Velocity = Vector3.zero;
                return;
            }

            // At dt ≤ 0.0001 the previous velocity is kept. As an example, a 0.01 m move over 0.02
            // s gives 0.5 m/s.
            if (dt > 0.0001f)
            {
                Velocity = (targetPos - _lastPosition) / dt;
            }

            Position = targetPos;
            Rotation = targetRot;
            _lastPosition = targetPos;
        }
    }

    /// <summary>
    /// Critically damped servo on one height in [0, 0.3], integrated semi-implicitly: the
    /// acceleration is clamped to ±12, then the velocity to ±1.2, and the height then moves by the
    /// new velocity.
    /// </summary>
    public class HeightController
    {
        public float Height { get; private set; }
        public float Velocity { get; private set; }
        public float TargetHeight { get; private set; }

        public void SetTarget(float target)
        {
            TargetHeight = Mathf.Clamp(target, 0.0f, 0.3f);
        }

        public void Step(float dt)
        {
            float wn = 18.0f;
            float zeta = BernoulliLevitatorConfig.ServoZeta;

            // From rest at 0 toward 0.1: 18² × 0.1 = 32.4, clamped to 12, so with dt 0.01 the
            // velocity becomes 0.12 and the height 0.0012.
            float accel = wn * wn * (TargetHeight - Height) - 2.0f * zeta * wn * Velocity;
            accel = Mathf.Clamp(accel, -BernoulliLevitatorConfig.MaxOrbAcceleration, BernoulliLevitatorConfig.MaxOrbAcceleration);

            Velocity += accel * dt;
            Velocity = Mathf.Clamp(Velocity, -BernoulliLevitatorConfig.MaxOrbVelocity, BernoulliLevitatorConfig.MaxOrbVelocity);

            Height += Velocity * dt;
            Height = Mathf.Clamp(Height, 0.0f, 0.3f);

            // The 1 mm snap changes only the height, not the velocity.
            if (Mathf.Abs(TargetHeight - Height) < 0.001f)
            {
                Height = TargetHeight;
            }
        }
    }

    /// <summary>
    /// Caps the input's magnitude at 720 while keeping its direction, then eases the stored rate
    /// toward it.
    /// </summary>
    public class SpinFusion
    {
        public Vector3 AngularVelocity { get; private set; }

        public void Step(Vector3 inputOmega, float dt)
        {
            Vector3 clamped = Vector3.ClampMagnitude(inputOmega, BernoulliLevitatorConfig.SlipClampDegS);
            
            // Frame-rate-independent blend with a 1/60 s time constant: the fraction is about
            // 0.632 at dt = 1/60 and zero at dt = 0.
            float smoothing = 1.0f - Mathf.Exp(-dt * 60.0f);
            AngularVelocity = Vector3.Lerp(AngularVelocity, clamped, smoothing);
        }
    }

    /// <summary>
    /// Its HeightController and SpinFusion are private instances, not the rig's, so height targets
    /// must go through SetTargetHeight.
    /// </summary>
    public class OrbBody
    {
        public Vector3 Position { get; private set; }
        public Quaternion Rotation { get; private set; } = Quaternion.identity;
        public Vector3 Velocity { get; private set; }

        private readonly HeightController _heightCtrl = new HeightController();
        private readonly SpinFusion _spinFusion = new SpinFusion();

        public bool IsFalling { get; private set; }

        public void SetTargetHeight(float target)
        {
            _heightCtrl.SetTarget(target);
        }

        public void SetFalling(bool falling)
        {
            IsFalling = falling;
        }

        public void Step(float dt, Vector3 spinInput)
        {
            // Gravity updates velocity before position, and landing at y = 0 clears all velocity.
            // The height controller follows the fall meanwhile, so leaving the falling mode hovers
            // on from where the orb is.
            if (IsFalling)
            {
                Velocity += Vector3.down * 9.81f * dt;
                Position += Velocity * dt;
                if (Position.y <= 0f)
                {
                    Position = new Vector3(Position.x, 0f, Position.z);
                    Velocity = Vector3.zero;
                }
                _heightCtrl.SetTarget(Position.y);
                _heightCtrl.Step(dt);
            }
            else
            {
                // Hover sets only y and zeroes horizontal velocity, so x and z stay put and a fall
                // that starts from hover drops straight down.
                _heightCtrl.Step(dt);
                Position = new Vector3(Position.x, _heightCtrl.Height, Position.z);
                Velocity = new Vector3(0f, _heightCtrl.Velocity, 0f);
            }

            _spinFusion.Step(spinInput, dt);
            Vector3 omega = _spinFusion.AngularVelocity;

            // The rate is read as rad/s, so |ω| = π at dt 0.02 turns 3.6°. Tiny angles are
            // skipped, which avoids normalising a near-zero vector. Left multiplication turns the
            // orb about a world axis.
            float angleDeg = omega.magnitude * Mathf.Rad2Deg * dt;
            if (angleDeg > 0.0001f)
            {
                Quaternion deltaRot = Quaternion.AngleAxis(angleDeg, omega.normalized);
                Rotation = deltaRot * Rotation;
            }
        }
    }

    public class RingField
    {
        public bool CheckPass(float orbDistanceToCenter)
        {
            // Distances are taken as metres: 0.03 becomes 30 mm and passes but is not perfect,
            // while 0.01 becomes 10 mm and is perfect.
            float distMm = orbDistanceToCenter * 1000f;
            return distMm <= BernoulliLevitatorConfig.StandardRingRadiusMm;
        }

        public bool CheckPerfect(float orbDistanceToCenter)
        {
            float distMm = orbDistanceToCenter * 1000f;
            return distMm <= BernoulliLevitatorConfig.PerfectRingRadiusMm;
        }
    }

    /// <summary>
    /// Depends on time alone: x is a 0.5 Hz sine and z a 0.3 Hz cosine, both with amplitude 0.5, so
    /// t = 0 gives (0, 0, 0.5).
    /// </summary>
    public class GustField
    {
        public Vector3 GetLateralAcceleration(float time)
        {
            float gustX = Mathf.Sin(time * 2f * Mathf.PI * 0.5f) * 0.5f;
            float gustZ = Mathf.Cos(time * 2f * Mathf.PI * 0.3f) * 0.5f;
            return new Vector3(gustX, 0f, gustZ);
        }
    }

    public class PressureState
    {
        public int Pressure { get; private set; } = 3;
        public int Score { get; private set; }
        public int Combo { get; private set; }

        public void AddScore(int points)
        {
            // Combo rises before the multiply, so three awards of 100 score 100 + 200 + 300 = 600.
            // Penalty resets the multiplier and floors Pressure at 0.
            Combo++;
            Score += points * Combo;
        }

        public void Penalty()
        {
            Pressure = Mathf.Max(0, Pressure - 1);
            Combo = 0;
        }

        public void Reset()
        {
            Pressure = 3;
            Score = 0;
            Combo = 0;
        }
    }

    public class WaveDirector
    {
        public int CurrentWave { get; private set; } = 1;

        public void NextWave()
        {
            if (CurrentWave < 6) CurrentWave++;
        }
    }

    public class FeedbackDirector
    {
        public float AudioVolume { get; private set; } = 1.0f;
        public int ParticleBudget { get; private set; } = 650;

        public void SetAudioVolume(float vol)
        {
            AudioVolume = vol;
        }
    }

    public enum SessionState
    {
        Ready,
        Playing,
        Paused,
        Ended
    }

    /// <summary>
    /// Both methods set the state from any state, so a session can restart after Ended; nothing
    /// here enters Paused.
    /// </summary>
    public class SessionFSM
    {
        public SessionState State { get; private set; } = SessionState.Ready;

        public void StartSession()
        {
            State = SessionState.Playing;
        }

        public void EndSession()
        {
            State = SessionState.Ended;
        }
    }

    /// <summary>
    /// Owns every subsystem, but the HeightController and SpinFusion it exposes are not the ones
    /// OrbBody steps.
    /// </summary>
    public class BernoulliLevitatorRig : MonoBehaviour
    {
        [Header("Transforms")]
        [SerializeField] private Transform nozzleTransform;
        [SerializeField] private Transform orbTransform;
        [SerializeField] private Transform thumbTipTransform;
        [SerializeField] private Transform indexTipTransform;
        [SerializeField] private Transform airColumnTransform;

        private readonly NozzleFrame _nozzleFrame = new NozzleFrame();
        private readonly BallRegistration _ballRegistration = new BallRegistration();
        private readonly PinchTracker _pinchTracker = new PinchTracker();
        private readonly HeightController _heightController = new HeightController();
        private readonly SpinFusion _spinFusion = new SpinFusion();
        private readonly OrbBody _orbBody = new OrbBody();
        private readonly RingField _ringField = new RingField();
        private readonly GustField _gustField = new GustField();
        private readonly PressureState _pressureState = new PressureState();
        private readonly WaveDirector _waveDirector = new WaveDirector();
        private readonly FeedbackDirector _feedbackDirector = new FeedbackDirector();
        private readonly SessionFSM _sessionFSM = new SessionFSM();

        public NozzleFrame NozzleFrame => _nozzleFrame;
        public BallRegistration BallRegistration => _ballRegistration;
        public PinchTracker PinchTracker => _pinchTracker;
        public HeightController HeightController => _heightController;
        public SpinFusion SpinFusion => _spinFusion;
        public OrbBody OrbBody => _orbBody;
        public RingField RingField => _ringField;
        public GustField GustField => _gustField;
        public PressureState PressureState => _pressureState;
        public WaveDirector WaveDirector => _waveDirector;
        public FeedbackDirector FeedbackDirector => _feedbackDirector;
        public SessionFSM SessionFSM => _sessionFSM;

        private float _sessionTimer = 0f;
        private bool _inRing;
        private float _ringClosest;
        private bool _landed = true;

        private void Start()
        {
            _sessionFSM.StartSession();
            // The "orb" alias binds the player's pearl, so the levitating orb gets its own sphere
            // of the ball's size on the board.
            orbTransform = GameObject.CreatePrimitive(PrimitiveType.Sphere).transform;
            orbTransform.name = "Orb";
            Destroy(orbTransform.GetComponent<Collider>());
            orbTransform.SetParent(transform, false);
            orbTransform.localScale = Vector3.one * BernoulliLevitatorConfig.BallRadiusMeters * 2f;
        }

        private void Update()
        {
            // Nothing advances until Start calls StartSession, and _sessionTimer counts only time
            // spent Playing.
            if (_sessionFSM.State != SessionState.Playing) return;

            float dt = Time.deltaTime;
            _sessionTimer += dt;

            if (nozzleTransform != null)
            {
                _nozzleFrame.Update(nozzleTransform.position, nozzleTransform.rotation, dt, false);
            }

            if (!_ballRegistration.IsRegistered && nozzleTransform != null)
            {
                _ballRegistration.AddSample(nozzleTransform.position, nozzleTransform.up);
            }

            // The orb sits on the nozzle's axis at the body's height; the pinch aperture is the
            // two fingertips' gaps to the orb's surface.
            Vector3 orb = _nozzleFrame.Position + _nozzleFrame.Rotation * _orbBody.Position;
            if (thumbTipTransform != null && indexTipTransform != null)
            {
                _pinchTracker.Update(Gap(thumbTipTransform, orb) + Gap(indexTipTransform, orb), dt);
                bool pinched = _pinchTracker.State == PinchState.Pinched;
                _orbBody.SetFalling(!pinched);
                if (pinched) _orbBody.SetTargetHeight(Vector3.Dot(indexTipTransform.position - _nozzleFrame.Position, _nozzleFrame.Rotation * Vector3.up));
            }

            _orbBody.Step(dt, Vector3.zero);
            orb = _nozzleFrame.Position + _nozzleFrame.Rotation * _orbBody.Position;

            float ringDist = airColumnTransform != null ? Vector3.Distance(orb, airColumnTransform.position) : float.MaxValue;
            bool inRing = _ringField.CheckPass(ringDist);
            // A pass is judged as the orb leaves the ring, by its closest approach to the centre.
            if (inRing) _ringClosest = _inRing ? Mathf.Min(_ringClosest, ringDist) : ringDist;
            if (!inRing && _inRing)
            {
                _pressureState.AddScore(_ringField.CheckPerfect(_ringClosest) ? 200 : 100);
                if (_waveDirector.CurrentWave == 6) _sessionFSM.EndSession();
                _waveDirector.NextWave();
            }
            _inRing = inRing;

            bool landed = _orbBody.Position.y <= 0f;
            if (landed && !_landed)
            {
                _pressureState.Penalty();
                if (_pressureState.Pressure == 0) _sessionFSM.EndSession();
            }
            _landed = landed;

            if (orbTransform != null)
            {
                orbTransform.position = orb;
                orbTransform.rotation = _orbBody.Rotation;
            }
        }

        private static float Gap(Transform tip, Vector3 orb)
        {
            return Mathf.Max(0f, Vector3.Distance(tip.position, orb) - BernoulliLevitatorConfig.BallRadiusMeters);
        }
    }
}
