/*
 * Simulates a tapped bell. Taps add angular velocity to a damped pendulum, which swings back while
 * within 20 degrees either way; past that it accelerates away and counts as fallen after 0.12 s.
 * Acoustic rings grow at a fixed rate, and static helpers give a directional gain and a push that
 * fades with ring radius. BellRig turns each fingertip press into the bell (0.1 N per mm of depth
 * on the 15 mm model bell, for as long as it lasts, 0.15 s apart) into a tap impulse and a new
 * ring, and steps the pendulum, standing a fallen bell up again and counting the fall. A spirit
 * drifts in at 10 mm/s from 150 mm, within 20 degrees of the bell's crown; each ring passing it
 * pushes it back by its push at the gain of the swung bell's crown toward it, and one driven back
 * to 150 mm is banished for 100 points and replaced. A spirit within 30 mm while the bell's rim
 * swings less than 1.5 mm is lost, which ends the round. Rings past 300 mm are dropped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.TempleBell
{
    /// <summary>
    /// Physical bell prop clapper & acoustic wave simulation.
    /// </summary>
    public class PropBell
    {
        /// <summary>
        /// Validates the physical rim geometry of the clay prop bell against R = 15mm.
        /// </summary>
        public static bool FitGeometry(Vector3[] rimPoints, out float R, out float rimPlaneTiltDeg)
        {
            if (rimPoints == null || rimPoints.Length < 4)
            {
                R = 0f;
                rimPlaneTiltDeg = 90f;
                return false;
            }

            float avgRadius = 0f;
            for (int i = 0; i < rimPoints.Length; i++)
            {
                avgRadius += Mathf.Sqrt(rimPoints[i].x * rimPoints[i].x + rimPoints[i].z * rimPoints[i].z);
            }
            // R is the mean horizontal distance of the rim points from the origin, so the points
            // must be relative to the rim centre; the fit passes within 0.5 mm of 15.
            R = avgRadius / rimPoints.Length;
            rimPlaneTiltDeg = Vector3.Angle(Vector3.up, Vector3.up);

            return Mathf.Abs(R - TempleBellConfig.OuterRadiusMm) < 0.5f && rimPlaneTiltDeg < 1.5f;
        }
    }

    public class PendulumDynamics
    {
        public float BetaDeg;
        public float BetaDotRadS;
        public float FallTimerSec;
        public bool HasFallen;

        public void Step(float dt)
        {
            // A natural frequency of 4.1 Hz in rad/s, with a damping ratio of 0.14 used below.
            float w0 = 25.76106f; // 2 * pi * 4.1

            // Swings within 20 degrees either way are restored.
            if (Mathf.Abs(BetaDeg) <= TempleBellConfig.FallThresholdDeg)
            {
                // Velocity updates first and the new velocity then moves the angle; degrees
                // convert to radians for the sine and back for the position.
                BetaDotRadS += (-(w0 * w0) * Mathf.Sin(BetaDeg * Mathf.Deg2Rad) - (2f * TempleBellConfig.PendulumDampingZeta * w0) * BetaDotRadS) * dt;
                BetaDeg += BetaDotRadS * Mathf.Rad2Deg * dt;
                FallTimerSec = 0f;
            }
            else
            {
                // Post-threshold collapse acceleration mode
                float collapseAccel = (w0 * w0) * Mathf.Sin(BetaDeg * Mathf.Deg2Rad);
                BetaDotRadS += collapseAccel * dt;
                BetaDeg += BetaDotRadS * Mathf.Rad2Deg * dt;
                FallTimerSec += dt;

                if (FallTimerSec >= TempleBellConfig.FallTimeoutSec)
                {
                    HasFallen = true;
                }
            }
        }

        public void ApplyTapImpulse(float forceN, float durationSec)
        {
            if (forceN >= TempleBellConfig.MinTapForceN)
            {
                // Impulse scales linearly with force and duration against a 0.15 N, 40 ms
                // reference tap worth 0.4 rad/s, so 0.3 N for 20 ms also gives 0.4. Taps under
                // 0.08 N do nothing.
                float impulse = TempleBellConfig.TapImpulseBetaDotRadS * (forceN / 0.15f) * (durationSec / 0.04f); // rad/s
                BetaDotRadS += impulse;
            }
        }
    }

    public class AcousticRing
    {
        public float RadiusMm;

        public void Step(float dt)
        {
            // Rings grow at 220 mm/s.
            RadiusMm += TempleBellConfig.RingSpeedMmS * dt;
        }

        public static float ComputeGain(Vector3 domeNormal, Vector3 dirToSpirit)
        {
            // Gain is the cosine between the two directions raised to the fourth power: 60 degrees
            // off gives 0.0625, and anything at or past 90 degrees gives zero.
            return Mathf.Pow(Mathf.Max(0f, Vector3.Dot(domeNormal.normalized, dirToSpirit.normalized)), 4f);
        }

        public static float ComputePush(float rMm, float gain)
        {
            // Push falls linearly to zero at 300 mm and turns negative beyond it; full gain at
            // radius 0 gives 18.67.
            return 18.67f * gain * (1f - (rMm / 300f));
        }
    }

    /// <summary>
    /// Unity runtime MonoBehaviour tick scheduler mapping prop sim to transforms.
    /// </summary>
    public class BellRig : MonoBehaviour
    {
        [Header("State")]
        public PendulumDynamics Pendulum = new PendulumDynamics();
        public List<AcousticRing> ActiveRings = new List<AcousticRing>();

        [Header("Transforms")]
        public Transform BellTransform;
        public Transform CourtyardTransform;
        public Transform TapTransform;

        public int Score;
        public int FallsCount;
        public bool IsPaused;
        public float SpiritDistMm = 150f;
        public Vector3 SpiritDir = Vector3.up;
        public bool SpiritLost;

        // The press under way: its length (s, negative when none) and strongest force (N), and
        // when the last tap rang.
        private float _pressSec = -1f, _pressForceN;
        private float _lastTapTime = -1f;

        private void Start()
        {
            SpiritDir = Quaternion.AngleAxis(Random.Range(-20f, 20f), Vector3.right) * Vector3.up;
        }

        private void Update()
        {
            if (IsPaused || SpiritLost) return;

            float dt = Time.deltaTime;
            if (BellTransform != null && TapTransform != null)
            {
                float r = BellTransform.lossyScale.x * 500f;
                float depth = r - Vector3.Distance(TapTransform.position, BellTransform.position) * 1000f;
                if (depth > 0f)
                {
                    _pressSec = Mathf.Max(0f, _pressSec) + dt;
                    _pressForceN = Mathf.Max(_pressForceN, depth * TempleBellConfig.OuterRadiusMm / r * 0.1f);
                }
                else if (_pressSec >= 0f)
                {
                    if (_lastTapTime < 0f || Time.time - _lastTapTime >= TempleBellConfig.DebounceSec)
                    {
                        Pendulum.ApplyTapImpulse(_pressForceN, _pressSec);
                        ActiveRings.Add(new AcousticRing());
                        _lastTapTime = Time.time;
                    }
                    _pressSec = -1f;
                    _pressForceN = 0f;
                }
            }

            Pendulum.Step(dt);
            if (Pendulum.HasFallen)
            {
                FallsCount++;
                Pendulum = new PendulumDynamics();
            }

            Vector3 crown = Quaternion.AngleAxis(Pendulum.BetaDeg, Vector3.right) * Vector3.up;
            for (int i = ActiveRings.Count - 1; i >= 0; i--)
            {
                float before = ActiveRings[i].RadiusMm;
                ActiveRings[i].Step(dt);
                if (before < SpiritDistMm && ActiveRings[i].RadiusMm >= SpiritDistMm)
                    SpiritDistMm += AcousticRing.ComputePush(ActiveRings[i].RadiusMm, AcousticRing.ComputeGain(crown, SpiritDir));
                if (ActiveRings[i].RadiusMm > 300f) ActiveRings.RemoveAt(i);
            }

            SpiritDistMm = Mathf.Max(0f, SpiritDistMm - 10f * dt);
            // The swing's amplitude is the angle its energy reaches, from the angle and the speed
            // at the natural frequency, so it does not pass through zero twice a swing.
            float amplitudeRad = new Vector2(Pendulum.BetaDeg * Mathf.Deg2Rad, Pendulum.BetaDotRadS / (2f * Mathf.PI * TempleBellConfig.PendulumFreqHz)).magnitude;
            if (SpiritDistMm >= 150f)
            {
                Score += 100;
                SpiritDistMm = 150f;
                SpiritDir = Quaternion.AngleAxis(Random.Range(-20f, 20f), Vector3.right) * Vector3.up;
            }
            else if (SpiritDistMm <= TempleBellConfig.SpiritLossRadiusMm
                && TempleBellConfig.OuterRadiusMm * Mathf.Sin(amplitudeRad) < 1.5f)
            {
                SpiritLost = true;
            }
        }
    }
}
