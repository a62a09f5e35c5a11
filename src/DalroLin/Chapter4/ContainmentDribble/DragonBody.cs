/*
 * Vertical motion of the launched creature, with height in mm and velocity in m/s. TryLaunch sets
 * the upward speed through SpringModel, and StepPhysics applies gravity and a damped floor bounce.
 */
using System.Linq;
using UnityEngine;
namespace DalroLin.Chapter4.ContainmentDribble
{
    public class DragonBody
    {
        public float HeightMm { get; set; }
        public float VelocityYMS { get; set; }
        public Lane TargetLane { get; set; }

        public bool TryLaunch(float tapSpeedMS, float timingErrorSec, float dragonHeightMm)
        {
            // A launch is accepted only within 70 mm of the floor.
            if (dragonHeightMm > ContainmentDribbleConfig.MaxTapHeightMm) return false;

            VelocityYMS = SpringModel.ComputeLaunchSpeed(tapSpeedMS, SpringModel.ComputeRhythmMultiplier(timingErrorSec));
            HeightMm = Mathf.Max(0f, dragonHeightMm);
            return true;
        }

        public void ApplySpikeHit()
        {
            VelocityYMS = -1.20f;
        }

        public void StepPhysics(float dt)
        {
            if (dt > 0)
            {
                VelocityYMS -= ContainmentDribbleConfig.GravityMS2 * dt;
                // Velocity is in metres per second, so the step is scaled by 1000 to add
                // millimetres.
                HeightMm += VelocityYMS * dt * 1000f;
            }
            if (HeightMm <= 0f && VelocityYMS < 0f)
            {
                // Each floor contact keeps 55 percent of the speed, so landing at 2 m/s rebounds
                // at 1.1 m/s. This check runs even when dt is zero.
                VelocityYMS = -0.55f * VelocityYMS;
                HeightMm = 0f;
            }
        }
    }
}
