/*
 * Models the worm-purging scanner game as separate state holders that a caller drives each frame.
 * Contact spins are blended into one clamped angular velocity and added up into a rotation. The
 * scanner tip direction becomes latitude and longitude. A tripod gate uses hysteresis to decide
 * whether the three-point grip is locked. Worms burrow toward the core and report heals, score and
 * core hits to the MoonState passed in. Purges are counted per wave by WaveDirector, which
 * WormField never calls itself, so the caller must record each purge there too.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DalroLin.Chapter4.MicroPlanetScanner
{
    /// <summary>
    /// Session state machine tracking the current phase and its elapsed time.
    /// </summary>
    public class SessionFSM
    {
        public SessionPhase CurrentPhase { get; private set; }
        public float PhaseTimer { get; private set; }

        /// <summary>
        /// Sets the new phase and restarts PhaseTimer at zero. Moving to the phase already current
        /// still restarts the timer.
        /// </summary>
        public void TransitionTo(SessionPhase nextPhase)
        {
            CurrentPhase = nextPhase;
            PhaseTimer = 0f;
        }

        /// <summary>
        /// PhaseTimer only grows through this call, so it counts in whatever units the caller's dt
        /// uses.
        /// </summary>
        public void Step(float dt)
        {
            PhaseTimer += dt;
        }
    }

    /// <summary>
    /// Fuses contact angular velocities and integrates the resulting rotation.
    /// </summary>
    public class RollFusion
    {
        public Vector3 AngularVelocityDegS { get; private set; }
        public Quaternion IntegratedRotation { get; private set; } = Quaternion.identity;

        /// <summary>
        /// Returns the weighted mean of the contact spins, and a missing weight counts as 1.
        /// Example: spins (10,0,0) and (0,20,0) with weights [1,3] give (10,60,0)/4 = (2.5,15,0).
        /// An empty or null array yields zero.
        /// </summary>
        public Vector3 ComputeFusedOmega(Vector3[] contactOmegas, float[] weights)
        {
            if (contactOmegas == null || contactOmegas.Length == 0) return Vector3.zero;

            Vector3 weightedSum = Vector3.zero;
            float totalWeight = 0f;

            for (int i = 0; i < contactOmegas.Length; i++)
            {
                float w = weights != null && i < weights.Length ? weights[i] : 1.0f;
                weightedSum += contactOmegas[i] * w;
                totalWeight += w;
            }

            // If the weights sum to almost nothing, the raw weighted sum is returned without
            // dividing. When every weight is zero, that is the zero vector.
            if (totalWeight > 0.0001f) weightedSum /= totalWeight;
            return weightedSum;
        }

        /// <summary>
        /// Scales the vector down to the limit while keeping its direction. Example: (600,0,800)
        /// has magnitude 1000, so with the 540 limit it becomes (324,0,432).
        /// </summary>
        public Vector3 ApplySlipClamp(Vector3 omegaDegS, float maxLimitDegS = MicroPlanetScannerConfig.SlipLimitDegS)
        {
            float mag = omegaDegS.magnitude;
            if (mag > maxLimitDegS)
            {
                return omegaDegS * (maxLimitDegS / mag);
            }
            return omegaDegS;
        }

        /// <summary>
        /// Stores the clamped spin, then rotates by |ω|·dt degrees about ω's direction. Example:
        /// 90°/s at dt 0.02 gives 1.8°.
        /// </summary>
        public void Step(Vector3 omegaDegS, float dt)
        {
            AngularVelocityDegS = ApplySlipClamp(omegaDegS);
            float degreesPerFrame = AngularVelocityDegS.magnitude * dt;
            // Very small steps skip the rotation, which also avoids normalizing a near-zero
            // vector. AngularVelocityDegS is still updated before this check.
            if (degreesPerFrame > 0.0001f)
            {
                Vector3 axis = AngularVelocityDegS.normalized;
                Quaternion deltaRot = Quaternion.AngleAxis(degreesPerFrame, axis);
                // The step is multiplied on the left, so each new spin acts on top of the rotation
                // built up so far.
                IntegratedRotation = deltaRot * IntegratedRotation;
            }
        }
    }

    /// <summary>
    /// Projects the scanner tip direction to Moon surface coordinates (Lat/Lon).
    /// </summary>
    public class ScannerProjector
    {
        public Vector3 AimDirection { get; private set; } = Vector3.forward;
        public float LatitudeDeg { get; private set; }
        public float LongitudeDeg { get; private set; }

        /// <summary>
        /// A near-zero direction is ignored, so AimDirection and the coordinates keep their last
        /// values.
        /// </summary>
        public void ProjectTip(Vector3 tipDirectionInP)
        {
            if (tipDirectionInP.sqrMagnitude < 0.0001f) return;

            Vector3 dir = tipDirectionInP.normalized;
            AimDirection = dir;

            // Convert to geographic coordinates (Lat/Lon)
            float clampedZ = Mathf.Clamp(dir.z, -1f, 1f);
            // Latitude comes from the z component, which is clamped into Asin's domain to absorb
            // rounding just past ±1.
            LatitudeDeg = Mathf.Asin(clampedZ) * Mathf.Rad2Deg;

            // Longitude is the angle in the x-y plane. Example: direction (0,-1,0) gives -90°,
            // which the next step turns into 270°.
            float rawLon = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            if (rawLon < 0f) rawLon += 360f;
            // The final longitude lies in [0, 360).
            LongitudeDeg = Mathf.Repeat(rawLon, 360f);
        }
    }

    /// <summary>
    /// Tripod contact gate with distance and angle hysteresis.
    /// </summary>
    public class TripodGate
    {
        public TripodState State { get; private set; }
        /// <summary>
        /// True when every contact of the last Step passed its distance gate.
        /// </summary>
        public bool IsDistanceValid { get; private set; }
        public bool IsAngleValid { get; private set; }

        // One hysteresis flag per tripod contact.
        private readonly bool[] _distanceValid = new bool[3];

        /// <summary>
        /// Becomes valid at 9 mm or less and becomes invalid only at 11 mm or more. Between those,
        /// for example at 10 mm, the previous result for that contact holds; each of the three
        /// contacts keeps its own flag.
        /// </summary>
        public bool EvaluateDistance(float distanceMm, int contact = 0)
        {
            if (!_distanceValid[contact])
            {
                if (distanceMm <= MicroPlanetScannerConfig.TripodDistEnterMm) _distanceValid[contact] = true;
            }
            else
            {
                if (distanceMm >= MicroPlanetScannerConfig.TripodDistReleaseMm) _distanceValid[contact] = false;
            }
            return _distanceValid[contact];
        }

        /// <summary>
        /// Becomes valid at 60° or more and becomes invalid only below 55°. A reading of 57° keeps
        /// whatever state was there before.
        /// </summary>
        public bool EvaluateAngle(float minPairwiseAngleDeg)
        {
            if (!IsAngleValid)
            {
                if (minPairwiseAngleDeg >= MicroPlanetScannerConfig.TripodAngleEnterDeg) IsAngleValid = true;
            }
            else
            {
                if (minPairwiseAngleDeg < MicroPlanetScannerConfig.TripodAngleReleaseDeg) IsAngleValid = false;
            }
            return IsAngleValid;
        }

        /// <summary>
        /// Reports Hold while the youngest contact is under 0.03 s old, and the hysteresis flags
        /// are not touched in that case. Otherwise it reports Locked only when every distance and
        /// the angle pass, and Broken if not. An empty distance array counts as all distances
        /// passing.
        /// </summary>
        public TripodState Step(float[] distancesMm, float minPairwiseAngleDeg, float minAgeSec)
        {
            if (minAgeSec < 0.03f)
            {
                State = TripodState.Hold;
                return State;
            }

            bool allDistOk = true;
            // The loop does not stop at the first failing distance, so every contact updates its
            // hysteresis flag.
            for (int i = 0; i < distancesMm.Length; i++)
            {
                if (!EvaluateDistance(distancesMm[i], i)) allDistOk = false;
            }
            IsDistanceValid = allDistOk;

            bool angleOk = EvaluateAngle(minPairwiseAngleDeg);

            if (allDistOk && angleOk)
            {
                State = TripodState.Locked;
            }
            else
            {
                State = TripodState.Broken;
            }

            return State;
        }
    }

    /// <summary>
    /// Single worm entity instance inside the lunar subsurface.
    /// </summary>
    public class WormInstance
    {
        public int Id;
        public Vector3 PositionOnMoon;
        /// <summary>
        /// Grows by the amounts passed to StepWormBurrow. It goes back to 0 each time it reaches 30
        /// mm.
        /// </summary>
        public float BurrowDepthMm;
        public bool IsBurrowedToCore;
        public bool IsPurged;
    }

    /// <summary>
    /// Worm index manager and burrow step processor.
    /// </summary>
    public class WormField
    {
        /// <summary>
        /// Purged worms stay in this list with IsPurged set. Nothing here removes them.
        /// </summary>
        public List<WormInstance> ActiveWorms { get; } = new List<WormInstance>();
        /// <summary>
        /// Ids start at 1 and rise by one per spawn, so they are never reused.
        /// </summary>
        private int _nextId = 1;

        public WormInstance SpawnWorm(Vector3 ventPosition)
        {
            // The vent direction is normalized and scaled to 30, which puts every worm at distance
            // 30 from the origin. A zero vent vector leaves it at the origin.
            WormInstance worm = new WormInstance
            {
                Id = _nextId++,
                PositionOnMoon = ventPosition.normalized * MicroPlanetScannerConfig.MoonRadiusMm, // spawn on surface
                BurrowDepthMm = 0f,
                IsBurrowedToCore = false,
                IsPurged = false
            };
            ActiveWorms.Add(worm);
            return worm;
        }

        /// <summary>
        /// Returns true when the worm was purged or reached the core this tick. Purging has the
        /// same effect as PurgeWorm: heal 10 and score 200. Reaching 30 mm applies a core hit of 20
        /// and resets the depth to 0, so the worm keeps burrowing and can strike again. Example:
        /// depth 28 plus 3 gives 31, which causes a hit and a reset.
        /// </summary>
        public bool StepWormBurrow(WormInstance worm, float depthIncreaseMm, MoonState moon, bool purgeThisTick = false)
        {
            // A null or already purged worm does nothing and touches no moon state.
            if (worm == null || worm.IsPurged) return false;

            if (purgeThisTick)
            {
                worm.IsPurged = true;
                moon.HealCorruption(10);
                moon.AddScore(200);
                return true;
            }

            worm.BurrowDepthMm += depthIncreaseMm;
            if (worm.BurrowDepthMm >= 30f && !worm.IsBurrowedToCore)
            {
                worm.IsBurrowedToCore = true;
                moon.ApplyCoreHit(20);
                worm.BurrowDepthMm = 0f;
                worm.IsBurrowedToCore = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Purging the same worm a second time does nothing. WaveDirector.RecordPurge must still be
        /// called separately.
        /// </summary>
        public void PurgeWorm(WormInstance worm, MoonState moon)
        {
            if (worm != null && !worm.IsPurged)
            {
                worm.IsPurged = true;
                moon.HealCorruption(10);
                moon.AddScore(200);
            }
        }
    }

    /// <summary>
    /// Wave progression and quota director.
    /// </summary>
    public class WaveDirector
    {
        public int CurrentWave { get; private set; } = 1;
        public int PurgedInWave { get; private set; }
        /// <summary>
        /// Example: wave 1 needs 3 purges and wave 5 needs 7.
        /// </summary>
        public int QuotaForWave => 2 + CurrentWave;
        public bool WaveComplete => PurgedInWave >= QuotaForWave;

        public void RecordPurge()
        {
            PurgedInWave++;
        }

        /// <summary>
        /// Advances whether or not the quota was met, and stops at wave 5. At wave 5 it returns
        /// false and leaves the purge count as it is.
        /// </summary>
        public bool AdvanceWave()
        {
            if (CurrentWave < MicroPlanetScannerConfig.TotalSurveyWaves)
            {
                CurrentWave++;
                PurgedInWave = 0;
                return true;
            }
            return false;
        }

        public void Reset()
        {
            CurrentWave = 1;
            PurgedInWave = 0;
        }
    }
}
