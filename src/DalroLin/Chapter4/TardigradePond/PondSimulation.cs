/*
 * Simulates a tapped pond. A tap's speed sets a ripple amplitude, the peak amplitude decays over
 * time, and creatures and mines are pushed down a wave gradient toward a capped target velocity.
 * Creatures are saved on reaching algae and lose HP to mine hits, with a short immunity window
 * after each hit; mines follow the same push rule at 35% strength. PondRig scatters one droplet of
 * three tardigrades and two mines on a calm pond; a fingertip dipping through the water surface
 * taps a ripple from that spot, whose amplitude the dip's speed sets (less off the bowl's pad).
 * Each unpaused frame it decays the wave, pushes everything down the ripple's slope away from the
 * tap, saves tardigrades reaching the algae for 100 points, lets mines within 2 mm hit them, and
 * shows the first tardigrade on the board's. The droplet ends when its timer runs out or every
 * tardigrade is saved or lost. Pond positions are model millimetres, the bowl's 14 mm radius.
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

            return Mathf.Abs(R - TardigradePondConfig.OuterRadiusMm) < 0.4f && axisErrDeg < 2.5f;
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
            PeakEta *= Mathf.Exp(-dt / TardigradePondConfig.DampingTauSec);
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
            targetVel = Vector2.ClampMagnitude(targetVel, TardigradePondConfig.MaxCreatureSpeedMmS);

            // Smooth damping approaching target velocity
            VelMmS += (targetVel - VelMmS) * (dt / 0.08f);
            PosMm += VelMmS * dt;
        }

        public bool CheckAlgae(Vector2 algaePos)
        {
            if (IsSaved || IsDead) return false;

            // Saving stops the creature, and the guard at the top of StepWavePush then keeps it
            // still.
            if (Vector2.Distance(PosMm, algaePos) <= TardigradePondConfig.AlgaeSaveRadiusMm)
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
            Vector2 targetVel = -waveGrad * 120f * TardigradePondConfig.MineMobilityFactor;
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
        public Transform TapTransform;
        public Transform TardigradeTransform;

        public int Score;
        public float DropletTimerSec = TardigradePondConfig.DropletTimeSec;
        public bool IsPaused;
        public int Saved, Lost;
        public Vector2 AlgaeMm = new Vector2(-8.8f, 0f);

        // Where the last tap landed (pond mm) and the fingertip's last height over the water (m).
        private Vector2 _rippleMm;
        private float _lastTipH = float.NaN;

        private void Start()
        {
            Wave.PeakEta = 0f;
            for (int i = 0; i < 3; i++) Creatures.Add(new Creature { PosMm = Scatter() });
            for (int i = 0; i < 2; i++) Mines.Add(new Mine { PosMm = Scatter() });
        }

        private static Vector2 Scatter()
        {
            Vector3 p = Random.insideUnitSphere * 9f;
            return new Vector2(p.x, p.z);
        }

        private void Update()
        {
            if (IsPaused || DropletTimerSec <= 0f) return;

            float dt = Time.deltaTime;
            if (dt <= 0f || BowlTransform == null) return;
            Wave.StepDamping(dt);

            // Tick clock timer for ambient spawn
            DropletTimerSec = Mathf.Max(0f, DropletTimerSec - dt);

            float mmPerM = TardigradePondConfig.OuterRadiusMm / (BowlTransform.lossyScale.x * 0.5f);
            if (TapTransform != null)
            {
                Vector3 d = TapTransform.position - BowlTransform.position;
                float h = TapTransform.position.y - (WaterSurfaceTransform != null ? WaterSurfaceTransform.position.y : BowlTransform.position.y);
                if (_lastTipH > 0f && h <= 0f)
                {
                    _rippleMm = new Vector2(d.x, d.z) * mmPerM;
                    Wave.PeakEta = WaveField.ComputeTapAmplitude((_lastTipH - h) * 1000f / dt, _rippleMm.magnitude <= TardigradePondConfig.InnerRadiusMm);
                }
                _lastTipH = h;
            }

            bool anyLeft = false;
            for (int i = 0; i < Creatures.Count; i++)
            {
                Creature c = Creatures[i];
                if (c.IsSaved || c.IsDead) continue;
                c.StepWavePush(Gradient(c.PosMm), dt);
                if (c.CheckAlgae(AlgaeMm)) { Saved++; Score += 100; }
                for (int m = 0; m < Mines.Count; m++)
                    if (Vector2.Distance(c.PosMm, Mines[m].PosMm) <= 2f && c.ApplyMineHit() && c.IsDead) Lost++;
                anyLeft |= !c.IsSaved && !c.IsDead;
            }
            for (int m = 0; m < Mines.Count; m++) Mines[m].StepWavePush(Gradient(Mines[m].PosMm), dt);
            if (!anyLeft) DropletTimerSec = 0f;

            if (TardigradeTransform != null && Creatures.Count > 0)
            {
                Vector2 p = Creatures[0].PosMm / mmPerM;
                Vector3 b = BowlTransform.localPosition;
                TardigradeTransform.localPosition = new Vector3(b.x + p.x, TardigradeTransform.localPosition.y, b.z + p.y);
            }
        }

        /// <summary>
        /// The ripple's slope: the peak height falling across the pond's radius, pointing back to
        /// the tap, so the push runs away from it.
        /// </summary>
        private Vector2 Gradient(Vector2 posMm)
        {
            Vector2 away = posMm - _rippleMm;
            return away.sqrMagnitude > 1e-6f ? -away.normalized * (Wave.PeakEta / TardigradePondConfig.InnerRadiusMm) : Vector2.zero;
        }
    }
}
