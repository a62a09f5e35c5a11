/*
 * Runs the shield minigame. Fireballs that reach the cavity aperture head-on become captive motes,
 * while close misses count as body hits. A fling fires all captives as one beam, whose damage
 * depends on how many there were, at wraiths in a narrow cone along CavityNormal. Catching a sixth
 * fireball instead overloads: captives are cleared and capture and flings are off for two seconds.
 * Step counts down the wave and disable timers and spins the motes. The rig aims CavityNormal with
 * the buckler's opening, sends a fireball from each living wraith in turn, flings when the buckler
 * is swung, and shows BeamFired on the drawn beam for one frame and clears it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.BucklerDeflector
{
    /// <summary>
    /// Shield cavity trapping & fling prop deflector evaluation.
    /// </summary>
    public class CaptiveMote
    {
        public float PhiDeg;
        public float RhoMm = 40f;

        public void Update(float dt, int totalCaptives)
        {
            // Spin rate rises with the number of captives, from 240 deg/s for one to 440 for five.
            // The angle wraps with %, and the radius shrinks 6 mm/s until it stops at zero after
            // about 6.7 s.
            float omega = 240f + 40f * totalCaptives;
            PhiDeg = (PhiDeg + omega * dt) % 360f;
            RhoMm = Mathf.Max(0f, RhoMm - 6f * dt);
        }
    }

    public class WraithAgent
    {
        public int Id;
        public Vector3 Position;
        public float Hp = 100f;

        public WraithAgent(int id, Vector3 pos)
        {
            Id = id;
            Position = pos;
        }
    }

    public class BucklerSimulation
    {
        public List<CaptiveMote> Captives = new List<CaptiveMote>();
        public List<WraithAgent> Wraiths = new List<WraithAgent>();

        public int BodyHits;
        public int Overloads;
        public float DisableTimerSec;
        public int WraithsKilled;
        public int Score;

        /// <summary>
        /// Capture and beam angles are measured against this vector; nothing here changes it, and
        /// the rig sets it from the buckler's opening every frame.
        /// </summary>
        public Vector3 CavityNormal = Vector3.forward;
        /// <summary>
        /// Each wave lasts sixty seconds, and Step ends it when this reaches zero.
        /// </summary>
        public float WaveTimerSec = 60f;
        public bool WaveEnded;
        public bool BeamFired;

        /// <summary>
        /// While this is true, captures and flings are refused.
        /// </summary>
        public bool IsDisabled => DisableTimerSec > 0f;

        /// <summary>
        /// Wraith 1 starts straight ahead at 450 mm. The other two are about 27 degrees to either
        /// side at about 447 mm, so with the default normal only wraith 1 lies inside the 5 degree
        /// beam cone.
        /// </summary>
        public BucklerSimulation()
        {
            // Initialize incoming waves 3 wraiths
            Wraiths.Add(new WraithAgent(1, new Vector3(0f, 0f, 450f)));
            Wraiths.Add(new WraithAgent(2, new Vector3(200f, 0f, 400f)));
            Wraiths.Add(new WraithAgent(3, new Vector3(-200f, 0f, 400f)));
        }

        /// <summary>
        /// Captures incoming orange burns inside cavity aperture capture volume.
        /// </summary>
        public bool TryCaptureFireball(Vector3 fireballPos, Vector3 fireballVel, out bool isBodyHit)
        {
            isBodyHit = false;

            // The aperture test uses only the x/y distance from the axis. A fireball is captured
            // when it is within 50 mm of the axis and moving within 32 degrees of straight into
            // the cavity.
            float rMm = new Vector2(fireballPos.x, fireballPos.y).magnitude;
            float alpha = Vector3.Angle(CavityNormal, -fireballVel.normalized);

            if (rMm <= BucklerDeflectorConfig.MaxCaptureRadiusMm && alpha <= BucklerDeflectorConfig.CaptureConeDeg)
            {
                // Capture condition met; while disabled it is refused, though close misses below
                // still count as body hits.
                if (IsDisabled) return false;
                if (Captives.Count >= BucklerDeflectorConfig.MaxCaptives)
                {
                    TriggerOverload();
                    return false;
                }

                Captives.Add(new CaptiveMote());
                return true;
            }
            else if (fireballPos.magnitude <= BucklerDeflectorConfig.BodyHitRadiusMm)
            {
                // Body hit
                isBodyHit = true;
                BodyHits++;
                Score -= 200;

                if (BodyHits >= 3)
                {
                    WaveEnded = true;
                }
            }

            return false;
        }

        public void TriggerOverload()
        {
            Overloads++;
            // An overload also adds a body hit, so two body hits followed by an overload end the
            // wave.
            BodyHits++; // Overloads count as body hits too
            Captives.Clear();
            DisableTimerSec = BucklerDeflectorConfig.OverloadDisableDurationSec; // 2s disable cooldown
            Score -= 200;

            if (BodyHits >= 3 || Overloads >= 3)
            {
                WaveEnded = true;
            }
        }

        /// <summary>
        /// Damage grows faster than the count: the nominal sum adds 40, 48, 56 and so on, then is
        /// scaled by 0.2·N. One mote deals 8, two 35.2, three 86.4 and four 166.4, while five are
        /// fixed at 240.
        /// </summary>
        public float ComputeTotalDamage()
        {
            int N = Captives.Count;
            if (N == 0) return 0f;

            float nominalSum = 0f;
            for (int i = 0; i < N; i++)
            {
                nominalSum += 40f + 4f * i * 2f;
            }

            if (N == BucklerDeflectorConfig.MaxCaptives)
            {
                return 240f;
            }
            else
            {
                return nominalSum * 0.85714287f * (N / 5f * 1.1666666f);
            }
        }

        public bool TryFling(float displacementMm, float speedMS, out float damageDealt)
        {
            damageDealt = 0f;
            if (IsDisabled || Captives.Count == 0) return false;

            // A fling needs at least 18 mm of travel and 0.30 m/s; a weaker motion leaves the
            // captives in place.
            if (displacementMm >= BucklerDeflectorConfig.FlingMinDeltaMm && speedMS >= BucklerDeflectorConfig.FlingMinSpeedMS)
            {
                damageDealt = ComputeTotalDamage();
                BeamFired = true;

                // Apply damage to wraiths within cavity normal cone 5 deg
                foreach (var w in Wraiths)
                {
                    if (w.Hp > 0f)
                    {
                        // Wraith positions are treated as offsets from the shield, so distance and
                        // cone angle come straight from the position vector.
                        Vector3 dir = w.Position;
                        float dist = dir.magnitude;
                        float alpha = Vector3.Angle(CavityNormal, dir);

                        if (dist <= BucklerDeflectorConfig.BeamRangeMm && alpha <= BucklerDeflectorConfig.BeamConeDeg)
                        {
                            w.Hp -= damageDealt;
                            // Score and the kill count rise only on the hit that takes a wraith to
                            // zero, because the Hp check above skips dead wraiths.
                            if (w.Hp <= 0f)
                            {
                                WraithsKilled++;
                                Score += 150;
                            }
                        }
                    }
                }

                // Every fling uses up all captives, whether or not any wraith was in the cone.
                Captives.Clear();
                return true;
            }

            return false;
        }

        public void Step(float dt)
        {
            if (WaveEnded) return;

            WaveTimerSec -= dt;
            if (WaveTimerSec <= 0f)
            {
                WaveEnded = true;
            }

            if (DisableTimerSec > 0f)
            {
                DisableTimerSec = Mathf.Max(0f, DisableTimerSec - dt);
            }

            // All motes spin at the rate for the count taken before the loop.
            int N = Captives.Count;
            foreach (var c in Captives)
            {
                c.Update(dt, N);
            }
        }
    }

    public class BucklerRig : MonoBehaviour
    {
        [field: Header("State")]
        public BucklerSimulation Simulation { get; private set; }

        [Header("Model References")]
        [SerializeField] private Transform bucklerTransform;
        [SerializeField] private Transform beamTransform;

        /// <summary>
        /// Fireballs fly straight from a wraith at the buckler at this speed, one at a time, and
        /// meet it at the capture radius.
        /// </summary>
        private const float FireballSpeedMmS = 300f;
        private Vector3 _fireball;
        private Vector3 _fireballVel;
        private bool _flying;
        private int _nextWraith;
        private Vector3 _lastPosition;
        private float _flingMm;

        private void Awake()
        {
            Simulation = new BucklerSimulation();
        }

        private void Start()
        {
            // The drawn beam on the board, when there is one, shows the fling rather than the
            // empty anchor.
            if (bucklerTransform != null)
            {
                Transform drawn = bucklerTransform.parent.Find("Beam");
                if (drawn != null) beamTransform = drawn;
                _lastPosition = bucklerTransform.position;
            }
        }

        private void Update()
        {
            if (Simulation == null) return;
            float dt = Time.deltaTime;
            Simulation.Step(dt);

            if (bucklerTransform != null && dt > 0f && !Simulation.WaveEnded)
            {
                // The buckler opens along its up axis; the simulation works in mm about it on the
                // board's axes.
                Simulation.CavityNormal = Quaternion.Inverse(bucklerTransform.parent.rotation) * bucklerTransform.up;

                if (!_flying) Launch();
                _fireball += _fireballVel * dt;
                if (_flying && _fireball.magnitude <= BucklerDeflectorConfig.MaxCaptureRadiusMm)
                {
                    Simulation.TryCaptureFireball(_fireball, _fireballVel, out _);
                    _flying = false;
                }

                // A swing at fling speed gathers travel until it is long enough to fire.
                float speed = Vector3.Distance(bucklerTransform.position, _lastPosition) / dt;
                _lastPosition = bucklerTransform.position;
                _flingMm = speed >= BucklerDeflectorConfig.FlingMinSpeedMS ? _flingMm + speed * dt * 1000f : 0f;
                if (Simulation.TryFling(_flingMm, speed, out _)) _flingMm = 0f;
            }

            if (beamTransform != null)
            {
                // The beam is shown for the frame after a fling and then the flag is cleared, so
                // each fling lights it only once.
                beamTransform.gameObject.SetActive(Simulation.BeamFired);
                Simulation.BeamFired = false;
            }
        }

        private void Launch()
        {
            for (int i = 0; i < Simulation.Wraiths.Count; i++)
            {
                WraithAgent w = Simulation.Wraiths[_nextWraith++ % Simulation.Wraiths.Count];
                if (w.Hp <= 0f) continue;
                _fireball = w.Position;
                _fireballVel = -w.Position.normalized * FireballSpeedMmS;
                _flying = true;
                return;
            }
        }
    }
}
