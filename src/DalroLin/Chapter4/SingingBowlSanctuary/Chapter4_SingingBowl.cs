/*
 * Models a rubbed singing bowl. ResonanceModel turns finger speed at the rim into an amplitude
 * that eases toward a Gaussian gain and collapses after sagging too long. Locust marks a target
 * dead once a ring passes within 6 mm of it. SingingBowlRig holds these parts with the score and
 * stops its frame update while paused.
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
            return Mathf.Exp(-Mathf.Pow((speedMmS - 260f) / 260f / 0.223f, 2f));
        }

        public void Step(float speedMmS, float dt)
        {
            // A moves dt/0.45 of the way toward γ each step, so from A = 0 with γ = 1 and dt = 0.1
            // it reaches 0.22; Clamp01 caps the overshoot from a step longer than 0.45 s.
            float gamma = ComputeGaussianGain(speedMmS);
            // dA/dt = (γ - A) / 0.45
            AmplitudeA = Mathf.Clamp01(AmplitudeA + dt * (gamma - AmplitudeA) / 0.45f);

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

        [Header("State")]
        public ResonanceModel Resonance = new ResonanceModel();
        public List<Locust> Locusts = new List<Locust>();
        public int Score = 0;
        public int Petals = 6;
        public float DomeRadiusMm = 90f;
        public bool IsPaused = false;

        void Update()
        {
            if (IsPaused) return;
        }
    }
}
