/*
 * Models the ring's heat and jamming, and rates the energy of a shot. IntegrateHeat heats the ring
 * while tracing and Vent sheds heat by hand. Reaching 100 heat jams the ring for two seconds;
 * during a jam, Update only counts down and all heat input is ignored. Outside a jam, Update cools
 * an idle ring, or bleeds off the tracer's arc while the cradle slips.
 */
using System;
using System.Linq;
using UnityEngine;
namespace DalroLin.Chapter4.EquatorialParticleRing
{
    public class RingCharge
    {
        public float Heat { get; private set; }
        public int JamCount { get; private set; }
        public bool IsJammed { get; private set; }
        public float JamTimer { get; private set; }

        public event Action OnJam;
        public event Action OnVent;

        public static float ComputeEnergy(float arcLengthMm, float omegaPeakRadS)
        {
            float aNorm = Mathf.Clamp01(arcLengthMm / 120f);
            float bNorm = Mathf.Clamp01(omegaPeakRadS / 10f);
            // Arc counts 60 percent and peak speed 40 percent, capped at 120 mm and 10 rad/s. For
            // example, 60 mm at 5 rad/s gives 0.5 on both, for an energy of 65.
            return Mathf.Lerp(30f, 100f, 0.6f * aNorm + 0.4f * bNorm);
        }

        public void AddHeat(float amount)
        {
            if (IsJammed) return;
            Heat += amount;
            if (Heat >= EquatorialParticleRingConfig.MaxHeat) TriggerJam();
        }

        public void IntegrateHeat(float omegaRadS, float dt)
        {
            if (IsJammed) return;
            float wNorm = omegaRadS / 10f;
            // The rate grows with the square of speed. It is 4 per second when still and 26 per
            // second at 10 rad/s, which jams an empty ring in about 3.8 s.
            float heatRate = 4f + 22f * (wNorm * wNorm);
            AddHeat(heatRate * dt);
        }

        public void TriggerJam()
        {
            IsJammed = true;
            JamTimer = EquatorialParticleRingConfig.JamDurationSec;
            JamCount++;
            // A jam leaves heat at 45 rather than zero, so the ring restarts warm. RunStateMachine
            // ends the run on the fourth jam.
            Heat = EquatorialParticleRingConfig.HeatPostJam;
            OnJam?.Invoke();
        }

        public void Vent()
        {
            if (IsJammed) return;
            Heat = Mathf.Max(0f, Heat - 25f);
            OnVent?.Invoke();
        }

        public void Update(float dt, EquatorTracer tracer, CradleState cradle)
        {
            if (IsJammed)
            {
                JamTimer -= dt;
                if (JamTimer <= 0f) IsJammed = false;
                return;
            }

            if (cradle == CradleState.Slip && tracer != null)
            {
                // During a slip the stored arc loses about a third of its length each second, and
                // no cooling happens.
                tracer.ArcLengthMm *= Mathf.Exp(-0.4f * dt);
            }
            else if (tracer == null || tracer.OmegaRadS <= 0.01f)
            {
                // Cooling of 9 per second applies only when the ring is nearly still or no tracer
                // is passed.
                Heat = Mathf.Max(0f, Heat - 9f * dt);
            }
        }
    }
}
