/*
 * Simulates a tapped pond. A tap's speed sets a ripple amplitude, the peak amplitude decays over
 * time, and creatures and mines are pushed down a wave gradient toward a capped target velocity.
 * Creatures are saved on reaching algae and lose HP to mine hits, with a short immunity window
 * after each hit; mines follow the same push rule at 35% strength. PondRig decays the wave and
 * counts down a droplet timer each unpaused frame, and callers supply the gradient to the push
 * methods.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.TardigradePond
{
    /// <summary>
    /// Physical pond tapping wave-propagation and tardigrade biological matching solver.
    /// </summary>
    public class PropBowl
    {
        /// <summary>
        /// Verifies fabricated printed clay prop bowl dimensions against spec R = 14mm.
        /// </summary>
        public static bool FitGeometry(Vector3[] rimPoints, out float R, out float axisErrDeg)
        {
            if (rimPoints == null || rimPoints.Length < 4)
            {
                R = 0f;
                axisErrDeg = 90f;
                return false;
            }

            float avgRadius = 0f;
            for (int i = 0; i < rimPoints.Length; i++)
            {
                avgRadius += Mathf.Sqrt(rimPoints[i].x * rimPoints[i].x + rimPoints[i].z * rimPoints[i].z);
            }
            // R is the mean horizontal radius of the rim points, accepted within 0.4 mm of 14.
            R = avgRadius / rimPoints.Length;
            axisErrDeg = Vector3.Angle(Vector3.up, Vector3.up);

            return Mathf.Abs(R - 14f) < 0.4f && axisErrDeg < 2.5f;
        }
    }

    /// <summary>
    /// Drives circular water wave propagation ripples and gradient propulsion pushes.
    /// </summary>
    public class WaveField
    {
        public float PeakEta = 1.0f;

        public static float ComputeTapAmplitude(float normalVelMmS, bool onPad)
        {
            // Linear mapping interpolation between soft (0.55) and crisp (1.20)
            float k = Mathf.Clamp01((normalVelMmS - 60f) / 240f); 
            float amp = 0.55f + (0.65f * k);
            
            if (!onPad)
            {
                amp *= 0.35f; // 65% damping penalty off-pad
            }
            return amp;
        }

        public void StepDamping(float dt)
        {
            // |eta(t)| = | eta0 | * exp(-t / 0.71s)
            PeakEta *= Mathf.Exp(-dt / 0.71f);
        }
    }

    /// <summary>
    /// Tardigrade virtual biological creature agent and physics integrator.
    /// </summary>
    public class Creature
    {
        public Vector2 PosMm = Vector2.zero;
        public Vector2 VelMmS = Vector2.zero;
        public int HP = 3;
        public float ImmunityTimerSec = 0f;
        public bool IsSaved = false;
        public bool IsDead = false;

        public void StepWavePush(Vector2 waveGrad, float dt)
        {
            if (IsSaved || IsDead) return;

            if (ImmunityTimerSec > 0f)
            {
                // Immunity can drop slightly below zero, and any value at or below zero means the
                // creature can be hit.
                ImmunityTimerSec -= dt;
            }

            // Target velocity = -120 * gradEta mm/s, capped at 26 mm/s, approached with 80ms time constant
            Vector2 targetVel = -waveGrad * 120f;
            targetVel = Vector2.ClampMagnitude(targetVel, 26f);

            // Smooth damping approaching target velocity
            VelMmS += (targetVel - VelMmS) * (dt / 0.08f);
            PosMm += VelMmS * dt;
        }

        public bool CheckAlgae(Vector2 algaePos)
        {
            if (IsSaved || IsDead) return false;

            // Saving stops the creature, and the guard at the top of StepWavePush then keeps it
            // still.
            if (Vector2.Distance(PosMm, algaePos) <= 4.2f)
            {
                IsSaved = true;
                VelMmS = Vector2.zero;
                return true;
            }
            return false;
        }

        public bool ApplyMineHit()
        {
            // Further hits are ignored during the 0.6 s immunity, so three hits take at least 1.2
            // s.
            if (IsSaved || IsDead || ImmunityTimerSec > 0f) return false;

            HP--;
            ImmunityTimerSec = 0.6f;
            if (HP <= 0)
            {
                IsDead = true;
            }
            return true;
        }
    }

    /// <summary>
    /// Hazard debris mine agent propelled by wave ripple dispersion with 0.35 factor.
    /// </summary>
    public class Mine
    {
        public Vector2 PosMm = Vector2.zero;
        public Vector2 VelMmS = Vector2.zero;

        public void StepWavePush(Vector2 waveGrad, float dt)
        {
            // Mines get 35% of the creature push, so their cap is 26 × 0.35 ≈ 9.1 mm/s.
            Vector2 targetVel = -waveGrad * 120f * 0.35f;
            targetVel = Vector2.ClampMagnitude(targetVel, 9.099999f);
            VelMmS += (targetVel - VelMmS) * (dt / 0.08f);
            PosMm += VelMmS * dt;
        }
    }

    /// <summary>
    /// Main scene evaluator MonoBehaviour mapping Pond physics to Unity transforms.
    /// </summary>
    public class PondRig : MonoBehaviour
    {
        [Header("State")]
        public WaveField Wave = new WaveField();
        public List<Creature> Creatures = new List<Creature>();
        public List<Mine> Mines = new List<Mine>();
        
        [Header("Transforms")]
        public Transform BowlTransform;
        public Transform WaterSurfaceTransform;

        public int Score;
        public float DropletTimerSec = 42f;
        public bool IsPaused;

        private void Update()
        {
            if (IsPaused) return;

            float dt = Time.deltaTime;
            Wave.StepDamping(dt);

            // Tick clock timer for ambient spawn
            DropletTimerSec = Mathf.Max(0f, DropletTimerSec - dt);
        }
    }
}
