/*
 * Models a rubbed singing bowl. ResonanceModel turns finger speed at the rim into an amplitude
 * that eases toward a Gaussian gain and collapses after sagging too long. Locust marks a target
 * dead once a ring passes within 6 mm of it. SingingBowlRig rubs the bowl with the fingertip's
 * angular speed round the rim, scaled to the 81.24 mm rim lap; while the amplitude holds at 0.15 or
 * more the ripple ring spreads from the lotus in proportion to it. A locust crawls in from the dome
 * edge every 2 s at 35 mm/s; the ring kills it for 100 points, or it reaches the lotus and eats a
 * petal. The round ends when no petal is left; the frame update stops while paused.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.SingingBowlSanctuary
{
    /// <summary>
    /// Resonance amplitude driven by the speed of a finger rubbing the rim.
    /// Maps rubbing speed v (mm/s) to frequency factor γ in [0, 1] with exact equations.
    /// </summary>
    public class ResonanceModel
    {
        public float AmplitudeA = 0f;
        public float SagTimerSec = 0f;
        public bool IsCollapsed = false;

        /// <summary>
        /// Peaks at 1 for exactly 260 mm/s and falls off symmetrically; 318 mm/s gives
        /// ((58/260)/0.223)² ≈ 1, so γ ≈ 0.37.
        /// </summary>
        public static float ComputeGaussianGain(float speedMmS)
        {
            // γ = exp(-((v - 260) / 260 / 0.223)²)
            return Mathf.Exp(-Mathf.Pow((speedMmS - SingingBowlConfig.ResonantSpeedMmS) / SingingBowlConfig.ResonantSpeedMmS / 0.223f, 2f));
        }

        public void Step(float speedMmS, float dt)
        {
            // A moves dt/0.45 of the way toward γ each step, so from A = 0 with γ = 1 and dt = 0.1
            // it reaches 0.22; Clamp01 caps the overshoot from a step longer than 0.45 s.
            float gamma = ComputeGaussianGain(speedMmS);
            // dA/dt = (γ - A) / 0.45
            AmplitudeA = Mathf.Clamp01(AmplitudeA + dt * (gamma - AmplitudeA) / SingingBowlConfig.ResonanceTauSec);

            // Collapse needs 1.2 s of unbroken sag below 0.15, because any step at or above it
            // clears the timer; IsCollapsed is never cleared here.
            if (AmplitudeA < 0.15f)
            {
                SagTimerSec += dt;
                if (SagTimerSec >= 1.2f)
                {
                    IsCollapsed = true;
                }
            }
            else
            {
                SagTimerSec = 0f;
            }
        }
    }

    public class Locust
    {
        public float RadiusMm;
        public bool IsAlive = true;

        public bool CheckRingHit(float ringRadiusMm)
        {
            if (!IsAlive) return false;
            
            // Safe strike window: abs(r - r_ring) <= 6.0 mm
            if (Mathf.Abs(RadiusMm - ringRadiusMm) <= 6.0f)
            {
                // Clearing IsAlive makes each locust count once, and later calls return false.
                IsAlive = false;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Main controller holding the Singing Bowl transforms and game state.
    /// </summary>
    public class SingingBowlRig : MonoBehaviour
    {
        [Header("Transforms")]
        public Transform BowlTransform;
        public Transform DomeTransform;
        public Transform LotusTransform;
        public Transform IndexTipTransform;

        [Header("State")]
        public ResonanceModel Resonance = new ResonanceModel();
        public List<Locust> Locusts = new List<Locust>();
        public int Score = 0;
        public int Petals = 6;
        public float DomeRadiusMm = 90f;
        public bool IsPaused = false;
        public float RingRadiusMm = 0f;
        public float SpawnTimer = 0f;

        /// <summary>The fingertip's last angle round the rim, or NaN when it was off the rim.</summary>
        private float _lastPhi = float.NaN;

        void Update()
        {
            if (IsPaused || Petals <= 0) return;
            float dt = Time.deltaTime;
            if (dt <= 0f || BowlTransform == null) return;

            // Rubbing speed: the fingertip within 15% of the rim's radius of the rim itself.
            float speed = 0f;
            float phi = float.NaN;
            if (IndexTipTransform != null)
            {
                Vector3 tip = (IndexTipTransform.position - BowlTransform.position) * 1000f;
                float rimR = BowlTransform.lossyScale.x * 500f;
                if (Mathf.Abs(new Vector2(tip.x, tip.z).magnitude - rimR) <= rimR * 0.15f && Mathf.Abs(tip.y) <= rimR * 0.15f)
                {
                    PropBowl.ProjectTrace(tip, out phi);
                    if (!float.IsNaN(_lastPhi))
                        speed = Mathf.Abs(Mathf.DeltaAngle(_lastPhi, phi)) * Mathf.Deg2Rad * SingingBowlConfig.InnerRimRadiusMm / dt;
                }
            }
            _lastPhi = phi;
            Resonance.Step(speed, dt);
            RingRadiusMm = Resonance.AmplitudeA >= 0.15f
                ? SingingBowlConfig.LotusRadiusMm + Resonance.AmplitudeA * (DomeRadiusMm - SingingBowlConfig.LotusRadiusMm) : 0f;

            if ((SpawnTimer -= dt) <= 0f)
            {
                SpawnTimer = 2f;
                Locusts.Add(new Locust { RadiusMm = DomeRadiusMm });
            }
            for (int i = Locusts.Count - 1; i >= 0; i--)
            {
                Locust l = Locusts[i];
                l.RadiusMm -= SingingBowlConfig.RingSpacingMm * dt;
                if (RingRadiusMm > 0f && l.CheckRingHit(RingRadiusMm)) Score += 100;
                else if (l.RadiusMm <= SingingBowlConfig.LotusRadiusMm) { l.IsAlive = false; Petals--; }
                if (!l.IsAlive) Locusts.RemoveAt(i);
            }
        }
    }
}
