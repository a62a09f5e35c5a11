/*
 * Runs the buoy minigame. Hand presses become torque on a rocking pendulum, and an optional swell
 * adds its own torque. Each Step turns the resulting tilt into upright time, score, capsizes and
 * lives, then moves the sharks, which can end the round. TriggerFoghorn spends Air to push away
 * nearby sharks, and ApplySlideOffset clamps the lateral slide; both only change fields on this
 * object. Step has to be called every frame with the press torque, and once StormFailed or
 * StormCleared is set it stops advancing anything.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.FoghornBuoy
{
    /// <summary>
    /// Core Hand-driven Momentum Game simulation for the Fog Harvester's Buoy.
    /// </summary>
    public class FoghornSimulation
    {
        /// <summary>
        /// The rig reads ThetaDeg from this every frame, and Step sets its angle and velocity back
        /// to zero after each capsize.
        /// </summary>
        public RockPendulum Pendulum = new RockPendulum();
        public SwellEvent CurrentSwell;
        public List<SharkAgent> Sharks = new List<SharkAgent>();
        
        /// <summary>
        /// Air is the foghorn budget. It is capped at 100, refills at 8 per second in Step, and
        /// each accepted TriggerFoghorn costs 15.
        /// </summary>
        public float Air = FoghornBuoyConfig.AirMax;
        /// <summary>
        /// Each capsize costs one life, and reaching zero sets StormFailed.
        /// </summary>
        public int Lives = 3;
        public int Capsizes;
        public int CleanRings;
        public float UprightTimeSec;
        public int Score;
        
        public bool StormFailed;
        public bool StormCleared;
        public bool IsPaused;
        
        public Vector2 BuoyOffsetMm = Vector2.zero;

        /// <summary>
        /// Holds the fractional part of the 10 points per second upright rate so that short frames
        /// still add up. At 60 fps each frame adds about 0.167, so a whole point moves into Score
        /// roughly every sixth frame.
        /// </summary>
        private float scoreAccumulator;

        /// <summary>
        /// TriggerFoghorn and Step both iterate this list of four sharks; with an empty list a horn
        /// would repel nothing and no shark could end the round.
        /// </summary>
        public FoghornSimulation()
        {
            // Initialize default sharks swimming in 4 paths
            for (int i = 0; i < 4; i++)
            {
                Sharks.Add(new SharkAgent());
            }
        }

        /// <summary>
        /// Calculates pounder torque induced by hand pressing on cardinal buoyancy sectors.
        /// </summary>
        public static float ComputePressTorque(CardinalSector sector, float forceN, float tiltDeg)
        {
            // Torque lever arm r
            float r = 0.080000006f;
            
            // Torque is force times the 0.08 lever arm, shortened by the cosine of the tilt, and
            // signed by the side: North rocks the buoy forward, South back, and East or West, on
            // the rocking axis, not at all. 5 N on North at no tilt gives 0.4.
            float side = sector == CardinalSector.North ? 1f : sector == CardinalSector.South ? -1f : 0f;
            return side * forceN * r * Mathf.Cos(tiltDeg * Mathf.Deg2Rad);
        }

        /// <summary>
        /// Validates a Double-Tap Fog Sting signal across opposite cardinal pairs.
        /// </summary>
        public bool TriggerFoghorn(CardinalSector s1, CardinalSector s2, float timeDeltaSec, float force1N, float force2N)
        {
            // Only North/South and East/West count, in either order. Same-sector or adjacent taps
            // are rejected here, before any Air is spent.
            bool isOpposite = (s1 == CardinalSector.North && s2 == CardinalSector.South) ||
                              (s1 == CardinalSector.South && s2 == CardinalSector.North) ||
                              (s1 == CardinalSector.East && s2 == CardinalSector.West) ||
                              (s1 == CardinalSector.West && s2 == CardinalSector.East);

            if (!isOpposite) return false;
            if (timeDeltaSec > 0.15f) return false; // Debounce windows > 150ms reject double-streams
            // Both presses must reach 1.5 N and Air must cover the full 15. Every check runs
            // before any state changes, so a rejected horn leaves Air and CleanRings untouched.
            if (force1N < 1.5f || force2N < 1.5f) return false;
            if (Air < FoghornBuoyConfig.FoghornAirCost) return false;

            Air -= FoghornBuoyConfig.FoghornAirCost;
            CleanRings++;

            // Sharks within 200mm ring of buoy are repelled
            foreach (var s in Sharks)
            {
                // Sharks at 200 mm or closer get a push of 120, and sharks farther out are left
                // alone.
                if (s.RadiusMm <= FoghornBuoyConfig.FoghornRepelRadiusMm)
                {
                    s.Repel(FoghornBuoyConfig.FoghornRepelDistanceMm);
                }
            }

            return true;
        }

        /// <summary>
        /// Applies deterministic lateral swivel slide offset with spring-mounted hard limit (±15mm).
        /// </summary>
        public void ApplySlideOffset(Vector2 offsetMm)
        {
            // Direction is kept and only the length is capped: an offset of 20,0 becomes 15,0.
            BuoyOffsetMm = offsetMm;
            
            // Hard-clamp displacement within physical spring tether region
            if (BuoyOffsetMm.magnitude > 15f)
            {
                BuoyOffsetMm = Vector2.ClampMagnitude(BuoyOffsetMm, 15f);
            }
        }

        /// <summary>
        /// Main step frame tick invoked from MonoBehaviour Update.
        /// </summary>
        public void Step(float dt, float pressTorqueNm = 0f, bool pause = false)
        {
            // A pause only sets IsPaused and returns, so Air regen, swell time, scoring and sharks
            // all stand still.
            if (pause)
            {
                IsPaused = true;
                return;
            }

            IsPaused = false;

            // Nothing in this class clears these flags, so an ended round stays frozen.
            if (StormFailed || StormCleared) return;

            // Tick passive Air regen at 8/s
            Air = Mathf.Min(FoghornBuoyConfig.AirMax, Air + FoghornBuoyConfig.AirRegenPerSec * dt);

            float swellTorque = 0f;
            if (CurrentSwell != null)
            {
                // The swell's clock advances only here, so its torque follows simulated time and
                // pauses with the game.
                CurrentSwell.ElapsedSec += dt;
                swellTorque = CurrentSwell.GetCurrentTorque();
            }

            Pendulum.Step(dt, pressTorqueNm + swellTorque);

            // Score ticks on keeping within ±12 deg
            if (Mathf.Abs(Pendulum.ThetaDeg) <= 12f)
            {
                UprightTimeSec += dt;
                scoreAccumulator += 10f * dt; // 10 Pts/s scaled
                int points = Mathf.FloorToInt(scoreAccumulator);
                Score += points;
                scoreAccumulator -= points;
            }

            // Capsize failure check (capsized for 0.15s)
            if (Pendulum.CapsizeTimerSec >= 0.15f)
            {
                Capsizes++;
                Lives--;
                Pendulum.CapsizeTimerSec = 0f;
                Pendulum.ThetaRad = 0f;
                Pendulum.ThetaDotRadS = 0f;

                // The shark loop below still runs in the frame where the last life is lost.
                if (Lives <= 0)
                {
                    StormFailed = true;
                }
            }

            // Step shark agents
            foreach (var s in Sharks)
            {
                // A single shark reporting a hit ends the round regardless of how many lives are
                // left.
                if (s.Step(dt, Pendulum.ThetaDeg))
                {
                    StormFailed = true;
                }
            }
        }
    }
}
