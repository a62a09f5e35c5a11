/*
 * Keeps the globe-defense game's state in small plain classes. MeteorDirector caps how many
 * meteors exist at once and per wave. ShieldSystem builds lock time on each meteor and then judges
 * interception. The score, particle, prop and wave-state classes record the outcomes.
 * MeteorInstance objects are the shared state: MeteorDirector creates them,
 * ShieldSystem.UpdateLock changes them in place, and CheckIntercept reads them, so UpdateLock must
 * run on a meteor before CheckIntercept can return true. Callers supply all angles in degrees and
 * all distances in millimetres; no class measures them itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.AtlasDefense
{
    public class FeedbackRouter
    {
        /// <summary>
        /// The count only saturates at 500, and only Reset lowers it. For example, six impacts give
        /// 480, and a seventh gives 500, not 560.
        /// </summary>
        public int ActiveParticles { get; private set; }

        public void PlayInterceptEffect()
        {
            ActiveParticles = Math.Min(AtlasDefenseConfig.MaxParticleBudget, ActiveParticles + 50);
        }

        public void PlayImpactEffect()
        {
            ActiveParticles = Math.Min(AtlasDefenseConfig.MaxParticleBudget, ActiveParticles + 80);
        }

        public void Reset()
        {
            ActiveParticles = 0;
        }
    }

    public class GlobeController
    {
        public Vector3 OffsetMm { get; private set; }
        public Quaternion Rotation { get; private set; } = Quaternion.identity;

        /// <summary>
        /// Each axis is clamped on its own to ±15 mm, so the allowed region is a 30 mm cube rather
        /// than a sphere. For example, (20, -3, -40) becomes (15, -3, -15).
        /// </summary>
        public void SetOffset(Vector3 rawOffsetMm)
        {
            float clamp = AtlasDefenseConfig.PlanetOffsetClampMm;
            OffsetMm = new Vector3(
                Mathf.Clamp(rawOffsetMm.x, -clamp, clamp),
                Mathf.Clamp(rawOffsetMm.y, -clamp, clamp),
                Mathf.Clamp(rawOffsetMm.z, -clamp, clamp)
            );
        }

        public void SetRotation(Quaternion rot)
        {
            Rotation = rot;
        }

        public Vector3 GetShieldAxis()
        {
            return Rotation * Vector3.forward;
        }
    }

    public class MeteorInstance
    {
        /// <summary>
        /// Id starts at 1 because MeteorDirector pre-increments its counter. LockTimeSec and
        /// IsLocked are rewritten by ShieldSystem.UpdateLock.
        /// </summary>
        public int Id;
        public Vector3 Direction;
        public float LockTimeSec;
        public bool IsLocked;
        public bool IsResolved;
    }

    public class MeteorDirector
    {
        public int SpawnedThisWave { get; private set; }
        public List<MeteorInstance> ActiveMeteors { get; } = new List<MeteorInstance>();

        /// <summary>
        /// There are two separate caps: at most 4 meteors alive at once, and at most 12 spawned per
        /// wave. Retire frees a live slot but does not return wave budget; only ResetWave does. Ids
        /// therefore run 1 to 12 within a wave.
        /// </summary>
        public bool TrySpawnMeteor(Vector3 dir)
        {
            if (ActiveMeteors.Count >= AtlasDefenseConfig.MaxConcurrentMeteors) return false;
            if (SpawnedThisWave >= AtlasDefenseConfig.MeteorsPerWave) return false;

            ActiveMeteors.Add(new MeteorInstance { Id = ++SpawnedThisWave, Direction = dir.normalized });
            return true;
        }

        public void Retire(MeteorInstance m)
        {
            // List.Remove matches by reference, so retiring a meteor that is not in the list does
            // nothing.
            ActiveMeteors.Remove(m);
        }

        public void ResetWave()
        {
            ActiveMeteors.Clear();
            SpawnedThisWave = 0;
        }
    }

    public class PropTracker
    {
        public float MeasuredRadiusMm { get; private set; } = AtlasDefenseConfig.GlobeRadiusMm;
        public bool IsRegistered { get; private set; }
        public float RmsErrorMm { get; private set; }
        public Vector3 Position { get; private set; }
        public Quaternion Rotation { get; private set; } = Quaternion.identity;

        /// <summary>
        /// The fit uses simple averages: the centre is the centroid, the radius is the mean
        /// distance to it, and the error is the RMS deviation from that radius. Null or empty input
        /// takes the expected radius and reports registered.
        /// </summary>
        public bool RegisterSphere(Vector3[] samples, float expectedRadiusMm = AtlasDefenseConfig.GlobeRadiusMm)
        {
            if (samples == null || samples.Length == 0)
            {
                MeasuredRadiusMm = expectedRadiusMm;
                RmsErrorMm = 0.0f;
                IsRegistered = true;
                return true;
            }

            Vector3 centroid = Vector3.zero;
            foreach (var p in samples) centroid += p;
            centroid /= samples.Length;

            float sumR = 0.0f;
            foreach (var p in samples) sumR += Vector3.Distance(p, centroid);
            sumR /= samples.Length;

            MeasuredRadiusMm = sumR;
            // If all the samples coincide, the mean radius is 0 and falls back to 38. Every
            // deviation is then -38, so the RMS error is 38 and registration fails.
            if (MeasuredRadiusMm < 1.0f) MeasuredRadiusMm = expectedRadiusMm;

            float rmsError = 0.0f;
            foreach (var p in samples)
            {
                float dev = Vector3.Distance(p, centroid) - MeasuredRadiusMm;
                rmsError += dev * dev;
            }
            RmsErrorMm = Mathf.Sqrt(rmsError / samples.Length);

            // Both tests must pass. For example, samples at ±38.1 on each axis give a centroid of
            // 0, a radius of 38.1 and an RMS of 0; the difference of 0.1 is under 0.2, so
            // registration passes.
            IsRegistered = Mathf.Abs(MeasuredRadiusMm - expectedRadiusMm) < 0.2f && RmsErrorMm < AtlasDefenseConfig.SphereFitRmsMaxMm;
            return IsRegistered;
        }

        /// <summary>
        /// Setting a pose marks the prop registered whatever the last fit reported.
        /// </summary>
        public void SetPose(Vector3 pos, Quaternion rot)
        {
            Position = pos;
            Rotation = rot;
            IsRegistered = true;
        }
    }

    public class RollKinematics
    {
        public Quaternion IntegratedRotation { get; private set; } = Quaternion.identity;
        public float TotalUnwrappedYawDeg { get; private set; }

        /// <summary>
        /// Omega = (normal x tangential_velocity) / radius
        /// </summary>
        public Vector3 ComputeRollingOmega(Vector3 normal, Vector3 tangentialVelocityMmS, float radiusMm = AtlasDefenseConfig.GlobeRadiusMm)
        {
            // With normal (0,1,0), velocity (100,0,0) mm/s and radius 38, the cross product is
            // (0,0,-100), giving about (0,0,-2.63) rad/s. Only the normal is normalized.
            return Vector3.Cross(normal.normalized, tangentialVelocityMmS) / radiusMm;
        }

        public void StepStroke(float yawDeg)
        {
            // The total is never wrapped. For example, four strokes of 100 degrees give 400 while
            // the rotation shows 40 degrees. Pre-multiplying turns about world up rather than
            // local up.
            TotalUnwrappedYawDeg += yawDeg;
            Quaternion yawRot = Quaternion.AngleAxis(yawDeg, Vector3.up);
            IntegratedRotation = yawRot * IntegratedRotation;
        }
    }

    public class ScoreCombo
    {
        public int Score { get; private set; }
        public int Combo { get; private set; }

        /// <summary>
        /// score += (base + bonus_near) * combo
        /// </summary>
        public void OnIntercept(float thetaDeg)
        {
            // Combo rises before scoring, so the first intercept multiplies by 1. For example,
            // thetas of 5, 8 and 15 score 150, 300 and 300, for 750 in total.
            Combo += 1;

            int baseScore = 100;
            int bonus = thetaDeg < 10.0f ? 50 : 0;

            Score += (baseScore + bonus) * Combo;
        }

        public void OnImpact()
        {
            // An impact breaks the chain but keeps the points already earned.
            Combo = 0;
        }

        public void Reset()
        {
            Score = 0;
            Combo = 0;
        }
    }

    public class ShieldSystem
    {
        /// <summary>
        /// Lock uses hysteresis. Below 20 degrees the lock time accumulates, above 24 it resets to
        /// zero, and from 20 to 24 it holds. Lock is recomputed on every call, so a reset drops it
        /// at once. The epsilon lets 15 frames of 1/60 s, whose float sum can fall just short of
        /// 0.25, still lock.
        /// </summary>
        public bool UpdateLock(MeteorInstance m, float thetaDeg, float dt)
        {
            if (m == null) return false;

            if (thetaDeg < AtlasDefenseConfig.LockAngleEnterDeg)
            {
                m.LockTimeSec += dt;
            }
            else if (thetaDeg > AtlasDefenseConfig.LockAngleReleaseDeg)
            {
                m.LockTimeSec = 0.0f;
            }

            m.IsLocked = (m.LockTimeSec >= AtlasDefenseConfig.LockHoldDurationSec - 0.0001f);
            return m.IsLocked;
        }

        public bool CheckIntercept(MeteorInstance m, float thetaDeg)
        {
            // The 25 degree window is wider than the 20 degree lock cone. A locked meteor
            // therefore still counts when the aim drifts to 24 degrees.
            return m != null && m.IsLocked && thetaDeg < AtlasDefenseConfig.InterceptAngleCapDeg;
        }
    }

    public class WaveStateMachine
    {
        public int CurrentWave { get; private set; } = 1;
        public DefenseWaveState State { get; private set; }

        /// <summary>
        /// Before StartWave is first called, State holds the enum's default value.
        /// </summary>
        public void StartWave(int wave)
        {
            CurrentWave = wave;
            State = DefenseWaveState.ActiveDefense;
        }

        public void ClearWave()
        {
            State = DefenseWaveState.WaveClear;
        }

        public void TriggerDefeat()
        {
            State = DefenseWaveState.Defeat;
        }
    }

    public class ContactBus
    {
        public bool HasContact { get; private set; }

        /// <summary>
        /// Contact also uses hysteresis. It begins at 5 mm or closer and ends at 8 mm or farther;
        /// between the two, the previous state holds.
        /// </summary>
        public void UpdateContact(float distanceMm, float dt)
        {
            if (!HasContact)
            {
                if (distanceMm <= 5.0f)
                {
                    HasContact = true;
                }
            }
            else
            {
                if (distanceMm >= 8.0f)
                {
                    HasContact = false;
                }
            }
        }
    }
}
